/*
 * Checks how EventLogRecord.Parse reads a collector line of KEY~value fields joined by #, and
 * which lines it rejects with FormatException.
 */
using System;
using RepositoryLib;
using Xunit;

namespace Security.Tests.RepositoryLib
{
    public class EventLogRecordTests
    {
        [Fact]
        public void ParsesALineAsTheCollectorWritesIt()
        {
            EventLogRecord rec = EventLogRecord.Parse(
                "EID~4663#TYPE~S#TMWRITTEN~65e18b40#RECNUM~1234#COMPUTER~PC1#SOURCE~Security#CATEGORY~12#SUBJOSESSID~CORP\\alice#STR0~C:\\a.txt#STR1~0x1");

            // TMWRITTEN is hex and kept as the raw number 0x65e18b40, while EID and RECNUM are
            // decimal; SUBJOSESSID becomes Sid.
            Assert.Equal(new object[] { 4663u, 8, 0x65e18b40u, 1234u, "PC1", "Security", (ushort)12, "CORP\\alice" },
                new object[] { rec.EventID, rec.EventType, rec.TimeWritten, rec.RecordNumber, rec.Computer, rec.EventSource, rec.EventCategory, rec.Sid });
            Assert.Equal(new[] { "C:\\a.txt", "0x1" }, rec.Strings);
        }

        [Theory]
        [InlineData("F", 16)]
        [InlineData("Warning", 2)]
        public void TypeBecomesTheEntryTypeNumber(string type, int expected)
        {
            // Type letters map to EventLogEntryType numbers: S to SuccessAudit 8, F to
            // FailureAudit 16, and the full name Warning to 2.
            Assert.Equal(expected, EventLogRecord.Parse("EID~1#TYPE~" + type + "#TMWRITTEN~0#RECNUM~1").EventType);
        }

        [Fact]
        public void StringsFollowTheirNumbersAndGapsStayEmpty()
        {
            // STRn puts its value at index n, unfilled indexes become empty strings, and unknown
            // keys such as EXTRA are skipped rather than rejected.
            EventLogRecord rec = EventLogRecord.Parse("EID~1#TYPE~S#TMWRITTEN~0#RECNUM~1#STR2~c#SUBJOSESSID~#STR0~a#EXTRA~x");
            Assert.Equal(new[] { "a", "", "c" }, rec.Strings);
            Assert.Equal(string.Empty, rec.Sid);
        }

        [Theory]
        [InlineData("EID~1#TYPE~S#TMWRITTEN~0")]
        [InlineData("EID~1#TYPE~S#TMWRITTEN~zz#RECNUM~1")]
        [InlineData("EID~1#TYPE~S#TMWRITTEN~0#RECNUM~1#garbage")]
        [InlineData("EID~1#TYPE~Audit#TMWRITTEN~0#RECNUM~1")]
        [InlineData("EID~1#TYPE~S#TMWRITTEN~0#RECNUM~1#CATEGORY~70000")]
        public void MalformedLinesAreRejected(string line)
        {
            // Rejected here: no RECNUM, a non-hex time, a field with no ~, an unknown type, and a
            // category above 65535, which does not fit a ushort.
            Assert.Throws<FormatException>(() => EventLogRecord.Parse(line));
        }
    }
}
