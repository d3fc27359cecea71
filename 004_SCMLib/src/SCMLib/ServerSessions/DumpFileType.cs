namespace SCMLib.ServerSessions
{
    /// <summary>
    /// Kinds of system snapshot file (the values of <see cref="SystemSnapshotFile.FileType"/>).
    /// </summary>
    public static class DumpFileType
    {
        /// <summary>A zip archive whose first entry is the snapshot text (older sessions).</summary>
        public const int dumpAll = SystemSnapshotFile.V0;

        /// <summary>The snapshot text of one machine, gzip'd.</summary>
        public const int dumpPerMachine = SystemSnapshotFile.V1;
    }
}
