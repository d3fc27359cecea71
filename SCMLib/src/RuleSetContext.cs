using System.Collections.Generic;

/// <summary>
/// What a text rule file holds once read: the object section each property entry belongs to,
/// and the property entries by class name.
/// </summary>
sealed class RuleSetContext
{
    public Dictionary<AuditRuleSet, AuditItem> eventsDict = new Dictionary<AuditRuleSet, AuditItem>();
    public Dictionary<string, NamedEntryCollection> categoriesDict = new Dictionary<string, NamedEntryCollection>();
}
