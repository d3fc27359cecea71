namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// The Windows version whose security-log event format an event file holds
    /// (found from the first object-access event in it).
    /// </summary>
    public enum WinLog
    {
        Unknown,
        /// <summary>Windows 2000: events 560/562 without a logon GUID.</summary>
        W2K,
        /// <summary>Windows Server 2003: events 560/567 with a logon GUID.</summary>
        W2K3,
        /// <summary>Windows Server 2008 and later: events 4656/4663/4658/4670.</summary>
        W2K8
    }
}
