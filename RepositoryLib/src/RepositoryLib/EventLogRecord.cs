/*
 * One event of an archived event file. Each line of the file holds one event as key~value fields
 * joined by '#': EID (decimal event id), TYPE (S success audit, F failure audit, otherwise the
 * entry type name), TMWRITTEN (hex seconds since 1970 UTC), RECNUM (decimal record number),
 * COMPUTER, SOURCE, CATEGORY (decimal), SUBJOSESSID (the user as domain\user, or empty) and STR0,
 * STR1, ... (the insertion strings). Parse turns one such line into a record.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace RepositoryLib
{
    public class EventLogRecord
    {
        private const char FieldSeparator = '#';
        private const char ValueSeparator = '~';
        private const string StringKeyPrefix = "STR";

        public uint EventID;
        /// <summary>
        /// The entry type as the event log numbers it (EventLogEntryType): 1 error, 2 warning,
        /// 4 information, 8 success audit, 16 failure audit.
        /// </summary>
        public int EventType;
        public uint TimeWritten;
        public uint RecordNumber;
        public string Computer = string.Empty;
        public string EventSource = string.Empty;
        public ushort EventCategory;
        public string Sid = string.Empty;
        public string[] Strings = new string[0];

        /// <summary>
        /// Parses one line of an event file. EID, TYPE, TMWRITTEN and RECNUM must be present; other
        /// keys are optional, unknown keys are skipped. Insertion strings are ordered by their
        /// number, a missing number leaving an empty string in its place. Throws FormatException on
        /// a malformed line.
        /// </summary>
        public static EventLogRecord Parse(string line)
        {
            if (line == null)
                throw new ArgumentNullException("line");
            EventLogRecord rec = new EventLogRecord();
            SortedDictionary<int, string> strings = new SortedDictionary<int, string>();
            bool hasId = false, hasType = false, hasTime = false, hasRecord = false;
            foreach (string field in line.Split(FieldSeparator))
            {
                int sep = field.IndexOf(ValueSeparator);
                if (sep <= 0)
                    throw new FormatException(string.Format("Event field without key: '{0}'", field));
                string key = field.Substring(0, sep);
                string value = field.Substring(sep + 1);
                switch (key)
                {
                    case "EID":
                        rec.EventID = ParseNumber(key, value, NumberStyles.None);
                        hasId = true;
                        break;
                    case "TYPE":
                        rec.EventType = ParseType(value);
                        hasType = true;
                        break;
                    case "TMWRITTEN":
                        rec.TimeWritten = ParseNumber(key, value, NumberStyles.AllowHexSpecifier);
                        hasTime = true;
                        break;
                    case "RECNUM":
                        rec.RecordNumber = ParseNumber(key, value, NumberStyles.None);
                        hasRecord = true;
                        break;
                    case "COMPUTER":
                        rec.Computer = value;
                        break;
                    case "SOURCE":
                        rec.EventSource = value;
                        break;
                    case "CATEGORY":
                        uint category = ParseNumber(key, value, NumberStyles.None);
                        if (category > ushort.MaxValue)
                            throw new FormatException(string.Format("Event field {0} out of range: '{1}'", key, value));
                        rec.EventCategory = (ushort)category;
                        break;
                    case "SUBJOSESSID":
                        rec.Sid = value;
                        break;
                    default:
                        int index;
                        if (key.StartsWith(StringKeyPrefix, StringComparison.Ordinal)
                            && int.TryParse(key.Substring(StringKeyPrefix.Length), NumberStyles.None, CultureInfo.InvariantCulture, out index))
                            strings[index] = value;
                        break;
                }
            }
            if (!hasId || !hasType || !hasTime || !hasRecord)
                throw new FormatException(string.Format("Event line lacks EID, TYPE, TMWRITTEN or RECNUM: '{0}'", line));
            if (strings.Count > 0)
            {
                int last = 0;
                foreach (int index in strings.Keys)
                    last = index;
                rec.Strings = new string[last + 1];
                for (int i = 0; i <= last; i++)
                {
                    string s;
                    rec.Strings[i] = strings.TryGetValue(i, out s) ? s : string.Empty;
                }
            }
            return rec;
        }

        private static uint ParseNumber(string key, string value, NumberStyles style)
        {
            uint result;
            if (!uint.TryParse(value, style, CultureInfo.InvariantCulture, out result))
                throw new FormatException(string.Format("Event field {0} is not a number: '{1}'", key, value));
            return result;
        }

        private static int ParseType(string value)
        {
            if (value == "S")
                return (int)EventLogEntryType.SuccessAudit;
            if (value == "F")
                return (int)EventLogEntryType.FailureAudit;
            foreach (EventLogEntryType type in Enum.GetValues(typeof(EventLogEntryType)))
                if (string.Equals(type.ToString(), value, StringComparison.OrdinalIgnoreCase))
                    return (int)type;
            throw new FormatException(string.Format("Unknown event type: '{0}'", value));
        }
    }
}
