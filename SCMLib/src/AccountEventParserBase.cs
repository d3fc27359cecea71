using System;

/// <summary>
/// Base of the Security-log account event parsers (users and groups created, changed, deleted,
/// members added or removed, passwords set, accounts renamed). Each parser's SetKeys names the
/// insertion strings of its events; this base reads them after the line is parsed.
/// </summary>
internal abstract class AccountEventParserBase : SCMLib.EventAnalysis.ParsedEventBase
{
    /// <summary>Key of the name of the user who made the change.</summary>
    protected string userKey;
    /// <summary>Key of the domain of the user who made the change.</summary>
    protected string domainKey;
    /// <summary>Key of the name of the account (user or group) that was changed.</summary>
    protected string targetNameKey;
    /// <summary>Key of the domain of the account that was changed.</summary>
    protected string targetDomainKey;
    /// <summary>Key of the part the event adds or removes (the group member).</summary>
    protected string memberKey;
    /// <summary>Value of the part the event adds or removes, read by ResolvePartValue.</summary>
    protected string memberName;
    /// <summary>Key of the account's name after a rename.</summary>
    protected string apc;
    /// <summary>Key of the account's name before a rename.</summary>
    protected string ape;

    public override void SetLine(string line)
    {
        memberName = null;
        base.SetLine(line);
        ResolvePartValue();
    }

    /// <summary>Reads the value of the part (memberName) from the key memberKey.</summary>
    protected abstract void ResolvePartValue();

    protected override void InitUser()
    {
        base.InitUser();
        if (!string.IsNullOrEmpty(user))
            return;
        if (!string.IsNullOrEmpty(userKey))
            strParts.TryGetValue(userKey, out user);
    }

    protected override void InitDomain()
    {
        base.InitDomain();
        if (!string.IsNullOrEmpty(domain))
            return;
        if (!string.IsNullOrEmpty(domainKey))
            strParts.TryGetValue(domainKey, out domain);
    }

    private string Value(string key)
    {
        string value = null;
        if (!string.IsNullOrEmpty(key))
            strParts.TryGetValue(key, out value);
        return value;
    }

    public string GetTargetName()
    {
        return Value(targetNameKey);
    }

    public string GetTargetDomain()
    {
        return Value(targetDomainKey);
    }

    public string GetMemberName()
    {
        return memberName;
    }

    /// <summary>The other name of a renamed account (the one the event does not keep under targetNameKey).</summary>
    public string GetNewTargetName()
    {
        return Value(ape);
    }
}
