/*
 * Queries Win32_Share over WMI with packet-privacy authentication, replacing the base class's
 * searchers with one select of Access, AccessMask and ControlType. If the base query throws a
 * ManagementException, the searcher's scope path is extended and the query runs once more.
 */
using System.Management;
using System.Linq;

internal sealed class WmiSecureQuery : WmiClassListProvider
{
    public WmiSecureQuery(SCMLib.ServerAnalysis.ServerData serverData, SCMLib.DataCollecting.ErrorHandler errorHandler, SCMLib.DataCollecting.IOmitStore omitStore)
        : base(serverData, errorHandler, "Win32_Share", omitStore, string.Empty)
    {
    }

    public override void Init()
    {
        base.Init();
        Session.Options.Authentication = AuthenticationLevel.PacketPrivacy;
        // Clearing first makes this query the only searcher left in the list.
        Searchers.Clear();
        Searchers.AddLast(
            new ManagementObjectSearcher(
            Session,
            new SelectQuery("select Access, AccessMask, ControlType from Win32_Share")));
    }

    public override string ToString()
    {
        return "DiskInfo :: DiskInfoCollector";
    }

    protected override ManagementObjectCollection QueryWithScopeFallback(ManagementObjectSearcher context)
    {
        try
        {
            return base.QueryWithScopeFallback(context);
        }
        catch (ManagementException)
        {
            // The suffix is appended to the existing path, and a second ManagementException from
            // the retry reaches the caller.
            context.Scope.Path.Path += @"\root\default";
            return base.QueryWithScopeFallback(context);
        }
    }
}
