using System;

/// <summary>
/// Base of the Security-log account event parsers (users and groups created, changed, deleted,
/// members added or removed, passwords set, accounts renamed). Each parser's SetKeys names the
/// insertion strings of its events; this base reads them after the line is parsed.
/// </summary>
internal abstract class AccountEventParserBase : SCMLib.EventAnalysis.ParsedEventBase
{
    /// <summary>Key of the name of the user who made the change.</summary>
    protected string aow;
    /// <summary>Key of the domain of the user who made the change.</summary>
    protected string aox;
    /// <summary>Key of the name of the account (user or group) that was changed.</summary>
    protected string aou;
    /// <summary>Key of the domain of the account that was changed.</summary>
    protected string aov;
    /// <summary>Key of the part the event adds or removes (the group member).</summary>
    protected string apa;
    /// <summary>Value of the part the event adds or removes, read by ResolvePartValue.</summary>
    protected string apb;
    /// <summary>Key of the account's name after a rename.</summary>
    protected string apc;
    /// <summary>Key of the account's name before a rename.</summary>
    protected string ape;

    public override void SetLine(string line)
    {
        apb = null;
        base.SetLine(line);
        ResolvePartValue();
    }

    /// <summary>Reads the value of the part (apb) from the key apa.</summary>
    protected abstract void ResolvePartValue();

    protected override void InitUser()
    {
        base.InitUser();
        if (!string.IsNullOrEmpty(user))
            return;
        if (!string.IsNullOrEmpty(aow))
            strParts.TryGetValue(aow, out user);
    }

    protected override void InitDomain()
    {
        base.InitDomain();
        if (!string.IsNullOrEmpty(domain))
            return;
        if (!string.IsNullOrEmpty(aox))
            strParts.TryGetValue(aox, out domain);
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
        return Value(aou);
    }

    public string GetTargetDomain()
    {
        return Value(aov);
    }

    public string GetMemberName()
    {
        return apb;
    }

    /// <summary>The other name of a renamed account (the one the event does not keep under aou).</summary>
    public string GetNewTargetName()
    {
        return Value(ape);
    }
}
