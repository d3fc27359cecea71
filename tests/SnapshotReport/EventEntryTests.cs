/*
 * Checks how ELEntry turns an event line of key-value fields into an event id, change type, object
 * type and path, time, user and domain. It covers current Security event ids, legacy category
 * events, installer, service-registry and local-policy events, and lines collected from this
 * machine's event log. Then it checks SCEventAnalyzer.AddInformation, which reads gzip-compressed
 * event files and sets who made each change, and when, on the matching SCChangeElem entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.FS;
using EllaVanLib.DataBase.SC;
using ICSharpCode.SharpZipLib.GZip;
using RepositoryLib;
using SCMLib;
using Xunit;

namespace Security.Tests.SnapshotReport
{
    /// <summary>
    /// ELEntry's reading of event lines (fields split on the controls delimiters) and
    /// SCEventAnalyzer's attribution of changes to who made them.
    /// </summary>
    // It writes to and collects from this machine's event-log store, as the collection's other tests do: one at a time.
    [Collection("SnapshotReport")]
    public class EventEntryTests
    {
        /// <summary>
        /// A fixed UTC time used both in the built lines and in the expected results.
        /// </summary>
        private static readonly DateTime When = new DateTime(2024, 3, 1, 9, 15, 0, DateTimeKind.Utc);

        /// <summary>
        /// Builds an event line by joining key-value fields with controls.Delemiter, the separator
        /// that ELEntry splits on.
        /// </summary>
        private static string Line(params string[] fields)
        {
            return string.Join(controls.Delemiter, fields);
        }

        /// <summary>
        /// Joins a key and its value with controls.Equial, as ELEntry expects within a field.
        /// </summary>
        private static string F(string key, string value)
        {
            return key + controls.Equial + value;
        }

        [Fact]
        public void LocalGroupCreated_ReadsGroupTimeAndWho()
        {
            // The time is carried both by ThreadID, as hex of When, and by UtcTime; C5 holds the
            // user who acted and ObjectValueName holds the domain.
            ELEntry e = new ELEntry(Line(F("EventID", "4731"), F("EventType", "Success"), F("ThreadID", ReportData.Hex(When)),
                F("UtcTime", "2024-03-01 09:15:00"), F("UserID", "Auditors"), F("C1", "SRV1"), F("C5", "admin"), F("ObjectValueName", "DOM")));

            Assert.Equal(4731, e.m_eventid);
            Assert.Equal(ChangeType.Added, e.m_ct);
            Assert.Equal("Group", e.m_ObjectType);
            // The path is \Group\ followed by the UserID value, which is the name of the group
            // created.
            Assert.Equal("\\Group\\Auditors", e.m_path);
            Assert.Equal(EventType.etSuccess, e.m_et);
            Assert.Equal(When, e.m_dt);
            // m_timestamp is seconds since 1970 UTC: 2024-03-01 00:00 is 1709251200, and adding 9
            // h 15 min (33300 s) gives 1709284500.
            Assert.Equal((int)(When - new DateTime(1970, 1, 1)).TotalSeconds, e.m_timestamp);
            Assert.Equal("admin", e.m_user);
            Assert.Equal("DOM", e.m_domain);
        }

        [Fact]
        public void UserEnabledAndDisabledEvents_AreNotGroupEvents()
        {
            // For 4722 and 4725, the user enabled and disabled events, ELEntry leaves m_eventid at
            // -1.
            Assert.Equal(-1, new ELEntry(Line(F("EventID", "4722"), F("UserID", "bob"))).m_eventid);
            Assert.Equal(-1, new ELEntry(Line(F("EventID", "4725"), F("UserID", "bob"))).m_eventid);
        }

        [Fact]
        public void LegacyAccountManagement_IsLocalGroupCreated()
        {
            // A line with no EventID but a legacy Category takes its id from the category:
            // "Account Management" becomes 635 with a group path.
            ELEntry e = new ELEntry(Line(F("Category", "Account Management"), F("EventType", "Failure"), F("UserID", "Ops")));

            Assert.Equal(635, e.m_eventid);
            Assert.Equal(EventType.etFailure, e.m_et);
            Assert.Equal("\\Group\\Ops", e.m_path);
        }

        [Fact]
        public void LegacyUserAccountManagement_IsUserCreated()
        {
            // "User Account Management" becomes 624 with a user path.
            ELEntry e = new ELEntry(Line(F("Category", "User Account Management"), F("UserID", "bob")));

            Assert.Equal(624, e.m_eventid);
            Assert.Equal("\\User\\bob", e.m_path);
        }

        [Fact]
        public void InstallerEvent_SplitsTheUserIntoDomainAndName()
        {
            // The installer source maps to id 11707 and object type Product, and the user field
            // "DOM\carol" is split at the backslash.
            ELEntry e = new ELEntry(Line(F("Source", "windows_installer"), F("user", "DOM\\carol"), F("UserID", "Product A")));

            Assert.Equal(11707, e.m_eventid);
            Assert.Equal("Product", e.m_ObjectType);
            Assert.Equal(ChangeType.Added, e.m_ct);
            Assert.Equal("DOM", e.m_domain);
            Assert.Equal("carol", e.m_user);
            // The path is the product name from UserID, with no \Product\ prefix.
            Assert.Equal("Product A", e.m_path);
        }

        [Fact]
        public void ServiceRegistryEvent_ReadsOperationAndValueTypes()
        {
            // For this source the id comes from EventLogRecordId, and the operation and value
            // types are given as codes that ELEntry maps as asserted below.
            ELEntry e = new ELEntry(Line(F("Source", "Service Registry"), F("EventLogRecordId", "4657"), F("OperationType", "%%14674"),
                F("OldValueType", "%%1789"), F("NewValueType", "%%7432"), F("NewValue", "2")));

            Assert.Equal(4657, e.m_eventid);
            Assert.Equal(ChangeType.Added, e.m_ct);
            Assert.Equal(SCMLib.ValueType.REG_SZ, e.old_val_type);
            Assert.Equal(SCMLib.ValueType.REG_DWORD, e.new_val_type);
            Assert.Equal("2", e.new_value);
        }

        [Fact]
        public void LocalPolicyEvent_OfTheSystemAccountNamesNobody()
        {
            ELEntry e = new ELEntry(Line(F("Source", "Local Policy"), F("EventLogRecordId", "4719"), F("UserID", "S-1-5-18"),
                F("C1", "SYSTEM"), F("C2", "NT AUTHORITY"), F("ObjectName", "Audit Policy")));

            Assert.Equal(4719, e.m_eventid);
            Assert.Equal(string.Empty, e.m_user);
            // The SYSTEM SID gives an empty user and no domain, even though C1 and C2 name SYSTEM
            // and NT AUTHORITY.
            Assert.Null(e.m_domain);
            Assert.Equal("Audit Policy", e.object_name);
        }

        [Fact]
        public void AccountEventsCollectedByTheEngine_AreReadByELEntryAndTheNewerReader()
        {
            using (ReportData d = new ReportData())
            {
                // The file returned is read below as a gzip stream of UTF-8 text with one event
                // per line.
                string file = d.CollectEvents("Security", "SnapshotReportTest",
                    ReportData.Event(4720, EventLogEntryType.SuccessAudit, "bob", "SRV1", "S-1-5-21-1-2-3-1003", "S-1-5-21-1-2-3-1001", "admin", "DOM", "0x3e7"),
                    ReportData.Event(4732, EventLogEntryType.SuccessAudit, "CN=bob", "S-1-5-21-1-2-3-1003", "Auditors", "SRV1", "S-1-5-21-1-2-3-1004", "S-1-5-21-1-2-3-1001", "admin", "DOM", "0x3e7"));
                string[] lines;
                using (StreamReader r = new StreamReader(new GZipInputStream(File.OpenRead(file)), Encoding.UTF8))
                    lines = r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(2, lines.Length);

                ELEntry created = new ELEntry(lines[0]);
                Assert.Equal(4720, created.m_eventid);
                Assert.Equal(ChangeType.Added, created.m_ct);
                Assert.Equal("\\User\\bob", created.m_path);
                Assert.Equal(EventType.etSuccess, created.m_et);
                Assert.Equal("admin", created.m_user);
                Assert.Equal("DOM", created.m_domain);
                Assert.Equal("SRV1", created.m_computer);
                // The time is when the events were written, so it is checked to be within a minute
                // of now rather than exactly.
                Assert.InRange(created.m_dt, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
                // The timestamp agrees with Repository.TimeToDWORD of the same time.
                Assert.Equal((int)Repository.TimeToDWORD(created.m_dt), created.m_timestamp);

                ELEntry added = new ELEntry(lines[1]);
                Assert.Equal(4732, added.m_eventid);
                Assert.Equal("\\Group\\Auditors", added.m_path);
                Assert.Equal("admin", added.m_user);
                Assert.Equal("DOM", added.m_domain);

                // EventLogRecord reads the same line into the event's insertion strings: the nine
                // strings given for 4732, of which index 2 is the group name.
                EventLogRecord record = EventLogRecord.Parse(lines[1]);
                Assert.Equal(4732u, record.EventID);
                Assert.Equal("Auditors", record.Strings[2]);
                Assert.Equal(9, record.Strings.Length);
            }
        }

        /// <summary>
        /// A User change of type Added whose ww_timespamp holds the previous snapshot time as
        /// seconds since 1970.
        /// </summary>
        private static SCChangeElem UserAdded(string name, DateTime previousSnapshot)
        {
            SCChangeElem elem = new SCChangeElem();
            elem.strObjectPath = "\\User\\" + name;
            elem.strObjectType = "User";
            elem.ctChangeType = ChangeType.Added;
            elem.Audit = new WMIAuditParser("ObjectType");
            elem.ww_timespamp = (int)(previousSnapshot - new DateTime(1970, 1, 1)).TotalSeconds;
            return elem;
        }

        /// <summary>
        /// A 4720 line in which account is the user created, user is the one who acted and DOM is
        /// the domain; the time is given both as ThreadID hex and as UtcTime text.
        /// </summary>
        private static string UserCreated(string account, string user, DateTime utc)
        {
            return Line(F("EventID", "4720"), F("ThreadID", ReportData.Hex(utc)), F("UtcTime", utc.ToString("yyyy-MM-dd HH:mm:ss")),
                F("UserID", account), F("C5", user), F("ObjectValueName", "DOM"));
        }

        [Fact]
        public void AddInformation_TellsWhoChangedFromTheEventFiles()
        {
            string file = Path.Combine(Path.GetTempPath(), "ev-" + Guid.NewGuid().ToString("N") + ".evt");
            try
            {
                // Event files are gzip-compressed UTF-8 without a byte order mark, one line per
                // event.
                using (StreamWriter w = new StreamWriter(new GZipOutputStream(File.Create(file)), new UTF8Encoding(false)))
                {
                    w.WriteLine(UserCreated("bob", "admin", When));
                    // A second creation event for bob, one minute later, by SRV1$.
                    w.WriteLine(UserCreated("bob", "SRV1$", When.AddMinutes(1)));
                    // carol's creation lies five hours before When, outside the window the
                    // analyzer is given below.
                    w.WriteLine(UserCreated("carol", "admin2", When.AddHours(-5)));
                }
                SCChanges changes = new SCChanges("SRV1");
                SCChangeElem bob = UserAdded("bob", When.AddHours(-1));
                SCChangeElem carol = UserAdded("carol", When.AddHours(-1));
                changes.changes.Add(bob);
                changes.changes.Add(carol);

                // The analyzer's window runs from one hour before When to one hour after it.
                new SCEventAnalyzer(When.AddHours(-1), When.AddHours(1)).AddInformation(changes, new List<string> { file });

                Assert.Equal("DOM\\admin", bob.GetWhoChangedString());
                Assert.Equal(When, bob.when);
                // carol's only event lies outside the window, so no one is set and the string is
                // empty.
                Assert.Equal(string.Empty, carol.GetWhoChangedString());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
