using System;
using System.Globalization;
using System.IO;

namespace RepositoryLib
{
    /// <summary>
    /// The folder of archived event files: their names (see AdevtFile.CreateFileName) and the
    /// last event stored for a computer's log.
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
    }
}
