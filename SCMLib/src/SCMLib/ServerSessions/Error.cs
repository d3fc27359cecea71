/*
 * Carries one error reported for a server, with its severity, time and text, and offers static
 * helpers that pick errors from a collection by exact type or severity, or pass them through a
 * filter chain. The static constructor loads an omit list once per process. FilterErrors combines
 * that list with a deduplicating filter. Known subclasses are registered through XmlInclude so
 * XmlSerializer can write and read them through Error-typed references.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using SCMLib.Impl;
using SCMLib.EventAnalysis.Streams;
using SCMLib.EventAnalysis.Filters;

namespace SCMLib.ServerSessions
{
    [Serializable]
    [XmlInclude(typeof(DatabaseError))]
    [XmlInclude(typeof(AuditError))]
    [XmlInclude(typeof(ReportError))]
    public class Error
    {
        private SeverityLevel severity;

        /// <summary>
        /// Shared by every instance and filled once by the static constructor. If reading the file
        /// throws, it keeps its default value and is handed as is to OmitErrorFilter in
        /// FilterErrors.
        /// </summary>
        private static ICollection<OmitErrorEntry> errorOmits;

        protected string serverName = string.Empty;
       
        /// <summary>
        /// Set to the UTC time of construction unless a constructor or the Time setter replaces it.
        /// </summary>
        protected DateTime time = DateTime.UtcNow;
       
        protected string text = string.Empty;
       
        protected Error()
        {
       
        }

        protected Error(SeverityLevel severity, string serverName)
            : this()
        {
            this.serverName = serverName;
            this.severity = severity;
        }

        public Error(SeverityLevel severity, string serverName, string text)
            : this(severity, serverName)
        {
            this.serverName = serverName;
            this.text = text;
        }

        public Error(SeverityLevel severity, string serverName, string text, DateTime time)
            : this(severity, serverName, text)
        {
            this.time = time;
        }

        /// <summary>
        /// A failure here is only traced, so type initialization does not fail when the omit file
        /// is missing or unreadable.
        /// </summary>
        static Error()
        {
            try
            {
                errorOmits = OmitErrorFilter.ReadFile(RegCollectentError.OmitErrors);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Cannot read errors omit file from '{0}'.\r\nError: {1}", RegCollectentError.OmitErrors, ex);
            }
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public DateTime Time
        {
            get { return time; }
            set { time = value; }
        }

        public virtual string Text
        {
            get { return text; }
            set { text = value; }
        }

        public SeverityLevel Severity
        {
            get { return severity; }
            set { severity= value; }
        }

        public override string ToString()
        {
            // ToLocalTime treats a time whose Kind is Unspecified as UTC, and leaves a time whose
            // Kind is Local unchanged.
            return String.Format("[{0} {1}] {2}", Time.ToLocalTime(), ServerName, Text);
        }

        public string ToStringWoLocation()
        {
            return String.Format("[{0}] {1}", Time.ToLocalTime(), Text);
        }

        /// <summary>
        /// Uses no instance state. It writes each error's Text on its own line in list order, so an
        /// empty list yields an empty string.
        /// </summary>
        public string CreateErrorsText(List<Error> errors)
        {
            StringBuilder understanding = new StringBuilder();

            foreach (Error error in errors)
            {
                understanding.AppendLine(error.Text);
            }

            return understanding.ToString();
        }

        /// <summary>
        /// Uses an exact runtime-type match, so instances of types derived from T are left out.
        /// Each match is passed through Funcs.DeepCopy before being added.
        /// </summary>
        public static ICollection<T> GetErrorsOfType<T>(ICollection<Error> list) where T : Error
        {
            List<T> subList = new List<T>();

            foreach (Error error in list)
            {
                if(error.GetType() == typeof(T))
                    subList.Add(Funcs.DeepCopy<T>((T)error));
            }

            return subList;
        }

        public static List<Error> GetErrorsOfType(ICollection<Error> list, Type errType)
        {
            List<Error> subList = new List<Error>();

            foreach (Error error in list)
            {
                if (error.GetType() == errType)
                    subList.Add(Funcs.DeepCopy<Error>(error));
            }

            return subList;
        }


        /// <summary>
        /// The negation of the exact-type test: derived types of T are kept, only instances whose
        /// type is exactly T are dropped.
        /// </summary>
        public static ICollection<Error> GetErrorsNotOfType<T>(ICollection<Error> list) where T : Error
        {
            List<Error> subList = new List<Error>();

            foreach (Error error in list)
            {
                if (error.GetType() != typeof(T))
                    subList.Add(Funcs.DeepCopy<Error>(error));
            }

            return subList;
        }

        public static ICollection<Error> GetErrorsWithSeverity(ICollection<Error> list, SeverityLevel severity)
        {
            List<Error> subList = new List<Error>();

            foreach (Error error in list)
            {
                if(error.Severity == severity)
                    subList.Add(Funcs.DeepCopy<Error>(error));
            }

            return subList;
        }

        /// <summary>
        /// Builds the chain in this order: first the omit filter for the managed object moName,
        /// then a Deduplicator sized to the number of input errors.
        /// </summary>
        public static ICollection<Error> FilterErrors(ICollection<Error> errList, string moName)
        {
            ICollection<Filter<Error>> filters = new List<Filter<Error>>();
            
            filters.Add(new OmitErrorFilter(errorOmits, moName));
            filters.Add(new Deduplicator(errList.Count));

            return Error.FilterErrors(errList, filters);
        }

        /// <summary>
        /// Writes every input error into a conveyer whose output appends to a fresh list. Flush
        /// runs after the last Write and before the list is returned, so the result is read only
        /// once the chain has been flushed.
        /// </summary>
        public static ICollection<Error> FilterErrors(ICollection<Error> errList, ICollection<Filter<Error>> filters)
        {
            ICollection<Error> filteredErrors = new List<Error>();

            FilterChain<Error> chain = new FilterChain<Error>(filters);

            CollectionOutput<Error> output = new CollectionOutput<Error>(filteredErrors);

            OutputConveyer<Error> conv = chain.CreateOutputConveyer(output);

            foreach (Error err in errList)
            {
                conv.Write(err);
            }

            conv.Flush();

            return filteredErrors;
        }
    }
}
