/*
 * Reads a line-based rule file into two lookups and turns them into a list of display rules. The
 * StreamReader constructor parses at once. ParseSections finds each section start, and
 * ParseSection handles that section's directive lines, handing nested blocks to ParseChangeValues,
 * ParseObjectBody and ParsePropertyBody. All of these read from the same reader, so each nested
 * call consumes its block's lines up to its end marker before the outer loop resumes. LoadRuleSet
 * hands both dictionaries to a RuleSetContext, and AddDefaultRules then builds Rule objects from
 * them and writes those rules as XML to a log file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using SCMLib;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using EllaVanLib.DataBase.EventAnalysis;
using SCMLib.EventAnalysis;

sealed class RuleFileParser
{
    /// <summary>
    /// Shared by every parse method, and each ReadLine call advances it, so lines read by a nested
    /// method are never seen by its caller. It is null when the object is built with the
    /// RuleSetContext constructor.
    /// </summary>
    protected StreamReader reader = null;

    /// <summary>
    /// Maps each parsed property record to the section item it was declared in. AddDefaultRules
    /// uses this map to find a property's section, path and parser.
    /// </summary>
    protected Dictionary<AuditRuleSet, AuditItem> ruleSectionsByObject =
        new Dictionary<AuditRuleSet, AuditItem>();

    /// <summary>
    /// Category collections by name, compared without regard to case. ParseSection reuses an
    /// existing collection of the same name, so a category that appears in several sections gathers
    /// the properties of all of them in one collection.
    /// </summary>
    protected Dictionary<string, NamedEntryCollection> objectsByName =
                new Dictionary<string, NamedEntryCollection>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Takes nothing from the argument and leaves reader null, so nothing is parsed and both
    /// dictionaries stay empty.
    /// </summary>
    public RuleFileParser(RuleSetContext ruleSet)
    {
    }

    public RuleFileParser(StreamReader streamReader)
    {
        reader = streamReader;

        // Parsing runs inside the constructor and its true/false result is dropped. An exception
        // thrown while copying a section's categories propagates out of the constructor.
        ParseSections();
    }

    public static RuleSetContext LoadRuleSet(StreamReader streamReader)
    {
        RuleFileParser reader = new RuleFileParser(streamReader);
        RuleSetContext rs = new RuleSetContext();
        // The context receives the parser's own dictionary instances, holding whatever was
        // collected before parsing reached the end of input or stopped at a failed section.
        rs.eventsDict = reader.ruleSectionsByObject;
        rs.categoriesDict = reader.objectsByName;
        // Must come after both dictionaries are set on rs, because it reads them from the context.
        AddDefaultRules(rs);
        return rs;
    }

    /// <summary>
    /// Scans for section start lines and ignores blank lines, lines beginning with // and any other
    /// line outside a section. It returns false as soon as one section fails, leaving the sections
    /// read before it in the dictionaries, and returns true on reaching the end of input.
    /// </summary>
    protected bool ParseSections()
    {
        if (reader == null)
        {
            return false;
        }

        // Only the property map is cleared here; objectsByName keeps its entries.
        ruleSectionsByObject.Clear();
        String line;
        while ((line = reader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.IndexOf("//") == 0) continue;
            if (line.IndexOf(SCMLib.Resource.OBJ_PATTERN) == 0)
            {
                // Everything after the first 13 characters, trimmed, names the section.
                String eventName = line.Substring(13).Trim();
                AuditItem eventRecord = new AuditItem(eventName);
                if (ParseSection(reader, eventRecord))
                {
                    try
                    {
                        // Copies the section's categories into objectsByName, replacing any entry
                        // that has the same key.
                        foreach (KeyValuePair<string, NamedEntryCollection> categoryKeyValue in eventRecord.GetItems())
                        {
                            objectsByName[categoryKeyValue.Key] = categoryKeyValue.Value;
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.TraceWarning("SCMLib.Json.RulesReader.AddNewEvent() - error by " + eventRecord.GetPath() + " event processing: " + e.ToString());
                        throw e;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// For every property of every category, builds a Rule carrying the category and property
    /// names, plus one PropertyValue for each value pair of the property. Only properties found in
    /// eventsDict become rules; the rest are skipped.
    /// </summary>
    private static void AddDefaultRules(RuleSetContext eventSet)
    {
        Rule rule;

        List<Rule> ruleList = new List<Rule>();

        foreach (var categoryKeyValue in eventSet.categoriesDict)
        {
            foreach (var propertyKeyValue in categoryKeyValue.Value.GetEntries())
            {
                rule = new Rule();
                rule.ObjectName = categoryKeyValue.Key;
                rule.PropertyName = propertyKeyValue.Key;
                foreach (var displayValue in propertyKeyValue.Value.GetRules())
                {
                    PropertyValue pv = new PropertyValue();
                    pv.value = displayValue.Key;
                    pv.displayValue = displayValue.Value.GetRight();
                    rule.valueDisplayNames.Add(pv);
                }

                AuditItem eventRecord;
                // The lookup key is the property record itself, as stored by ParseObjectBody.
                if (eventSet.eventsDict.TryGetValue(propertyKeyValue.Value, out eventRecord))
                {
                    rule.dbObjectType = eventRecord.GetSection();
                    rule.DisplayTemplate = new StringTemplate();
                    // Keeps the path up to its first dot, so 'Service.State' gives 'Service',
                    // while a path with no dot is used whole.
                    rule.DisplayTemplate.template = eventRecord.GetPath().IndexOf('.') >= 0 ? eventRecord.GetPath().Substring(0, eventRecord.GetPath().IndexOf('.')) : eventRecord.GetPath();
                    rule.PropertyDisplayName = eventRecord.GetSuffix();
                    if (eventRecord.Parser != null)
                    {
                        rule.auditType = eventRecord.Parser.AuditType;
                        if (eventRecord.Parser.AuditType == WMIAuditType.Registry)
                        {
                            // For registry audits the rule is replaced by a RegistryLinkRule built
                            // from it, so propertyType and the list entry below apply to the
                            // wrapper.
                            RegistryLinkRule registryLinkRule = new RegistryLinkRule(rule);
                            RegistryRecord registryRecord = new RegistryRecord();
                            // LinkTo is split on dots. 'Key.Value' gives key 'Key' and value
                            // 'Value', while 'Key' or 'Key.' gives a key only. Any parts after the
                            // second are ignored.
                            String[] keyParts = eventRecord.Parser.LinkTo.Split('.');
                            registryRecord.registryKey = new StringTemplate();
                            registryRecord.registryKey.template = keyParts[0];
                            if (keyParts.Length > 1 && !string.IsNullOrEmpty(keyParts[1]))
                            {
                                registryRecord.registryValue = new StringTemplate();
                                registryRecord.registryValue.template = keyParts[1];
                            }
                            registryLinkRule.registryRecords.Add(registryRecord);
                            rule = registryLinkRule;
                        }
                    }
                    rule.propertyType = eventRecord.ValueType;
                    ruleList.Add(rule);
                }
            }
        }

        {
            RuleSet defaultRuleSet = new RuleSet();
            defaultRuleSet.rules = ruleList;

            {
                // The rule list is serialized to XML and written to SCM_default_rules.log in the
                // current working directory, replacing any earlier file. I/O and access errors are
                // traced as warnings and otherwise ignored.
                string xmled = Funcs.XmlSerialize(defaultRuleSet);
                try
                {
                    System.IO.File.WriteAllText("SCM_default_rules.log", xmled);
                }
                catch (IOException e)
                {
                    Trace.TraceWarning("SCMLib.RuleFileParser.AddDefaultRules() - cannot write default rules log: " + e.Message);
                }
                catch (UnauthorizedAccessException e)
                {
                    Trace.TraceWarning("SCMLib.RuleFileParser.AddDefaultRules() - cannot write default rules log: " + e.Message);
                }
            }
        }
    }
    /// <summary>
    /// Reads one section's lines until its end marker (returns true) or the end of input (returns
    /// false). Each directive prefix is tested separately rather than as an else-if chain, so a
    /// line that starts with more than one prefix is applied once for each. Unrecognized lines are
    /// skipped.
    /// </summary>
    protected bool ParseSection(StreamReader rulesReader, AuditItem eventRecord)
    {
        String line;
        while ((line = rulesReader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.IndexOf("//") == 0) continue;
            if (line.IndexOf(SCMLib.Resource.END_OBJ_PATTERN) == 0)
            {
                return true;
            }
            else
            {
                if (line.IndexOf(SCMLib.Resource.MESSAGE_PATTERN) == 0)
                {
                    // The fixed offsets in these Substring calls skip the leading characters of
                    // each directive line. The AUDIT and registry branches instead pass the whole
                    // line to WMIAuditParser.
                    String objName = line.Substring(14).Trim();
                    eventRecord.SetSection(objName);
                }
                if (line.IndexOf(SCMLib.Resource.AUDIT_WMI_PATTERN) == 0)
                {
                    String wmiAuditStr = line.Substring(9).Trim();
                    eventRecord.SetParser(new WMIAuditParser(wmiAuditStr));
                }
                if (line.IndexOf(SCMLib.Resource.PROP_TYPE_PATTERN) == 0)
                {
                    String sDataType = line.Substring(11).Trim();
                    eventRecord.SetKey(sDataType);
                }

                if (line.IndexOf(SCMLib.Resource.BOOL_PATTERN) == 0)
                {
                    eventRecord.ValueType = WMISCMValueType.Bool;
                }

                if (line.IndexOf(SCMLib.Resource.INT_PATTERN) == 0)
                {
                    eventRecord.ValueType = WMISCMValueType.Int;
                }

                if (line.IndexOf(SCMLib.Resource.DATETIME_PATTERN) == 0)
                {
                    eventRecord.ValueType = WMISCMValueType.DateTime;
                }

                if (line.IndexOf(SCMLib.Resource.FLAGS_PATTERN) == 0)
                {
                    // A flags directive also sets IsEnabled, which the other value-type lines do
                    // not.
                    eventRecord.IsEnabled = true;
                    eventRecord.ValueType = WMISCMValueType.Flags;
                }

                if (line.IndexOf(SCMLib.Resource.AUDIT_PATTERN) == 0)
                {
                    eventRecord.Parser = new WMIAuditParser(line);
                }

                if (line.IndexOf(SCMLib.Resource.AUDIT_REGISTRY_PATTERN) == 0)
                {
                    eventRecord.Parser = new WMIAuditParser(line);
                    // The lines after a registry audit line, up to END_AUDIT_PATTERN, are consumed
                    // by ParseChangeValues. Select lines inside that block therefore become change
                    // values and never reach the SELECT branch below.
                    ParseChangeValues(rulesReader, ref eventRecord.Parser);
                }

                if (line.IndexOf(SCMLib.Resource.ACTIONOBJ_CATEGORY_PATTERN) == 0)
                {
                    String actionCategory = line.Substring(13).Trim();
                    eventRecord.SetLabel(actionCategory.ToLower());
                }
                if (line.IndexOf(SCMLib.Resource.ACTION_CATEGORY_PATTERN) == 0)
                {
                    String actionCategory = line.Substring(16).Trim();
                    eventRecord.SetDefaultValue(actionCategory.ToLower());
                }
                if (line.IndexOf(SCMLib.Resource.SELECT_PATTERN) == 0)
                {
                    // The whole remainder is lowercased before the split and each part is trimmed
                    // after it, so the parts ' Name ' and 'STATE' become 'name' and 'state'.
                    String selectStr = line.Substring(13).Trim().ToLower();
                    string[] selectProperies = selectStr.Split(SCMLib.Resource.SEPARATOR.ToCharArray());
                    if (selectProperies.Length > 0)
                    {
                        for (int i = 0; i < selectProperies.Length; i++) selectProperies[i] = selectProperies[i].Trim();
                        eventRecord.Values = new System.Collections.ArrayList(selectProperies);
                    }
                }
                if (line.IndexOf(SCMLib.Resource.PROPERTY_CATEGORY_PATTERN) == 0)
                {
                    String categoryName = line.Substring(12).Trim().ToLower();
                    NamedEntryCollection categoryRecord = null;

                    // An existing category from an earlier section is reused. If a property name
                    // already exists in it, ParseObjectBody fails, which fails this section and
                    // stops ParseSections.
                    if (!objectsByName.TryGetValue(categoryName, out categoryRecord))
                    {
                        categoryRecord = new NamedEntryCollection(categoryName);
                    }
                    if (ParseObjectBody(rulesReader, categoryRecord, eventRecord))
                    {
                        eventRecord.AddItem(categoryRecord);
                    }
                    else
                    {
                        return false;
                    }
                }

            }
        }
        return false;
    }
    /// <summary>
    /// Reads change lines until END_AUDIT_PATTERN or the end of input, passing each whole matching
    /// line to SetChangeValue: plain select lines as Modified, parent ones as Added and child ones
    /// as Deleted. If input ends here, ParseSection then reads null and reports the section as
    /// failed. An exception stops the block, and ParseSection continues from the reader's current
    /// position.
    /// </summary>
    protected void ParseChangeValues(StreamReader rulesReader, ref WMIAuditParser wmiParser)
    {
        try
        {
            string line;
            while ((line = rulesReader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.IndexOf("//") == 0) continue;
                if (line.IndexOf(SCMLib.Resource.END_AUDIT_PATTERN) == 0)
                {
                    break;
                }
                if (line.IndexOf(SCMLib.Resource.SELECT_PATTERN) == 0)
                {
                    wmiParser.SetChangeValue(ChangeType.Modified, line);
                }
                if (line.IndexOf(SCMLib.Resource.SELECT_PATTERN_PARENT) == 0)
                {
                    wmiParser.SetChangeValue(ChangeType.Added, line);
                }
                if (line.IndexOf(SCMLib.Resource.SELECT_PATTERN_CHILD) == 0)
                {
                    wmiParser.SetChangeValue(ChangeType.Deleted, line);
                }
            }
            return;
        }
        catch (Exception)
        {
        }

    }
    /// <summary>
    /// Reads property blocks until the category end marker (returns true) or the end of input
    /// (returns false). Any other line is ignored.
    /// </summary>
    protected bool ParseObjectBody(StreamReader rulesReader, NamedEntryCollection categoryRecord, AuditItem eventRecord)
    {
        String line;
        while ((line = rulesReader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.IndexOf("//") == 0) continue;
            if (line.IndexOf(SCMLib.Resource.END_PROPERTY_CATEGORY_PATTERN) == 0)
            {
                return true;
            }
            if (line.IndexOf(SCMLib.Resource.PROPERTY_PATTERN) == 0)
            {
                String propertyName = line.Substring(11).Trim().ToLower();
                AuditRuleSet propertyRecord = null;

                // A property name that is already in the category returns false at once instead of
                // being merged.
                if (!categoryRecord.GetEntries().TryGetValue(propertyName, out propertyRecord))
                {
                    propertyRecord = new AuditRuleSet(propertyName);
                    // If the property body runs to the end of input, the property is not added.
                    // The next read in this loop then gets null, so the method returns false.
                    if (ParsePropertyBody(rulesReader, propertyRecord))
                    {
                        // On success the property is recorded in the category, and also in
                        // ruleSectionsByObject together with the section it came from.
                        categoryRecord.AddEntry(propertyRecord);
                        ruleSectionsByObject[propertyRecord] = eventRecord;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Collects value pairs until the property end marker (returns true) or the end of input
    /// (returns false).
    /// </summary>
    protected bool ParsePropertyBody(StreamReader rulesReader, AuditRuleSet propertyRecord)
    {
        String line;
        while ((line = rulesReader.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.IndexOf("//") == 0) continue;
            if (line.IndexOf(SCMLib.Resource.END_PROPERTY_PATTERN) == 0)
            {
                return true;
            }
            else
            {
                // Each character of the separator string splits the line, and a line that produces
                // only one part is ignored. The first part, trimmed and lowercased, becomes the
                // key and the second, trimmed, becomes the display value; later parts are dropped.
                // For example, the parts ' Running ', ' Yes ' and 'x' give ('running', 'Yes').
                String[] valueParams = line.Split(SCMLib.Resource.PROPERTYNAME_VALUE_SEPARATOR.ToCharArray());
                if (valueParams.Length > 1)
                {
                    StringPair displayValue = new StringPair(valueParams[0].Trim().ToLower(), valueParams[1].Trim());
                    propertyRecord.AddRule(displayValue);
                }
            }
        }
        return false;
    }

}
