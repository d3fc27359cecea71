/*
 * Matches service events read from event log files against service changes already recorded, and
 * copies who made each change and when onto those records. ApplyLogChanges first groups the given
 * ExtChange list by its change element in _dictG2AEvents. It then reads every line of the listed
 * logs through AdevtReader, turns each accepted line into an AnalyzedEvent, and uses the element
 * built by BuildChangeElem as the lookup key. Each recorded change found under that key is updated
 * by FullToConcatenate. The dictionary is never cleared, so groups from earlier calls stay in
 * place for later ones.
 */
using System;
using System.Collections.Generic;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Properties;
using SCMLib.ReportTypes;
using SCMLib.ServerSessions;

namespace SCMLib.EventAnalysis.AuditTypes.Services
{
    internal sealed partial class Services
    {
        private string _workDir;
        /// <summary>
        /// Scratch set used only inside AddOrRemove; it is cleared before each use, so nothing in
        /// it carries over between calls.
        /// </summary>
        private Streams.HashSet<SCChangeDetails> _hashSet = new Streams.HashSet<SCChangeDetails>(new ChangeDetailsComparer());
        /// <summary>
        /// Recorded changes grouped by change element; ChangeElemComparer decides key equality, so
        /// a log event finds every recorded change whose element compares equal to the one it
        /// builds.
        /// </summary>
        private Dictionary<SCChangeElem, List<ExtChange>> _dictG2AEvents = new Dictionary<SCChangeElem, List<ExtChange>>(new ChangeElemComparer());

        public Services(string dumpPath)
        {
            _workDir = dumpPath;
        }

        public void ApplyLogChanges(List<EventLogFile> logs, List<ExtChange> services)
        {
            // Several recorded changes may share an equal element, so each key holds a list and
            // one log event can update all of them.
            foreach (ExtChange service in services)
            {
                List<ExtChange> value;
                if (!_dictG2AEvents.TryGetValue(service.Change, out value))
                {
                    value = new List<ExtChange>();
                    _dictG2AEvents[service.Change] = value;
                }
                value.Add(service);
            }
            var list = new List<string>();
            foreach (EventLogFile log in logs)
            {
                // Log file names are taken as relative to the dump directory given to the
                // constructor.
                list.Add(Funcs.Combine(_workDir, log.FileName));
            }
            AdevtReader reader = new AdevtReader(list);

            foreach (string adevtStr in reader)
            {
                // A new parser per line keeps keys and values read from an earlier line from
                // carrying over into this one.
                EventLineParser parsedService = new EventLineParser();
                parsedService.SetLine(adevtStr);

                if (parsedService.isValidEvent())
                {
                    AnalyzedEvent analyzedEvent = new AnalyzedEvent(parsedService);
                    SCChangeElem key = analyzedEvent.BuildChangeElem();
                    List<ExtChange> value = null;
                    // An event with no recorded match gets an empty list, so the loop below does
                    // nothing for it.
                    if (!_dictG2AEvents.TryGetValue(key, out value))
                    {
                        value = new List<ExtChange>();
                    }

                    foreach (ExtChange extChange in value)
                    {
                        var change = extChange.Change;
                        FullToConcatenate(key, change);
                    }
                }
            }
        }

        /// <summary>
        /// Copies attribution from a parsed log event (full) onto a recorded change (concatenated).
        /// Modify goes through AddOrRemove, which can refuse on a detail mismatch. Create and
        /// Remove replace the recorded who-changed table outright with the event's entries and take
        /// the event's time. If the event has no entries, the table is left empty and when is not
        /// changed. Any other change type does nothing.
        /// </summary>
        private void FullToConcatenate(SCChangeElem fullAuditRecord, SCChangeElem concatenatedAuditRecord)
        {
            switch (fullAuditRecord.ctChangeType)
            {
                case ChangeType.Modify:
                    AddOrRemove(fullAuditRecord, concatenatedAuditRecord, true);
                    break;
                case ChangeType.Create:
                    concatenatedAuditRecord.hWhoChanged.Clear();
                    foreach (string str in fullAuditRecord.hWhoChanged.Keys)
                    {
                        concatenatedAuditRecord.hWhoChanged[str] = fullAuditRecord.hWhoChanged[str];
                        concatenatedAuditRecord.when = fullAuditRecord.when;
                    }
                    break;
                case ChangeType.Remove:
                    concatenatedAuditRecord.hWhoChanged.Clear();
                    foreach (string str in fullAuditRecord.hWhoChanged.Keys)
                    {
                        concatenatedAuditRecord.hWhoChanged[str] = fullAuditRecord.hWhoChanged[str];
                        concatenatedAuditRecord.when = fullAuditRecord.when;
                    }
                    break;
            }
        }

        /// <summary>
        /// When the event carries details, the recorded change's first detail must equal one of
        /// them under ChangeDetailsComparer, otherwise nothing is copied. Because
        /// concatenated.arrDetails[0] is read, the recorded change needs at least one detail in
        /// that case. Who-changed entries from the event are then added over the recorded ones.
        /// </summary>
        private void AddOrRemove(SCChangeElem full, SCChangeElem concatenated, bool change)
        {
            if (full.arrDetails.Count > 0)
            {
                _hashSet.Clear();
                foreach (SCChangeDetails details1 in full.arrDetails)
                {
                    _hashSet.Put(details1);
                }
                if (!_hashSet.Contains((SCChangeDetails)concatenated.arrDetails[0]))
                {
                    return;
                }
            }
            foreach (string str in full.hWhoChanged.Keys)
            {
                // With change false, the time would be taken only while the recorded table is
                // still empty, that is for its first entry; FullToConcatenate always passes true,
                // so every copied entry updates when.
                if (concatenated.hWhoChanged.Count == 0 || change)
                {
                    concatenated.when = full.when;
                }
                concatenated.hWhoChanged[str] = full.hWhoChanged[str];
            }
        }

