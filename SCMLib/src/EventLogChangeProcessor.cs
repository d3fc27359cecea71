/*
 * Fills in who made previously detected scheduled-task changes, and when, by reading saved
 * security event logs from AuditDirectory. ProcessEventLogs reads the same files twice.
 * FindValueChanges indexes the changes by SCChangeElem and matches scheduled-task events.
 * FindRegfileChanges indexes them by object path, ignoring case, and matches file-access events
 * after a filter chosen by log format. Matched changes are edited in place: their hWhoChanged and
 * when are replaced or merged from the event's change. The two indexes are never cleared, so a
 * later call on the same instance appends to the lists built earlier.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;

using EllaVanLib.DataBase.SC;
using EllaVanLib.DataBase;

using SCMLib;
using SCMLib.EventAnalysis.Streams;

using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.AuditTypes.ScheduledTasks;
using SCMLib.EventAnalysis.ObjectAccess;

using SCMLib.ServerSessions;

#region Private Classes

internal sealed class EventLogChangeProcessor
{
    private string AuditDirectory = null;
    /// <summary>
    /// Passed unchanged to whichever object-access filter FindRegfileChanges builds.
    /// </summary>
    private int CHANGES_LIMIT = 10000;

    /// <summary>
    /// Scratch set reused by MergeDetailsAndWho, which clears it on each use, so one instance must
    /// not merge on two threads at once.
    /// </summary>
    private SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails> tmp_details = new SCMLib.EventAnalysis.Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());

    /// <summary>
    /// Keys are compared with SCChangeElemPathComparer, so changes that are equal under it share
    /// one list, and an event matches all of them.
    /// </summary>
    private Dictionary<SCChangeElem, List<ExtChange>> RawChanges = new Dictionary<SCChangeElem, List<ExtChange>>(new SCChangeElemPathComparer());
    private Dictionary<string, List<ExtChange>> RawRegfileChanges = new Dictionary<string, List<ExtChange>>(StringComparer.OrdinalIgnoreCase);

    //register NTAuthority\SYSTEM as loc sys using constatnt
    private string LocalSystemLocalName = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null).Translate(typeof(System.Security.Principal.NTAccount)).Value;

    public EventLogChangeProcessor(string dir)
    {
        AuditDirectory = dir;
    }

    /// <summary>
    /// Each file path is AuditDirectory joined with the file name; both passes read every file from
    /// its start.
    /// </summary>
    public void ProcessEventLogs(List<EventLogFile> newFiles, List<ExtChange> RegKeyData)
    {
        List<string> pathes = new List<string>();

        foreach (EventLogFile f in newFiles)
            pathes.Add(Funcs.Combine(AuditDirectory, f.FileName));

        FindValueChanges(pathes, RegKeyData);
        FindRegfileChanges(pathes, RegKeyData);
    }

    private void FindValueChanges(List<string> pathes, List<ExtChange> RegKeyData)
    {
        foreach (ExtChange d in RegKeyData)
        { 
            List<ExtChange> l;
            // Groups the supplied changes under their change key, creating the list on first
            // sight.
            if (!RawChanges.TryGetValue(d.Change, out l))
            {
                l = new List<ExtChange>();
                RawChanges[d.Change] = l;
            }
            l.Add(d);
        }

        AdevtReader reader = new AdevtReader(pathes);
        
        // Each line is parsed as a scheduled-task event; lines that are not valid events are
        // skipped.
        foreach (string line in reader)
        {
            ScheduledTaskEvent eternalLine = new ScheduledTaskEvent();
            eternalLine.SetLine(line);
            
            if (!eternalLine.isValidEvent())
                continue;

            AnalyzedTaskEvent change = new AnalyzedTaskEvent(eternalLine);
            SCChangeElem changeKey = change.BuildScheduledTaskChange();

            List<ExtChange> l = new List<ExtChange>();
            // A key with no known raw changes leaves an empty list, so the loop below does
            // nothing.
            if (!RawChanges.TryGetValue(changeKey, out l))
                l = new List<ExtChange>();

            foreach (ExtChange rawElem in l)
            {
                SCChangeElem rawChange = rawElem.Change;

                AnalyzedChange(changeKey, rawChange);
            }
        }
    }

    /// <summary>
    /// Pairs the raw change type with the event type. Raw Created takes a Created event as a merge
    /// that updates when. Raw Modified takes a Created event as a merge that keeps an existing
    /// when, and takes a Modified event as a replacement of who and when. Raw Removed takes a
    /// Removed event as a replacement. All other pairs leave the raw change untouched.
    /// </summary>
    private void AnalyzedChange(SCChangeElem change, SCChangeElem rawchange)
    {
        switch (rawchange.ctChangeType)
        {
            case ChangeType.CreatedEvent:

                if (change.ctChangeType == ChangeType.CreatedEvent)
                    MergeDetailsAndWho(change, rawchange, true); //merge as (real) events

                break;

            case ChangeType.ModifiedEvent: // modified - try to figure out is it real created or renamed item

                if (change.ctChangeType == ChangeType.CreatedEvent)
                {
                    MergeDetailsAndWho(change, rawchange, false);   // this was created event
                }                        
                if (change.ctChangeType == ChangeType.ModifiedEvent)
                {
                    // this is renamed item
                    rawchange.hWhoChanged.Clear();
                    // when is set inside the loop, so an event with no accounts clears the raw
                    // accounts but keeps the raw time.
                    foreach (string who in change.hWhoChanged.Keys)
                    {
                        rawchange.hWhoChanged[who] = change.hWhoChanged[who];
                        rawchange.when = change.when;
                    }
                }
    
                break;

            case ChangeType.RemovedEvent:
                if (change.ctChangeType == ChangeType.RemovedEvent)
                {
                    rawchange.hWhoChanged.Clear();
                    foreach (string who in change.hWhoChanged.Keys)
                    {
                        rawchange.hWhoChanged[who] = change.hWhoChanged[who]; 
                        rawchange.when = change.when; // important for properly detect cahnges when it reverted
                    }
                }
                break;

            default:
                break;
        }
        return;
    }

    /// <summary>
    /// If the event carries details, the merge happens only when the target's first detail is among
    /// them under ChangeDetailsComparer, which requires the target to have at least one detail. An
    /// event without details always merges. Accounts are added, overwriting equal keys. The time is
    /// taken from the event only while the target has no accounts or when removeduplicates is true.
    /// Example: target {A}, event {B}, removeduplicates false gives {A, B} with the target's time
    /// kept.
    /// </summary>
    private void MergeDetailsAndWho(SCChangeElem change, SCChangeElem mergewithchange, bool removeduplicates)
    {
        if (change.arrDetails.Count > 0)
        {
            tmp_details.Clear();

            foreach (SCChangeDetails d in change.arrDetails)
                tmp_details.Put(d);

            if (!tmp_details.Contains((SCChangeDetails)mergewithchange.arrDetails[0]))
                return;
        }

        foreach (string who in change.hWhoChanged.Keys)
        {
            if (0 == mergewithchange.hWhoChanged.Count || removeduplicates) 
            {
                mergewithchange.when = change.when;
            }
            mergewithchange.hWhoChanged[who] = change.hWhoChanged[who];
        }
    }

    /// <summary>
    /// Same grouping as FindValueChanges, but keyed by strObjectPath and compared without regard to
    /// case.
    /// </summary>
    private void FindRegfileChanges(List<string> pathes, List<ExtChange> RegFileData)
    {
        foreach (ExtChange d in RegFileData)
        { 
            List<ExtChange> l;
            if (!RawRegfileChanges.TryGetValue(d.Change.strObjectPath, out l))
            {
                l = new List<ExtChange>();
                RawRegfileChanges[d.Change.strObjectPath] = l;
            }
            l.Add(d);
        }

        AdevtReader reader      = new AdevtReader(pathes);
        FileEventReader reader2 = new FileEventReader(reader, null);
        
        Filter<FileEvent> filter = null;

        // Picks the object-access filter for the detected log format; for any other format no
        // filter is used and events pass straight from the reader.
        switch (reader2.WinLog) {
                case WinLog.W2K:
                    filter = new W2kOaFilter<FileEvent>(CHANGES_LIMIT);
                    break;
                case WinLog.W2K3:
                    filter = new W2k3OaFilter<FileEvent>(CHANGES_LIMIT);
                    break;
                case WinLog.W2K8:
                    filter = new W2k8OaFilter<FileEvent>(CHANGES_LIMIT);
                    break;
                }

        InputConveyer<FileEvent> cv;

        if(filter != null)
            cv = filter.CreateInputConveyer(reader2);
        else
            cv = reader2;

        foreach (FileEvent fileEvent in new ConveyerToReader<FileEvent>(cv))
        {
            AnalyzedW2k3TaskEvent change = new AnalyzedW2k3TaskEvent(fileEvent);
            SCChangeElem changeKey = change.ConvertToChange();
            // Events that do not convert to a change are skipped.
            if (null == changeKey)
                continue;

            List<ExtChange> l = new List<ExtChange>();
            if (!RawRegfileChanges.TryGetValue(changeKey.strObjectPath, out l))
                l = new List<ExtChange>();

            foreach (ExtChange rawElem in l)
            {
                SCChangeElem rawChange = rawElem.Change;

                AnalyzedFileChange(changeKey, rawChange);
            }
        }
    }

    /// <summary>
    /// Raw Created accepts only a Created event and adds its accounts. Raw Modified is filled from
    /// any event, but only while it has no accounts yet. Raw Removed is replaced by a Removed
    /// event. Any other raw type is left unchanged.
    /// </summary>
    private void AnalyzedFileChange(SCChangeElem change, SCChangeElem rawchange)
    {
        switch (rawchange.ctChangeType)
        {
            case ChangeType.CreatedEvent:
                if(change.ctChangeType != ChangeType.CreatedEvent)
                    return;

                foreach (string who in change.hWhoChanged.Keys)
                {
                    rawchange.hWhoChanged[who] = change.hWhoChanged[who];
                    rawchange.when = change.when;
                }

                //filter self events
                if (rawchange.hWhoChanged.Count > 1) {
                    Dictionary<string, DateTime> no_service_records = 
                        new Dictionary<string,DateTime>(StringComparer.OrdinalIgnoreCase);

                    foreach(string who in rawchange.hWhoChanged.Keys)
                        if( !string.Equals(who, LocalSystemLocalName, StringComparison.OrdinalIgnoreCase)) {
                            // The stored values must be DateTime; anything else makes this cast
                            // throw.
                            no_service_records[who] = (DateTime)rawchange.hWhoChanged[who];
                        }

                    rawchange.hWhoChanged = new Hashtable(no_service_records);
                }

                break;

            case ChangeType.ModifiedEvent:
                // A modified change that already has accounts keeps them, so the first matching
                // event wins.
                if(rawchange.hWhoChanged.Count > 0)
                    return;

                rawchange.hWhoChanged.Clear();
                foreach (string who in change.hWhoChanged.Keys)
                {
                    rawchange.hWhoChanged[who] = change.hWhoChanged[who];
                    rawchange.when = change.when;
                }
                break;

            case ChangeType.RemovedEvent:
                if(change.ctChangeType != ChangeType.RemovedEvent)
                    return;

                rawchange.hWhoChanged.Clear();                   
                foreach (string who in change.hWhoChanged.Keys)
                {
                    rawchange.hWhoChanged[who] = change.hWhoChanged[who];
                    rawchange.when = change.when; // important for properly detect cahnges when it reverted
                }

                break;

            default:
                break;
        }
        return;
    }
}

#endregion
