/*
 * Holds one archived event file's computer, log name, record range and time span, and converts
 * between those values and its file name: the name constructor parses through Repository, ToString
 * rebuilds the name, CompareTo sorts by start time and Equals matches all six values.
 */
using System;
using System.IO;

namespace RepositoryLib {
    public class AdevtFile : IComparable<AdevtFile>, IEquatable<AdevtFile> {
        public string ComputerName = string.Empty;
        public string EventLogName = string.Empty;
        public DateTime StartDateTime;
        public DateTime EndDateTime;
        public uint StartRecordNumber;
        public uint EndRecordNumber;

        public AdevtFile() {
        }

        public AdevtFile(string fileName) {
            // Only the last path segment is parsed, so a full path and a bare name give the same
            // values.
            fileName = Path.GetFileName(fileName);

            Repository.ParseEventFileName(fileName, out ComputerName, out EventLogName,
                                                 out StartRecordNumber, out StartDateTime, out EndRecordNumber, out EndDateTime);
        }

        public int CompareTo(AdevtFile other) {
           // Orders by start time alone, so two files with the same start compare as 0 even when
           // Equals is false; a null other throws NullReferenceException.
           return StartDateTime.CompareTo(other.StartDateTime);
        }

        public override string ToString() {
            return CreateFileName(ComputerName, EventLogName, StartRecordNumber, StartDateTime, EndRecordNumber, EndDateTime);
        }

        public static string CreateFileName(string computerName, string eventLogName, uint startRecordNumber, DateTime startDateTime, uint endRecordNumber, DateTime endDateTime) {
            // Record numbers become eight lowercase hex digits, so start record 1 and end record
            // 255 on computer PC1, log System give PC1_System_00000001_<start>_000000ff_<end>.evt,
            // with the converted times in place of the angle brackets.
            return string.Format("{0}_{1}_{2:x8}_{3}_{4:x8}_{5}.evt",
                              computerName,
                              eventLogName,
                              startRecordNumber, Repository.TimeToDWORD(startDateTime),
                              endRecordNumber, Repository.TimeToDWORD(endDateTime));
        }

        /// <summary>
        /// Overriding Equals to cmpare to objects
        /// http://msdn.microsoft.com/en-us/library/bsc2ak47.aspx 
        /// </summary>
        public bool Equals(AdevtFile other) {
            // Names match ignoring case under the current culture, while times and record numbers
            // must match exactly.
            return this.ComputerName.Equals(other.ComputerName, StringComparison.CurrentCultureIgnoreCase)
                && this.EventLogName.Equals(other.EventLogName, StringComparison.CurrentCultureIgnoreCase)
                && this.StartDateTime.Equals(other.StartDateTime)
                && this.EndDateTime.Equals(other.EndDateTime)
                && this.StartRecordNumber == other.StartRecordNumber
                && this.EndRecordNumber == other.EndRecordNumber;
        }                   
    }
}