        /// <summary>
        /// Parses one log line and, for the event id, picks the keys under which the object name,
        /// old value and new value are stored. SetLine calls base.SetLine first, so the keys and
        /// strParts must be ready when it returns. Any value whose key is empty stays null.
        /// </summary>
        private sealed class EventLineParser : ParsedEventBase
        {
            protected String objectNameKey;
            protected String oldValueKey;
            protected String newValueKey;
            private String _objectName;
            private String _oldValue;
            private String _newValue;

            public EventLineParser()
            {
                // Only start-type changes (7040) and service installs (7045) are accepted,
                // although SetKeys and AnalyzeEvent also handle 7035 and 7036.
                int[] events = new int[] { 7040, 7045 };
                validEvents = new List<int>(events);
            }

            public override void SetLine(String str)
            {
                base.SetLine(str);
                ReadObjectName();
                ReadOldValue();
                ReadNewValue();
            }

            protected override void SetKeys()
            {
                switch (EventId)
                {
                    case 7035:    //The SCM successfully sent the control request
                    case 7036:    //Service started/stopped
                        objectNameKey = Resources.Service_user;
                        oldValueKey = Resources.Service_domain;
                        break;

                    case 7040:    //Service start type is changed 
                        objectNameKey = Resources.Service_user;
                        oldValueKey = Resources.Service_domain;
                        newValueKey = Resources.Service_start_type;
                        break;

                    // A 7045 supplies only the object name, so old and new values stay null.
                    case 7045:    //A service was installed on the system
                        objectNameKey = Resources.Service_user;
                        break;

                    default:
                        break;
                }
            }

            public string GetObjectName()
            {
                return _objectName;
            }

            public void SetObjectName(string value)
            {
                _objectName = value;
            }

            public string GetOldValue()
            {
                return _oldValue;
            }

            public void SetOldValue(string value)
            {
                _oldValue = value;
            }

            public string GetNewValue()
            {
                return _newValue;
            }

            public void SetNewValue(string value)
            {
                _newValue = value;
            }

            private void ReadObjectName()
            {
                if (!String.IsNullOrEmpty(objectNameKey))
                {
                    // If the line has no such part, TryGetValue leaves _objectName null.
                    strParts.TryGetValue(objectNameKey, out _objectName);
                }
            }

            private void ReadOldValue()
            {
                if (!String.IsNullOrEmpty(oldValueKey))
                {
                    strParts.TryGetValue(oldValueKey, out _oldValue);
                }
            }

            private void ReadNewValue()
            {
                if (!String.IsNullOrEmpty(newValueKey))
                {
                    strParts.TryGetValue(newValueKey, out _newValue);
                }
            }
        }

        [Serializable]
        private sealed partial class AnalyzedEvent : AnalyzedEventBase<EventLineParser>
        {
            public AnalyzedEvent(EventLineParser ee) : base(ee)
            {
            }

            /// <summary>
            /// Every event adds exactly one detail, stamped with the event time. Only 7040 fills it
            /// with the start-type property and its old and new values and marks the change Modify.
            /// A 7045 marks it Create and leaves the detail otherwise empty. For 7035 and 7036 the
            /// change type is left as the base class set it.
            /// </summary>
            protected override void AnalyzeEvent()
            {
                ObjectTypeValue = Resources.Service_type;

                SCChangeDetails detail = new SCChangeDetails();
                if (someEvent.EventId != 7035 && someEvent.EventId != 7036)
                {
                    if (someEvent.EventId == 7040)
                    {
                        changeTypeValue = ChangeType.Modify;
                        detail.strPropName = Resources.Start_type;
                        detail.strOldVal = someEvent.GetOldValue();
                        detail.strNewVal = someEvent.GetNewValue();
                    }
                    else if (someEvent.EventId == 7045)
                    {
                        changeTypeValue = ChangeType.Create;
                    }
                }
                detail.when = someEvent.Time;
                detailsList.Add(detail);
            }

            /// <summary>
            /// Builds the lookup key used against _dictG2AEvents. The who-changed name is domain,
            /// Service_Sep and user joined and then unescaped, and it maps to the event time. Path,
            /// object type and change type come from the analysis. detailsList is not copied into
            /// arrDetails here.
            /// </summary>
            public SCChangeElem BuildChangeElem()
            {
                SCChangeElem celem = new SCChangeElem();
                String name = Funcs.UnescapeString(someEvent.Domain + Resources.Service_Sep + someEvent.User);
                celem.hWhoChanged[name] = someEvent.Time;
                celem.strObjectPath = Funcs.UnescapeString(ObjectPath);
                celem.ctChangeType = ChangeTypeValue;
                celem.strObjectType = ObjectTypeValue;
                celem.when = someEvent.Time;
                return celem;

            }
            /// <summary>
            /// The path is the Service_path resource format, filled with the parsed object name.
            /// </summary>
            public override string ObjectPath
            {
                get { return String.Format(Resources.Service_path, someEvent.GetObjectName()); }
            }

        }
    }
}
