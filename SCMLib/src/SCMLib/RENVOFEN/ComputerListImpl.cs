/*
 * Carries a list of computers together with server, dump and managed-object path strings, and
 * nests a Computer type that implements IComputer. Both classes are plain property bags whose
 * accessors read and write their backing fields without validation. A new list starts with an
 * empty computer collection and empty strings, so its members are non-null until a caller assigns
 * null. Callers build an instance, append Computer entries to ComputerList and set
 * PathManagedObject when a repository location is known.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SCMLib;
using sessioninterfaces;

namespace SCMLib.RENVOFEN
{
    public class ComputerListImpl : sessioninterfaces.IComputerList
    {
        /// <summary>
        /// Created empty so callers can add entries directly without assigning a list first.
        /// </summary>
        private List<IComputer> computerList = new List<IComputer>();
        /// <summary>
        /// These string members start as empty strings rather than null.
        /// </summary>
        private string selectServer = String.Empty;
        private string pathManagedObject = String.Empty;
        private string selectDump = String.Empty;

        public ComputerListImpl()
        {
        }

        /// <summary>
        /// The getter returns the stored list itself, so adding to it changes this instance; the
        /// setter replaces it, and the stored list is shared with whoever supplied it.
        /// </summary>
        public List<sessioninterfaces.IComputer> ComputerList
        {
            get
            {
                return this.computerList;
            }
            set
            {
                this.computerList = value;
            }
        }

        public string SelectServer {
            get
            {
                return this.selectServer;
            }
            set
            {
                this.selectServer = value;
            }
        }

        public string SelectDump
        {
            get
            {
                return this.selectDump;
            }
            set
            {
                this.selectDump = value;
            }
        }

        public string PathManagedObject
        {
            get
            {
                return this.pathManagedObject;
            }
            set
            {
                this.pathManagedObject = value;
            }
        }

        /// <summary>
        /// Unlike the outer class, its string fields start as null and its status starts at the
        /// enum's default value until a caller sets them.
        /// </summary>
        public class Computer : IComputer
        {
            private string description;
            private string name;
            private string errorText;
            private sessioninterfaces.SessionStatus status;
            private string pathManagedObject;
            private string pathDump;

            /// <summary>
            /// Holds the dump file path for this computer; callers fill it with the server
            /// session's file name.
            /// </summary>
            public string PathDump
            {
                get
                {
                    return this.pathDump;
                }
                set
                {
                    this.pathDump = value;
                }
            }

            public string PathManagedObject
            {
                get
                {
                    return this.pathManagedObject;
                }
                set
                {
                    this.pathManagedObject = value;
                }
            }

            public string Name
            {
                get
                {
                    return this.name;
                }
                set
                {
                    this.name = value;
                }
            }

            public string Description
            {
                get
                {
                    return this.description;
                }
                set
                {
                    this.description = value;
                }
            }

            public sessioninterfaces.SessionStatus Status
            {
                get
                {
                    return this.status;
                }
                set
                {
                    this.status = value;
                }
            }

            public string ErrorText
            {
                get
                {
                    return this.errorText;
                }
                set
                {
                    this.errorText = value;
                }
            }
        }
    }
}
