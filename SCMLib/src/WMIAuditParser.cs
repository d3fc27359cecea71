using System;
using System.Collections.Generic;
using EllaVanLib.DataBase;
using SCMLib.EventAnalysis;

/// <summary>
/// The audit line of an object of a text rule file: which event analysis attributes its changes
/// ("&lt;audit type&gt; [&lt;linked registry key&gt;[.&lt;value&gt;]]", after an optional "NAME:" prefix),
/// and for registry-linked objects the selections that tell a change of each kind.
/// </summary>
sealed class WMIAuditParser
{
    private WMIAuditType auditType = WMIAuditType.NONE;
    private string linkTo = string.Empty;
    private readonly Dictionary<ChangeType, string> changeValues = new Dictionary<ChangeType, string>();

    public WMIAuditParser(string auditLine)
    {
        string text = (auditLine ?? string.Empty).Trim();
        int colon = text.IndexOf(':');
        if (colon >= 0)
            text = text.Substring(colon + 1).Trim();

        string[] parts = text.Split(new char[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length > 0)
            auditType = (WMIAuditType)Enum.Parse(typeof(WMIAuditType), parts[0], true);
        if (parts.Length > 1)
            linkTo = parts[1].Trim();
    }

    public WMIAuditType AuditType
    {
        get { return auditType; }
    }

    public string LinkTo
    {
        get { return linkTo; }
    }

    public void SetChangeValue(ChangeType changeType, string line)
    {
        int colon = line.IndexOf(':');
        changeValues[changeType] = (colon >= 0 ? line.Substring(colon + 1) : line).Trim();
    }

    /// <summary>The registry key (the linked key, or the selection given for the kind of change) a change of the kind shows in.</summary>
    public string GetKeyByChangeType(ChangeType changeType)
    {
        return GetChangeValue(changeType) ?? linkTo;
    }

    public string GetChangeValue(ChangeType changeType)
    {
        string value;
        return changeValues.TryGetValue(changeType, out value) ? value : null;
    }
}
