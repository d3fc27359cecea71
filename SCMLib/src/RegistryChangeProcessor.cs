/*
 * Attributes expected registry changes to the accounts and times found in registry audit events.
 * ProcessEventLogs sorts the given changes by their rule's audit type, then reads registry events
 * through a filter chosen by the log's Windows format and converts each event into changes. Each
 * converted change is matched against Process changes by exact path and against every LocalPolicy
 * change by the regular expressions of its link rule. A match writes who-changed entries and time
 * into the expected change object itself, so results appear in the list the caller passed in, with
 * later events overwriting earlier ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib;
using SCMLib.EventAnalysis;
using System.Text.RegularExpressions;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.ObjectAccess;
using SCMLib.EventAnalysis.AuditTypes.Registry;


internal sealed class RegistryChangeProcessor
{
    /// <summary>
    /// Folder that log file names are joined to.
    /// </summary>
    private string TargetHostPath;

    /// <summary>
    /// Process changes keyed by object path, ignoring case; several changes can share one path.
    /// </summary>
    private Dictionary<string, List<ExtChange>> policies =
        new Dictionary<string, List<ExtChange>>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// LocalPolicy changes. Their rules match by pattern rather than exact path, so each one is
    /// tested against every converted event change.
    /// </summary>
    private List<ExtChange> regChanges = new List<ExtChange>();

    /// <summary>
    /// PolicyMember changes keyed by object path, ignoring case.
    /// </summary>
    private Dictionary<string, List<ExtChange>> regKeyToMember = new Dictionary<string, List<ExtChange>>(StringComparer.OrdinalIgnoreCase);

    public RegistryChangeProcessor(string rootPath)
    {
        this.TargetHostPath = rootPath;
    }

    public void ProcessEventLogs(List<SCMLib.ServerSessions.EventLogFile> logs, List<ExtChange> changes)
    {
        ExtChange change;

        // The buckets are cleared so each call works only with the changes passed to it.
        policies.Clear();
        regChanges.Clear();
        regKeyToMember.Clear();

        foreach (ExtChange cur in changes)
        {
            change = cur;

            // Changes with any other audit type are ignored.
            switch (change.Rule.auditType)
            {
                case WMIAuditType.Process:
                    List<ExtChange> lst;
                    if (!policies.TryGetValue(change.Change.strObjectPath, out lst))
                    {
                        lst = new List<ExtChange>();
                        policies[change.Change.strObjectPath] = lst;
                    }

                    lst.Add(change);
                    continue;

                case WMIAuditType.LocalPolicy:
                    regChanges.Add(change);
                    continue;

                case WMIAuditType.PolicyMember:
                    List<ExtChange> chgs;
                    if (!regKeyToMember.TryGetValue(change.Change.strObjectPath, out chgs))
                    {
                        chgs = new List<ExtChange>();
                        regKeyToMember[change.Change.strObjectPath] = chgs;
                    }

                    chgs.Add(change);
                    continue;

                default:
                    continue;
            }
        }

        List<string> logFiles = new List<string>();
        foreach (SCMLib.ServerSessions.EventLogFile file in logs)
        {
            logFiles.Add(Funcs.Combine(this.TargetHostPath, file.FileName));
        }

        AdevtReader reader = new AdevtReader(logFiles);
        RegistryEventReader eventReader = new RegistryEventReader(reader, null);
        Filter<RegistryEvent> oaFliter = null;

        // The filter is chosen from the log format the reader reports. Any other format leaves it
        // null, and events are then read unfiltered.
        switch (eventReader.WinLog)
        {
            case WinLog.W2K:
                oaFliter = new W2kOaFilter<RegistryEvent>(20000);
                break;
            case WinLog.W2K3:
                oaFliter = new W2k3OaFilter<RegistryEvent>(20000);
                break;
            case WinLog.W2K8:
                oaFliter = new W2k8RegistryFilter(20000);
                break;
        }

        InputConveyer<RegistryEvent> conveyer;
        if (oaFliter != null)
        {
            conveyer = oaFliter.CreateInputConveyer(eventReader);
        }
        else
        {
            conveyer = eventReader;
        }

        RegistryEvent curEvent;
        AnalyzedRegistryEvent aRegEvent;
        List<SCChangeElem> aChanges;
        foreach (RegistryEvent cur in new ConveyerToReader<RegistryEvent>(conveyer))
        {
            curEvent = cur;
            aRegEvent = new AnalyzedRegistryEvent(curEvent);
            aChanges = aRegEvent.ConvertToChange();

            // Both matchers see every converted change, so one event can update Process and
            // LocalPolicy changes alike.
            foreach (SCChangeElem logChange in aChanges)
            {
                RemakeSetKeyChange(logChange);
                RemakeAddKeyValueChange(logChange);
            }
        }
    }

    /// <summary>
    /// Only Process changes whose path equals the event change's path, ignoring case, are
    /// considered.
    /// </summary>
    private void RemakeSetKeyChange(SCChangeElem logChange)
    {
        List<ExtChange> chgs = new List<ExtChange>();

        if (!policies.TryGetValue(logChange.strObjectPath, out chgs))
        {
            return;
        }

        foreach (ExtChange extRule in chgs)
        {
            SCChangeElem rule = extRule.Change;
            RemakeDetailedChangeForMembers(logChange, rule);
        }
    }

    private void RemakeDetailedChangeForMembers(SCChangeElem logChange, SCChangeElem rule)
    {
        // An Added change accepts only Added events, filtered by details with flag true. A Removed
        // change accepts details-filtered Added events with flag false, and accepts Removed events
        // unconditionally, replacing its entries. A Modified change accepts any event and replaces
        // its entries. Other change types are left alone.
        switch (rule.ctChangeType)
        {
            case ChangeType.Added:
                if (logChange.ctChangeType != ChangeType.Added)
                {
                    return;
                }

                RemakeDetails(logChange, rule, true);
                break;
            case ChangeType.Removed:
                if (logChange.ctChangeType == ChangeType.Added)
                {
                    RemakeDetails(logChange, rule, false);
                }

                // After an Added event has been handled by RemakeDetails, this check returns,
                // because Added is not Removed.
                if (logChange.ctChangeType != ChangeType.Removed)
                {
                    return;
                }

                rule.hWhoChanged.Clear();

                foreach (string key in logChange.hWhoChanged.Keys)
                {
                    rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                    // when is set inside the loop, so a Removed event without who-changed entries
                    // clears the set and keeps the old time.
                    rule.when = logChange.when;
                }
                break;
            case ChangeType.Modified:
                {
                    rule.hWhoChanged.Clear();
                    foreach (string key in logChange.hWhoChanged.Keys)
                    {
                        rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                        rule.when = logChange.when;
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// When the event has details, the change is taken only if its first detail is among them; a
    /// match with a null new value clears the entries first. An event without details is always
    /// taken. Entries are merged: existing keys are overwritten and others kept. The time is set
    /// when flag is true or the set is still empty, so with flag false only the first event's time
    /// sticks.
    /// </summary>
    private void RemakeDetails(SCChangeElem logChange, SCChangeElem rule, bool flag)
    {
        SCChangeDetails logDetails;
        SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails> logRecords = new SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());

        if (logChange.arrDetails.Count > 0)
        {
            logRecords.Clear();
            foreach (SCChangeDetails det in logChange.arrDetails)
            {
                logDetails = det;
                logRecords.Put(logDetails);
            }

            SCChangeDetails firstDetails = (SCChangeDetails)rule.arrDetails[0];
            if (logRecords.Contains(firstDetails))
            {
                if (firstDetails.strNewVal == null)
                {
                    rule.hWhoChanged.Clear();
                }
            }
            else
            {
                return;
            }
        }

        foreach (string key in logChange.hWhoChanged.Keys)
        {
            if (rule.hWhoChanged.Count == 0 || flag)
            {
                rule.when = logChange.when;
            }
            rule.hWhoChanged[key] = logChange.hWhoChanged[key];
        }
    }

    /// <summary>
    /// keyPath is the rest of the path after the Perflib\009 prefix; for example,
    /// ...\Perflib\009\Counter gives \Counter. For any other path, or a null one, it stays empty,
    /// and every pattern is then matched against the empty string.
    /// </summary>
    private void RemakeAddKeyValueChange(SCChangeElem logChange)
    {
        string keyPath = string.Empty;

        if (logChange.strObjectPath != null &&
            logChange.strObjectPath.StartsWith(
                "HKLM\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Perflib\\009",
                StringComparison.OrdinalIgnoreCase))
        {
            keyPath = logChange.strObjectPath.Substring("HKLM\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Perflib\\009".Length);
        }

        foreach (ExtChange extRule in regChanges)
        {
            SCChangeElem rule = extRule.Change;
            // LocalPolicy changes must carry a RegistryLinkRule, otherwise this cast throws.
            RegistryLinkRule linkRule = (RegistryLinkRule)extRule.Rule;

            foreach (RegistryRecord customRule in linkRule.registryRecords)
            {
                RemakeRegistryRecordChanges(logChange, rule, customRule, keyPath);
            }
        }

    }


    /// <summary>
    /// The key template is a case-insensitive regular expression on objectPath. When the record
    /// names a value, the value template is tried on each detail's property name until one matches.
    /// If there is no value or no detail, keyMatch stays null and only the key pattern decides; if
    /// details exist but none match, nothing is updated.
    /// </summary>
    private void RemakeRegistryRecordChanges(SCChangeElem logChange, SCChangeElem rule, RegistryRecord record, string objectPath)
    {
        SCChangeDetails detail;
        bool hasValue = false;

        Match valueMatch = Regex.Match(objectPath, record.registryKey.template, RegexOptions.IgnoreCase);
        Match keyMatch = null;

        if (record.registryValue != null)
        {
            hasValue = true;

            foreach (SCChangeDetails det in logChange.arrDetails)
            {
                detail = det;
                keyMatch = Regex.Match(detail.strPropName, record.registryValue.template, RegexOptions.IgnoreCase);
                if (keyMatch.Success)
                {
                    break;
                }
            }
        }
        if (valueMatch.Success && (keyMatch == null || keyMatch.Success))
        {
            switch (rule.ctChangeType)
            {
                // Added: entries from Added events are merged without clearing the old ones.
                case ChangeType.Added:
                    if (logChange.ctChangeType != ChangeType.Added)
                    {
                        break;
                    }

                    foreach (string key in logChange.hWhoChanged.Keys)
                    {
                        rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                        rule.when = logChange.when;
                    }
                    break;

                case ChangeType.Removed:

                    // Without a value, only the first matching event of any type is taken, since
                    // existing entries make later ones skip. With a value, entries from Added
                    // events are merged.
                    if (!hasValue)
                    {
                        if (rule.hWhoChanged.Count > 0)
                        {
                            break;
                        }

                        rule.hWhoChanged.Clear();

                        foreach (string key in logChange.hWhoChanged.Keys)
                        {
                            rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                            rule.when = logChange.when;
                        }
                    }
                    else
                    {
                        if (logChange.ctChangeType != ChangeType.Added)
                        {
                            break;
                        }

                        foreach (string key in logChange.hWhoChanged.Keys)
                        {
                            rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                            rule.when = logChange.when;
                        }
                    }

                    break;
                case ChangeType.Modified:
                    // Without a value, any matching event replaces the entries.
                    if (!hasValue)
                    {
                        rule.hWhoChanged.Clear();

                        foreach (string key in logChange.hWhoChanged.Keys)
                        {
                            rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                            rule.when = logChange.when;
                        }
                    }
                    else
                    {
                        if (logChange.ctChangeType != ChangeType.Added)
                        {
                            break;
                        }

                        // keyMatch is non-null only when a value pattern was tried on at least one
                        // detail. In that case the entries are replaced; with no details they are
                        // merged.
                        if (keyMatch != null)
                        {
                            rule.hWhoChanged.Clear();
                        }

                        foreach (string key in logChange.hWhoChanged.Keys)
                        {
                            rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                            rule.when = logChange.when;
                        }
                    }
                    break;
            }
        }
    }

    private void RemakeInstalledSoftwareChanges(SCChangeElem logChange)
    {
        string[] properties = new string[2] { "InstallLocation", "InstallDate" };

        foreach (string property in properties)
        {
            Match match = Regex.Match(logChange.strObjectPath, property, RegexOptions.IgnoreCase);

            if (match.Success)
            {
                string id = match.Groups["id"].Value;
                string mask = string.Format("HKLM\\Software\\Microsoft\\Installer\\UpgradeCodes\\{0}", id);

                List<ExtChange> changes = new List<ExtChange>();

                if (!regKeyToMember.TryGetValue(mask, out changes))
                {
                    changes = new List<ExtChange>();
                }

                foreach (ExtChange cur in changes)
                {
                    SCChangeElem rule = cur.Change;

                    switch (rule.ctChangeType)
                    {
                        case ChangeType.Removed:
                            if (rule.hWhoChanged.Count > 0)
                            {
                                break;
                            }

                            rule.hWhoChanged.Clear();

                            foreach (string key in logChange.hWhoChanged.Keys)
                            {
                                rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                                rule.when = logChange.when;
                            }

                            break;

                        case ChangeType.Modified:

                            if (logChange.ctChangeType != ChangeType.Modified)
                            {
                                break;
                            }

                            rule.hWhoChanged.Clear();

                            foreach (string key in logChange.hWhoChanged.Keys)
                            {
                                rule.hWhoChanged[key] = logChange.hWhoChanged[key];
                                rule.when = logChange.when;
                            }

                            break;
                    }
                }
            }
        }
    }
}
