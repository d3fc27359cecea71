using System;

namespace SCMLib.ServerSessions
{
    /// <summary>
    /// An error of building or sending a report.
    /// </summary>
    [Serializable]
    public class ReportError : Error
    {
        public ReportError()
        {
        }

        public ReportError(SeverityLevel severity, string serverName, string text)
            : base(severity, serverName, text)
        {
        }
    }
}
