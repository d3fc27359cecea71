/*
 * Feeds event lines in the collector's format, built with AnalysisData.Event, to
 * AccountEventParser and AdevtParser. It also writes a Security event file that FileEventReader
 * reads and W2k8OaFilter pairs into file events. K passes a numeric id to StringResolver.axq to
 * get the field key a parser looks up, so the lines carry those keys rather than literal field
 * names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EllaVanLib.DataBase.FS;
using SCMLib;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.ObjectAccess;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerAnalysis;
using Xunit;

namespace Security.Tests.Analysis
{
    /// <summary>Security-log event lines read by the parsers and paired by the object-access filters.</summary>
    public class EventParserTests
    {
        // The insertion-string keys the parsers name (hidden strings).
        private static string K(int id) { return StringResolver.axq(id); }

        /// <summary>
        /// Whole seconds, so the hex seconds that Event writes for TMWRITTEN give back exactly T on
        /// parsing.
        /// </summary>
        private static readonly DateTime T = new DateTime(2024, 5, 2, 14, 0, 0);

        [Fact]
        public void AccountEvent_MemberAddedToGroup_GivesWhoTargetMemberAndTime()
        {
            AccountEventParser p = new AccountEventParser();
            // The subject field is empty here, so user and domain come from the keyed fields.
            p.SetLine(AnalysisData.Event(4732, T, "", K(1787409764) + "~alice", K(1787409680) + "~DOM",
                K(1787414746) + "~Administrators", K(1787414737) + "~S-1-5-21-1-2-3-1001"));

            Assert.True(p.isValidEvent());
            Assert.Equal(EventType.SUCCESS, p.EtValue);
            Assert.Equal(T, p.Time);
            Assert.Equal("alice", p.User);
            Assert.Equal("DOM", p.Domain);
            Assert.Equal("Administrators", p.GetTargetName());
            Assert.Equal("S-1-5-21-1-2-3-1001", p.GetMemberName());

            // A failure event and an event id that is no account event.
            AccountEventParser failed = new AccountEventParser();
            // Changing TYPE~S to TYPE~F makes it a failure; the domain part of "DOM\\bob" is cut
            // from the user.
            failed.SetLine(AnalysisData.Event(4732, T, "DOM\\bob").Replace("TYPE~S", "TYPE~F"));
            Assert.Equal(EventType.FailedAccess, failed.EtValue);
            Assert.Equal("bob", failed.User);
            AccountEventParser other = new AccountEventParser();
            // 4663 is not among the ids this parser accepts, so the line is not valid.
            other.SetLine(AnalysisData.Event(4663, T, "DOM\\bob"));
            Assert.False(other.isValidEvent());
        }

        [Fact]
        public void AccountEvent_Rename_GivesBothNames()
        {
            AccountEventParser p = new AccountEventParser();
            // As asserted, the value under K(1787414737) is the target name and the one under
            // K(1787414700) is the new target name.
            p.SetLine(AnalysisData.Event(4781, T, "DOM\\admin", K(1787414700) + "~olduser", K(1787414737) + "~newuser"));
            Assert.Equal("newuser", p.GetTargetName());
            Assert.Equal("olduser", p.GetNewTargetName());
        }

        [Fact]
        public void AccessMasks_UnionOfKnownLabels()
        {
            AdevtParser p = new AdevtParser();
            // Labels split on '|' and ','; the known ones are OR'd together and "Unknown" adds no
            // bits.
            Assert.Equal((int)(Win32Unicode.ACCESS_MASK.WRITE | Win32Unicode.ACCESS_MASK.DELETE), p.ParseFileAccess("Write data | Add file , Delete , Unknown"));
            Assert.Equal((int)(SCMLib.DataCollecting.REGSAM.KEY_SET_VALUE | SCMLib.DataCollecting.REGSAM.WRITE_DAC), p.ParseRegistryAccess("Set value , Modify Permissions"));
            // A registry label means nothing to the file parser, which gives 0.
            Assert.Equal(0, p.ParseFileAccess("Set value"));
        }

        private static string FileLine(int id, DateTime t, string user, string handle, params string[] more)
        {
            // FileLine puts the handle, user and domain under fixed keys and leaves the subject
            // field empty.
            List<string> f = new List<string> { K(1787409680) + "~" + handle, K(1787414737) + "~" + user, K(1787414746) + "~DOM" };
            f.AddRange(more);
            return AnalysisData.Event(id, t, "", f.ToArray());
        }

        [Fact]
        public void W2k8FileEvents_AccessTakesOpenersUserAndCloseEndsTheHandle()
        {
            using (AnalysisData d = new AnalysisData())
            {
                DateTime closed = T.AddMinutes(5);
                // The lines are alice's open of a.txt, an access with user "-" on the same handle,
                // bob's open of a registry key, and alice's close of the handle.
                EventLogFileLines(d, 
                    FileLine(4656, T, "alice", "0x1a4", K(1787409736) + "~File", K(1787409764) + "~C:\\data\\a.txt", K(1787409705) + "~Write data | Add file"),
                    FileLine(4663, T.AddMinutes(1), "-", "0x1a4", K(1787409736) + "~File", K(1787409764) + "~C:\\data\\a.txt", K(1787409669) + "~Write data | Add file"),
                    FileLine(4656, T, "bob", "0x2b0", K(1787409736) + "~Key", K(1787409764) + "~\\REGISTRY\\MACHINE\\X"),
                    FileLine(4658, closed, "alice", "0x1a4"));

                // The event file is the only file in the folder.
                FileEventReader reader = new FileEventReader(new AdevtReader(Directory.GetFiles(d.Dir)[0]), new BaseNode());
                Assert.Equal(WinLog.W2K8, reader.WinLog);
                W2k8OaFilter<FileEvent> filter = new W2k8OaFilter<FileEvent>(100);
                List<FileEvent> events = new List<FileEvent>(new ConveyerToReader<FileEvent>(filter.CreateInputConveyer(reader)));

                // The registry key's open event is no file event; the close event only closes.
                Assert.Equal(2, events.Count);
                // The open event takes its close time from the 4658 line on handle 0x1a4.
                FileEvent open = events[0], access = events[1];
                Assert.Equal(0x1a4, open.HandleId);
                Assert.Equal("C:\\data\\a.txt", open.ObjectName);
                Assert.Equal((int)Win32Unicode.ACCESS_MASK.WRITE, open.RequestedMask);
                Assert.Equal(closed, open.Closed);
                // The access line's own user is "-", so alice comes from the open event on its
                // handle.
                Assert.Equal("alice", access.User);
                // No close time is set on the access event, which keeps DateTime.MaxValue.
                Assert.Equal(DateTime.MaxValue, access.Closed);
            }
        }

        private static void EventLogFileLines(AnalysisData d, params string[] lines)
        {
            // All the lines go into one Security file whose first and last times are both T.
            d.EventFile("Security", T, T, lines);
        }
    }
}
