/*
 * Tests ConfigurationCollector as an outside console calls it. The list-based CollectInformation
 * sets the process-wide CTaskInfo.strSavePath to the given folder and creates a folder for each
 * server. It writes no dump there, because the WMI query fails on this machine. The other
 * collection, save and dialog members all throw an Exception whose message is "Version changed".
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCCR.ConfigurationMonitor;
using SCMLib;
using Xunit;

namespace Security.Tests.Console
{
    /// <summary>
    /// The configuration-monitor plug-in as the outside console calls it.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class PluginTests
    {
        [Fact]
        public void CollectInformationSnapshotsTheServersIntoTheConsolesFolder()
        {
            using (ConsoleData data = new ConsoleData())
            {
                Program.LoadTextFiles();
                // Passes an empty settings list and the temporary save folder from ConsoleData,
                // which restores strSavePath on dispose.
                new ConfigurationCollector().CollectInformation(new List<TaskServer> { new TaskServer("localhost") }, new List<ConfigurationSettings>(), data.Save);

                Assert.Equal(data.Save, CTaskInfo.strSavePath);
                // The WMI query is made; this machine has no WMI, so no dump is left behind.
                Assert.True(Directory.Exists(Path.Combine(data.Save, "localhost")));
                // The folder exists but stays empty.
                Assert.Empty(Directory.GetFiles(Path.Combine(data.Save, "localhost")));
            }
        }

        [Fact]
        public void TheNewerMembersTellTheVersionChanged()
        {
            ConfigurationCollector collector = new ConfigurationCollector();
            TaskServer server = new TaskServer("localhost");
            List<ConfigurationSettings> settings = new List<ConfigurationSettings>();
            // Covers each member expected to refuse the call with the same message.
            Action[] calls = {
                () => collector.CollectInformation(server, settings, "x", DateTime.Now, DateTime.Now),
                () => collector.CollectInformation(server, settings, "x"),
                () => collector.SaveToDB(null, DateTime.Now, "p", "localhost"),
                () => collector.ShowSettingsDialog(settings),
                () => collector.ShowSettingsDialog() };
            foreach (Action call in calls)
                Assert.Equal("Version changed", Assert.Throws<Exception>(call).Message);
        }
    }
}
