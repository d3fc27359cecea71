/*
 * Private constructor that hands the registry key and server data to the base class.
 */
using SCMLib.DataCollecting;
using SCMLib.ServerAnalysis;

partial class UninstallEntry
{
    private UninstallEntry(WinAPIRegistryKey key, ServerData serverData)
        : base(key, serverData)
    {
    }
}
