namespace SCMLib
{
    /// <summary>
    /// What the older report (ReportPuzzle) found before building its rows: the first snapshot
    /// taken, warnings, or nothing special.
    /// </summary>
    public enum ReportFirstRunResult
    {
        Success,
        Warnings,
        None
    }
}
