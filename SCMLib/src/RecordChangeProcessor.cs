/*
 * Fills in who changed a collected item and when, by replaying registry audit events. The
 * constructor indexes registry link rules from an embedded rule set by full HKLM key path.
 * ProcessChangeBatch groups the given changes by object path, reads registry events from the named
 * log files and turns each event into changes. Changes on a linked key are rewritten to the rule's
 * display path. Each resulting change then copies its who-changed entries and time onto every
 * collected change with the same path. Groups persist across calls, and later events overwrite
 * earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.Interface;
using SCMLib.ServerSessions;
using SCMLib.EventAnalysis.Streams;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.AuditTypes.Registry;
using SCMLib.EventAnalysis.ObjectAccess;

/// <summary>
/// Класс предназначен для заполнения значений WhoChanged и EventTime.
/// </summary>
internal sealed class RecordChangeProcessor
{
    /// <summary>
    /// Folder that each log file name is joined to.
    /// </summary>
    private string strEventLogsPath;
    /// <summary>
    /// Конструктор.
    /// </summary>
    public RecordChangeProcessor(string eventLogsPath)
    {
        strEventLogsPath = eventLogsPath;

        // Each record's key template gets the HKEY_LOCAL_MACHINE\ prefix and loses trailing
        // backslashes, so SOFTWARE\X\ becomes HKEY_LOCAL_MACHINE\SOFTWARE\X. A rule is added once
        // per record, so two records on one key list the rule twice.
        RuleSet set = Funcs.XmlDeserialize<RuleSet>(SCMLib.Properties.Resources.ruleset.ToString());
        foreach (Rule rule in set.rules)
        {
            if (rule is RegistryLinkRule)
            {
                RegistryLinkRule regRule = (RegistryLinkRule)rule;

                foreach (RegistryRecord record in regRule.registryRecords)
                {
                    string strTemp = @"HKEY_LOCAL_MACHINE\" + record.registryKey.template.TrimEnd('\\');
                    List<RegistryLinkRule> ret;
                    if (!CheckForRegistryRegisterRule.TryGetValue(strTemp, out ret))
                    {
                        ret = new List<RegistryLinkRule>();
                        CheckForRegistryRegisterRule[strTemp] = ret;
                    }
                    ret.Add(regRule);
                }

            }
        }
    }

    public void ProcessChangeBatch(List<EventLogFile> eventLogFiles, List<SCChangeElem> scClassedState)
    {
        // Paths are grouped ignoring case. Changes with equal paths share one list, and these
        // lists are never cleared between calls.
        foreach (SCChangeElem elem in scClassedState)
        {
            List<SCChangeElem> list;
            if (!CacheEvents.TryGetValue(elem.strObjectPath, out list))
            {
                CacheEvents[elem.strObjectPath] = list = new List<SCChangeElem>();
            }
            list.Add(elem);
        }

        List<string> eventLogs = new List<string>();
        foreach (EventLogFile file in eventLogFiles)
            eventLogs.Add(Funcs.Combine(strEventLogsPath, file.FileName));

        AdevtReader adevtReader = new AdevtReader(eventLogs);
        RegistryEventReader registryEventReader = new RegistryEventReader(adevtReader, null);
        // Events are handled in reader order, so for any path the last matching event decides the
        // final who-changed values and time.
        foreach (RegistryEvent eventRecord in new ConveyerToReader<RegistryEvent>(registryEventReader))
        {
            AnalyzedRegistryEvent analyzedEvent = new AnalyzedRegistryEvent(eventRecord);

            List<SCChangeElem> ret = analyzedEvent.ConvertToChange();
            CheckResumeRegister(ret);
            foreach (SCChangeElem elem in ret)
            {
                List<SCChangeElem> list = new List<SCChangeElem>();
                // A path with no collected changes gets an empty list, so that event change
                // updates nothing.
                if (!CacheEvents.TryGetValue(elem.strObjectPath, out list))
                {
                    list = new List<SCChangeElem>();
                }

                foreach (SCChangeElem a in list)
                {
                    // An edit change with details updates a collected change only if the collected
                    // change's first detail is among the event's details under
                    // ChangeDetailsComparer. Edit changes without details, and all other change
                    // types, update every collected change on the path.
                    if (elem.ctChangeType == ChangeType.edit)
                        if (elem.arrDetails.Count > 0)
                        {
                            // _machine is one shared set reused for each event change, so it must
                            // be emptied before this change's details are put in.
                            _machine.Clear();
                            foreach (SCChangeDetails details in elem.arrDetails)
                                _machine.Put(details);

                            if (_machine.Contains((SCChangeDetails)a.arrDetails[0]))
                            {
                                // Old entries are dropped before copying. Because when is assigned
                                // inside the loop, an event with no who-changed entries clears
                                // them and leaves the time unchanged.
                                a.hWhoChanged.Clear();
                                foreach (string s in elem.hWhoChanged.Keys)
                                {
                                    a.hWhoChanged[s] = elem.hWhoChanged[s];
                                    a.when = elem.when;
                                }
                            }
                        }
                        else
                        {
                            a.hWhoChanged.Clear();
                            foreach (string s in elem.hWhoChanged.Keys)
                            {
                                a.hWhoChanged[s] = elem.hWhoChanged[s];
                                a.when = elem.when;
                            }
                        }
                    else
                    {
                        a.hWhoChanged.Clear();
                        foreach (string s in elem.hWhoChanged.Keys)
                        {
                            a.hWhoChanged[s] = elem.hWhoChanged[s];
                            a.when = elem.when;
                        }
                    }
                }
            }
        }
    }

    private Dictionary<SCChangeElem, List<SCChangeElem>> _dicAllChanges =
        new Dictionary<SCChangeElem, List<SCChangeElem>>(new ChangeElemComparer());
    private Dictionary<string, List<SCChangeElem>> CacheEvents =
        new Dictionary<string, List<SCChangeElem>>(StringComparer.OrdinalIgnoreCase);

    private Dictionary<string, List<RegistryLinkRule>> CheckForRegistryRegisterRule = new Dictionary<string, List<RegistryLinkRule>>(StringComparer.OrdinalIgnoreCase);
    private SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails> _machine = new SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());

    /// <summary>
    /// Replaces the list contents in place. A change whose path has no link rule passes through
    /// unchanged. Otherwise each rule indexed on that path yields one deep copy carrying the rule's
    /// display path; for example, a change on a key indexed by two rules becomes two changes.
    /// </summary>
    private void CheckResumeRegister(List<SCChangeElem> retList)
    {
        List<SCChangeElem> converlist = new List<SCChangeElem>();

        foreach (SCChangeElem elem in retList)
        {
            List<RegistryLinkRule> rules;
            if (!CheckForRegistryRegisterRule.TryGetValue(elem.strObjectPath, out rules))
            {
                converlist.Add(elem);
                continue;
            }

            foreach (RegistryLinkRule rule in rules)
            {
                // The last record whose normalized template equals the change path, ignoring case,
                // is selected.
                RegistryRecord selRecord = null;
                foreach (RegistryRecord record in rule.registryRecords)
                {
                    if (string.Equals(@"HKEY_LOCAL_MACHINE\" + record.registryKey.template.TrimEnd('\\'), elem.strObjectPath,
                        StringComparison.OrdinalIgnoreCase))
                        selRecord = record;
                }

                SCChangeElem ret = Funcs.DeepCopy(elem);
                ret.strObjectPath = rule.DisplayTemplate.template;
                // When the record names a value, only details whose property name equals it are
                // kept, each copied and renamed to the rule's property display name; otherwise the
                // copy keeps all details.
                if (selRecord.registryValue != null)
                {
                    ret.arrDetails.Clear();
                    foreach (SCChangeDetails det in elem.arrDetails)
                    {
                        if (object.Equals(det.strPropName, selRecord.registryValue))
                        {
                            SCChangeDetails newDet = Funcs.DeepCopy(det);
                            newDet.strPropName = rule.PropertyDisplayName;
                            ret.arrDetails.Add(newDet);
                        }
                    }
                }
                converlist.Add(ret);
            }
        }

        // Clearing and refilling keeps the caller's list object, which ProcessChangeBatch iterates
        // next.
        retList.Clear();
        retList.AddRange(converlist);
    }
}
