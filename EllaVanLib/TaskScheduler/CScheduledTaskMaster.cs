namespace EllaVanLib.TaskScheduler
{
    /// <summary>
    /// The products' scheduled task: its job and the messages about what it produced.
    /// </summary>
    public static partial class CScheduledTaskMaster
    {
        /// <summary>
        /// The warning shown when a report is asked for but the scheduled task has not yet made
        /// the snapshots it needs.
        /// </summary>
        public static string GetReportWarningNoSnapshots()
        {
            return "There are not enough snapshots to build a report yet: the scheduled task must run at least twice for a server before its changes can be reported.";
        }
    }
}
