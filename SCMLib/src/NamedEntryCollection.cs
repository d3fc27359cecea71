/*
 * Groups AuditRuleSet objects by name under an item name, in a dictionary that ignores case.
 */
using SCMLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;

internal sealed class NamedEntryCollection
{
    protected string itemName;
    protected Dictionary<string, AuditRuleSet> entries = new Dictionary<string, AuditRuleSet>(StringComparer.OrdinalIgnoreCase);

    public NamedEntryCollection()
    {
    }

    public NamedEntryCollection(string name)
    {
        this.itemName = name;
    }

    /// <summary>
    /// Makes a deep copy: each rule set is cloned through AuditRuleSet's copy constructor, so
    /// changes to the copy do not reach the source.
    /// </summary>
    public NamedEntryCollection(NamedEntryCollection other)
    {
        this.itemName = other.itemName;
        this.entries.Clear();
        foreach (KeyValuePair<string, AuditRuleSet> pair in other.entries)
        {
            AuditRuleSet ruleSet = new AuditRuleSet(pair.Value);
            this.entries.Add(pair.Key, ruleSet);
        }
    }

    public string GetName()
    {
        return this.itemName;
    }

    /// <summary>
    /// Returns the live dictionary, so callers' changes alter this collection.
    /// </summary>
    public Dictionary<string, AuditRuleSet> GetEntries()
    {
        return this.entries;
    }

    public void AddEntry(AuditRuleSet entry)
    {
        try
        {
            // The key is the rule set's own name. A name already present in any letter case makes
            // Dictionary.Add throw ArgumentException, which is logged and rethrown.
            this.entries.Add(entry.GetName(), entry);
        }
        catch (Exception exception)
        {
            Trace.TraceWarning("Failed to insert SPN binding [" + entry.GetName() + "] to page [" + this.GetName() + "]:" + exception.ToString());
            throw exception;
        }
    }

    public AuditRuleSet FindEntry(string name)
    {
        // Lowercasing does not change the result because the comparer already ignores case; a null
        // name throws here.
        name = name.ToLower();
        AuditRuleSet ruleSet = null;
        if (this.entries.TryGetValue(name, out ruleSet))
        {
            return ruleSet;
        }
        // Returns null, not an exception, when no rule set has that name.
        return null;
    }
}
