namespace SCMLib.ServerSessions
{
    /// <summary>
    /// Kinds of system snapshot file (the values of <see cref="SystemSnapshotFile.FileType"/>).
    /// </summary>
    public static class DumpFileType
    {
        /// <summary>The snapshot text of one machine, gzip'd (older sessions, the old API's dumps).</summary>
        public const int dumpPerMachine = SystemSnapshotFile.V0;

        /// <summary>A zip archive whose first entry is the snapshot text (the snapshot collector's).</summary>
        public const int dumpAll = SystemSnapshotFile.V1;
    }
}
