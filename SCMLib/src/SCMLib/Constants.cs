namespace SCMLib
{
    /// <summary>
    /// Texts the snapshot notifier (WMINotifier) builds file names and reports with.
    /// </summary>
    public static class Constants
    {
        /// <summary>Separates the parts of a date in a merged dump's file name.</summary>
        public const string tilda = "~";

        /// <summary>Line break of the report text.</summary>
        public const string endl = "\r\n";

        /// <summary>What follows the date in a dump's file name (cut off before the date is read).</summary>
        public static readonly string datetimeDumpPathFormat = "." + SCSnapshot.GetSnapshotFileExt();
    }
}
