using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace RepositoryLib
{
    /// <summary>
    /// The folder of archived event files: their names (see AdevtFile.CreateFileName), the files
    /// it holds for a span of time, the last event stored for a computer's log, and the time in a
    /// snapshot file name.
    /// </summary>
    public static class Repository
    {
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Seconds since 1970-01-01 UTC, as an event log record keeps its times.
        /// </summary>
        public static uint TimeToDWORD(DateTime time)
        {
            if (time.Kind == DateTimeKind.Local)
                time = time.ToUniversalTime();
            return (uint)(time - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        public static DateTime DWORDToTime(uint seconds)
        {
            return Epoch.AddSeconds(seconds);
        }

        /// <summary>
        /// The inverse of AdevtFile.CreateFileName; throws FormatException on any other name.
        /// </summary>
        public static void ParseEventFileName(string fileName, out string computerName, out string eventLogName,
            out uint startRecordNumber, out DateTime startDateTime, out uint endRecordNumber, out DateTime endDateTime)
        {
            string name = Path.GetFileName(fileName);
            if (!name.EndsWith(".evt", StringComparison.OrdinalIgnoreCase))
                throw new FormatException(ResourceStrings.GetStringV() + ": " + name);
            string[] parts = name.Substring(0, name.Length - 4).Split('_');
            int n = parts.Length;
            if (n < 6)
                throw new FormatException(ResourceStrings.GetStringV() + ": " + name);
            computerName = parts[0];
            eventLogName = string.Join("_", parts, 1, n - 5);
            startRecordNumber = uint.Parse(parts[n - 4], NumberStyles.HexNumber);
            startDateTime = DWORDToTime(uint.Parse(parts[n - 3]));
            endRecordNumber = uint.Parse(parts[n - 2], NumberStyles.HexNumber);
            endDateTime = DWORDToTime(uint.Parse(parts[n - 1]));
        }

        public static void GetLastStoredEvent(string dir, string computerName, string eventLogName, ref uint lastRecordNumber, ref uint lastTimeWritten)
        {
            GetLastStoredEvent(dir, computerName, eventLogName, ref lastRecordNumber, ref lastTimeWritten, false);
        }

        /// <summary>
        /// Finds the stored event file of the computer's log that ends with the highest record
        /// number and gives that record number and its time; leaves both as they are when the
        /// folder holds none.
        /// </summary>
        public static void GetLastStoredEvent(string dir, string computerName, string eventLogName, ref uint lastRecordNumber, ref uint lastTimeWritten, bool includeSubDirs)
        {
            if (!Directory.Exists(dir))
                return;
            AdevtFile last = null;
            foreach (string file in Directory.GetFiles(dir, "*.evt", includeSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly))
            {
                AdevtFile evt;
                try
                {
                    evt = new AdevtFile(file);
                }
                catch (FormatException)
                {
                    continue;
                }
                if (!string.Equals(evt.ComputerName, computerName, StringComparison.OrdinalIgnoreCase)
                    || !string.Equals(evt.EventLogName, eventLogName, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (last == null || evt.EndRecordNumber > last.EndRecordNumber)
                    last = evt;
            }
            if (last != null)
            {
                lastRecordNumber = last.EndRecordNumber;
                lastTimeWritten = TimeToDWORD(last.EndDateTime);
            }
        }
            /// <summary>
        /// Paths of all event files (names as AdevtFile.CreateFileName makes them) in the folder and
        /// its subfolders, ordered by their start time; throws DirectoryNotFoundException when the
        /// folder is missing.
        /// </summary>
        public static List<string> GetEventLogNames(string dir)
        {
            return GetEventLogNames(dir, DateTime.MinValue, DateTime.MaxValue, SearchOption.AllDirectories);
        }

        /// <summary>
        /// As GetEventLogNames(dir), keeping only the files whose events reach into the span from
        /// <paramref name="from"/> to <paramref name="to"/>, both inclusive.
        /// </summary>
        public static List<string> GetEventLogNames(string dir, DateTime from, DateTime to)
        {
            return GetEventLogNames(dir, from, to, SearchOption.AllDirectories);
        }

        /// <summary>
        /// As GetEventLogNames(dir, from, to), in the folder itself without its subfolders.
        /// </summary>
        public static List<string> GetEventLogNames_wo_sub(string dir, DateTime from, DateTime to)
        {
            return GetEventLogNames(dir, from, to, SearchOption.TopDirectoryOnly);
        }

        private static List<string> GetEventLogNames(string dir, DateTime from, DateTime to, SearchOption option)
        {
            if (!Directory.Exists(dir))
                throw new DirectoryNotFoundException(string.Format(ResourceStrings.GetStringT(), dir));
            // Event file times are UTC; local bounds are turned to UTC before comparing.
            if (from.Kind == DateTimeKind.Local)
                from = from.ToUniversalTime();
            if (to.Kind == DateTimeKind.Local)
                to = to.ToUniversalTime();
            List<KeyValuePair<AdevtFile, string>> found = new List<KeyValuePair<AdevtFile, string>>();
            foreach (string file in Directory.GetFiles(dir, "*.evt", option))
            {
                AdevtFile evt;
                try
                {
                    evt = new AdevtFile(file);
                }
                catch (FormatException)
                {
                    continue;
                }
                if (evt.EndDateTime < from || evt.StartDateTime > to)
                    continue;
                found.Add(new KeyValuePair<AdevtFile, string>(evt, file));
            }
            // OrderBy is stable: files with the same start time keep the order the folder gave them.
            return found.OrderBy(pair => pair.Key, Comparer<AdevtFile>.Default).Select(pair => pair.Value).ToList();
        }

        /// <summary>
        /// The UTC time in a snapshot file name: its first six numbers read as year, month, day,
        /// hour, minute and second, whatever separates them, and a seventh of seven digits as the
        /// ticks of the second; or one run of fourteen digits (yyyyMMddHHmmss). Throws
        /// FormatException on any other name.
        /// </summary>
        public static DateTime ParseFileName(string fileName)
        {
            string name = Path.GetFileName(fileName);
            List<string> numbers = new List<string>();
            int start = -1;
            for (int i = 0; i <= name.Length; i++)
            {
                bool digit = i < name.Length && name[i] >= '0' && name[i] <= '9';
                if (digit && start < 0)
                    start = i;
                else if (!digit && start >= 0)
                {
                    numbers.Add(name.Substring(start, i - start));
                    start = -1;
                }
            }
            try
            {
                if (numbers.Count > 0 && numbers[0].Length == 14)
                    return DateTime.SpecifyKind(DateTime.ParseExact(numbers[0], "yyyyMMddHHmmss", CultureInfo.InvariantCulture), DateTimeKind.Utc);
                if (numbers.Count >= 6)
                {
                    DateTime time = new DateTime(int.Parse(numbers[0]), int.Parse(numbers[1]), int.Parse(numbers[2]),
                        int.Parse(numbers[3]), int.Parse(numbers[4]), int.Parse(numbers[5]), DateTimeKind.Utc);
                    // A seventh number of seven digits is the fraction of the second in ticks, as
                    // AD_Utils.ConstructFileName writes it (yyyy-MM-dd_HH-mm-ss-fffffff).
                    if (numbers.Count >= 7 && numbers[6].Length == 7)
                        time = time.AddTicks(long.Parse(numbers[6]));
                    return time;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
            }
            catch (OverflowException)
            {
            }
            throw new FormatException(ResourceStrings.GetStringV() + ": " + name);
        }
    }
}
