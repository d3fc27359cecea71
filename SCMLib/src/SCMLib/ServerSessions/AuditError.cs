/*
 * Describes an audit failure reported by a server. AuditError extends Error with a severity and a
 * server name, and wraps an AuditProblem whose target object and description are combined into the
 * error's Text. Both classes are serializable and have parameterless constructors and settable
 * properties.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.ServerSessions
{
    [Serializable()]
    public class AuditError : Error
    {
        private AuditProblem problem;

        /// <summary>
        /// This constructor leaves problem null, so Problem must be assigned before Text is read.
        /// </summary>
        public AuditError()
        {
        }

        public AuditError( SeverityLevel severity, String serverName, AuditProblem problem )
            : base( severity, serverName )
        {
            this.problem = problem;
        }

        public AuditProblem Problem
        {
            get { return this.problem; }
            set { this.problem = value; }
        }

        public override string Text
        {
            get
            {
                String s = this.problem.TargetObject;
                // The description is appended untrimmed, and only when Funcs.TrimEmptyChars leaves
                // something. For example, target "Firewall" with description "disabled" gives
                // "Firewall disabled.", while an empty description gives just "Firewall".
                if ( !String.IsNullOrEmpty( Funcs.TrimEmptyChars( this.problem.Description ) ) )
                    s += " " + this.problem.Description + ".";
                return s;
            }
        }


        public static string CreateAuditErrorsText( ICollection<AuditError> errors, bool isEventOnly )
        {
            return string.Empty;
        }
    }

    [Serializable()]
    public class AuditProblem
    {
        /// <summary>
        /// Both fields start as empty strings rather than null when the parameterless constructor
        /// is used.
        /// </summary>
        private String targetObject = String.Empty;
        private String description = String.Empty;

        public AuditProblem()
        {
        }
        public AuditProblem( String targetObject, String description )
        {
            this.targetObject = targetObject;
            this.description = description;
        }
        public String TargetObject
        {
            get { return this.targetObject; }
            set { this.targetObject = value; }
        }
        public String Description
        {
            get { return this.description; }
            set { this.description = value; }
        }
    }
}
