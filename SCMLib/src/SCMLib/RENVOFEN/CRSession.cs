/*
 * Holds one change-reporter session as plain settable data: name, description, provider, status,
 * error text, generation time, parameter style and an untyped provider object. Apart from
 * ManagedObjectType, which is fixed, every property reads and writes its own backing field with no
 * checks. Sessions are ordered by their generation time, so sorting a collection of them puts the
 * earliest first.
 */
using System;
using System.Xml.Serialization;
using sessioninterfaces;
using sessioninterfaces.Sessions;

namespace SCMLib.RENVOFEN
{
    public class CRSession : IChangeReporterSession, ISession, IComparable
    {
        private string description;
        private string name;
        private eSessionProvider provider;
        private string errorText;
        private DateTime dateTimeGenerated;
        private SessionStatus status;
        /// <summary>
        /// Starts as FreeParsing unless a caller sets another style.
        /// </summary>
        private ProviderParameterStyle parameterStyle = ProviderParameterStyle.FreeParsing;
        /// <summary>
        /// Starts as a plain non-null object so readers get a value before a caller stores the real
        /// provider data, such as a computer list.
        /// </summary>
        private object providerInnerObject = new object();

        public CRSession() { }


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

        public eSessionProvider Provider
        {
            get
            {
                return this.provider;
            }
            set
            {
                this.provider = value;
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

        /// <summary>
        /// Constant with no backing field; it cannot be changed per instance.
        /// </summary>
        public string ManagedObjectType
        {
            get { return "netmon"; }
        }

        public DateTime DateTimeGenerated
        {
            get
            {
                return this.dateTimeGenerated;
            }
            set
            {
                this.dateTimeGenerated = value;
            }
        }

        public ProviderParameterStyle ParameterStyle
        {
            get
            {
                return this.parameterStyle;
            }
            set
            {
                this.parameterStyle = value;
            }
        }

        public object ProviderInnerObject
        {
            get
            {
                return this.providerInnerObject;
            }
            set
            {
                this.providerInnerObject = value;
            }
        }

        /// <summary>
        /// Accepts any IChangeReporterSession, not only CRSession, and compares DateTimeGenerated
        /// values. A null or other argument fails the type test and throws ArgumentException.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is IChangeReporterSession)
            {
                IChangeReporterSession irs = (IChangeReporterSession)obj;
                return this.DateTimeGenerated.CompareTo(irs.DateTimeGenerated);
            }
            else
                throw new ArgumentException("obj is not an CRSession");
        }
    }
}
