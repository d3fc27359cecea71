using System.Collections.Generic;
using EllaVanLib.DataBase.SC;

namespace SCMLib.Reporting
{
    /// <summary>
    /// The part of a report that one server gives: its changes, its errors, and whether this is
    /// its first report (no earlier session to compare with).
    /// </summary>
    public class ReportData
    {
        public IEnumerable<SCChangeElem> Changes;

        public ICollection<SCMLib.ServerSessions.Error> Errors;

        public string ServerName;

        public bool FirstReport;
    }
}
