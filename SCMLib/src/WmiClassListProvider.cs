using System;
using System.Collections.Generic;
using System.Management;
using SCMLib.DataCollecting;
using SCMLib.ServerAnalysis;

/// <summary>
/// Snapshot provider of a list of WMI classes: every instance of each class, with its properties.
/// The class list is a text of class names separated by new lines, commas or semicolons.
/// </summary>
internal class WmiClassListProvider : ServerInfoProvider
{
    private readonly string[] classes;
    private readonly string nameSpace;
    private ManagementScope session;
    private readonly LinkedList<ManagementObjectSearcher> searchers = new LinkedList<ManagementObjectSearcher>();

    public WmiClassListProvider(ServerData serverData, ErrorHandler errorHandler, string classList, IOmitStore omitStore, string nameSpace)
        : base(serverData, errorHandler, omitStore)
    {
        this.classes = classList.Split(new char[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < classes.Length; i++)
            classes[i] = classes[i].Trim();
        this.nameSpace = string.IsNullOrEmpty(nameSpace) ? Win32_Class.Namespace : nameSpace;
    }

    protected ManagementScope Session
    {
        get { return session; }
    }

    protected LinkedList<ManagementObjectSearcher> Searchers
    {
        get { return searchers; }
    }

    public override string NameSpace
    {
        get { return nameSpace; }
    }

    public override string[] WMIClassList
    {
        get { return classes; }
    }

    public override void Init()
    {
        ConnectionOptions options = new ConnectionOptions();
        options.EnablePrivileges = true;
        options.Impersonation = ImpersonationLevel.Impersonate;
        session = new ManagementScope(string.Format(@"\\{0}\{1}", serverData.ServerName, nameSpace), options);
        searchers.Clear();
        foreach (string wmiClass in classes)
            searchers.AddLast(new ManagementObjectSearcher(session, new SelectQuery(wmiClass)));
    }

    /// <summary>
    /// Runs the searcher's query, connecting its scope first.
    /// </summary>
    protected virtual ManagementObjectCollection QueryWithScopeFallback(ManagementObjectSearcher context)
    {
        if (!context.Scope.IsConnected)
            context.Scope.Connect();
        return context.Get();
    }

    public override IEnumerable<RecordBuilder> GetData()
    {
        foreach (ManagementObjectSearcher searcher in searchers)
        {
            string wmiClass = searcher.Query is SelectQuery ? ((SelectQuery)searcher.Query).ClassName : searcher.Query.QueryString;
            if (IsObjMatchToOmit(wmiClass))
            {
                yield return new RecordBuilder(serverData.ServerName, NameSpace, wmiClass, true);
                continue;
            }
            using (ManagementObjectCollection found = QueryWithScopeFallback(searcher))
            {
                foreach (ManagementBaseObject mo in found)
                {
                    // Keyed as the snapshot's reader keys an object: the server, then the class and its keys
                    // (WMIDump trims the server; the rules name the class without its namespace).
                    RecordBuilder record = new RecordBuilder(string.Format(@"\\{0}\{1}", serverData.ServerName, mo["__RELPATH"]));
                    foreach (PropertyData p in mo.Properties)
                        record.AddProperty(p.Name, p.Value);
                    record.IsFailed = IsObjMatchToOmit(record);
                    yield return record;
                }
            }
        }
    }

    public override void Dispose()
    {
        foreach (ManagementObjectSearcher searcher in searchers)
            searcher.Dispose();
        searchers.Clear();
    }
}
