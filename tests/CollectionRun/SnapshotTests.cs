using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib;
using SCMLib.DataCollecting;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using Xunit;
using V2 = SCMLib.TaskInfo.Version2;

namespace Security.Tests.CollectionRun
{
    /// <summary>
    /// The agentless snapshot of one server (WMISnapShot and its providers) and the omit store it
    /// reads. WMI, the registry P/Invokes and netapi32 do not run here, so each provider fails and
    /// its failure must end up in the server session as the snapshot handles it.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class SnapshotTests
    {
        private static DataSaver NewSaver(string dir)
        {
            BaseNode node = new BaseNode();
            node.ServerData.ServerName = "localhost";
            DataSaver ds = new DataSaver(dir, node, "Snap", Globals.Edition);
            // Its finalizer would save the session again whenever the GC runs it: over files being read, or into a removed folder.
            GC.SuppressFinalize(ds);
            return ds;
        }

        private static V2.CTaskInfo Profile(string repos)
        {
            V2.CTaskInfo ti = new V2.CTaskInfo();
            ti.profileName = "Snap";
            ti.strLocalSavePath = repos;
            return ti;
        }

        [Fact]
        public void ProvidersThatCannotReachTheirHostLeaveWarningsAndTheSnapshotIsStillRecorded()
        {
            using (TempDir tmp = new TempDir())
            {
                DataSaver ds = NewSaver(tmp.Sub("server"));
                WMISnapShot ws = new WMISnapShot(ds, Profile(tmp.Path), new string[0]);
                ws.Options.IsLocal = true;

                ws.SaveSnapshot();

                Assert.Single(ds.Session.SystemSnapshots);
                Assert.True(File.Exists(Path.Combine(ds.SaveToDir, ds.Session.SystemSnapshots[0].FileName)));
                Assert.NotEmpty(ds.Session.Errors);
                Assert.All(ds.Session.Errors, e => Assert.Equal(SeverityLevel.Warning, e.Severity));
            }
        }

        [Fact]
        public void AServerTheOmitStoreNamesIsNotCollected()
        {
            using (TempDir tmp = new TempDir())
            {
                DataSaver ds = NewSaver(tmp.Sub("server"));
                WMISnapShot ws = new WMISnapShot(ds, Profile(tmp.Path), new string[] { "SERVER=LOCAL*" });

                ws.SaveSnapshot();

                Assert.Empty(ds.Session.Errors);
                Assert.Single(ds.Session.SystemSnapshots);
            }
        }

        [Fact]
        public void AnUnreadableOmitStoreIsAWarningAndTheSnapshotIsStillTaken()
        {
            using (TempDir tmp = new TempDir())
            {
                DataSaver ds = NewSaver(tmp.Sub("server"));
                WMISnapShot ws = new WMISnapShot(ds, Profile(tmp.Path), new string[] { "MO=" });

                ws.SaveSnapshot();

                Assert.Contains(ds.Session.Errors, e => e.Severity == SeverityLevel.Warning && e.Text.StartsWith("Omit store read error"));
                Assert.All(ds.Session.Errors, e => Assert.Equal(SeverityLevel.Warning, e.Severity));
                Assert.Single(ds.Session.SystemSnapshots);
            }
        }

        [Fact]
        public void OmitStoreMatchesWholeNamesWithWildcardsByKind()
        {
            OmitStoreReader omit = new OmitStoreReader(new string[] { "MO=Finance*", "SERVER=db?1", @"\\*\root\cimv2:Win32_Share*" });

            Assert.True(omit.IsMOMatch("finance-servers"));
            Assert.False(omit.IsMOMatch("OldFinance"));
            Assert.False(omit.IsServerMatch("db01"));
            Assert.True(omit.IsServerMatch("db?1"));
            Assert.True(omit.IsObjMatch(@"\\srv\root\cimv2:Win32_Share.Name='C$'"));
            Assert.False(omit.IsObjMatch("finance-servers"));
        }

        // The DNS provider (full edition, DNS audit) records a class of its list that the omit store
        // names as failed, without asking the server for it (asking would fail here: no WMI).
        [Fact]
        public void TheDnsProviderRecordsAnOmittedClassAsFailedWithoutAskingTheServer()
        {
            ServerData server = new ServerData();
            server.ServerName = "localhost";
            List<string> errors = new List<string>();
            DnsDataProvider dns = new DnsDataProvider(server, (m, c, r, p) => { errors.Add(m); return false; }, new OmitStoreReader(new string[] { "MicrosoftDNS_*" }));

            RecordBuilder first = dns.GetData().First();

            Assert.True(first.IsFailed);
            Assert.Contains("MicrosoftDNS_Zone", first.ToString());
            Assert.Empty(errors);
        }
    }
}
