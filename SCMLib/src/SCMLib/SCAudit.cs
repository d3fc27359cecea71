using EllaVanLib;
using EllaVanLib.DataBase.SC;

namespace SCMLib
{
    /// <summary>
    /// Compares two dump files of a server for the older report (ReportPuzzle), through the
    /// change builder.
    /// </summary>
    public class SCAudit
    {
        /// <summary>The progress window of the report run, or null.</summary>
        public ProgressBarF pbar;

        public SCChanges CompareDBs(string pathDumpPrev, string pathDump)
        {
            WMIChangeBuilder builder = new WMIChangeBuilder((CTaskInfo)null);
            builder.m_pbar = pbar;
            return builder.Compare(pathDumpPrev, pathDump, SCSnapshot.GetServerNameByPathDamp(pathDump));
        }
    }
}
