/*
 * Drives ServiceForm inside Ui.Run over snapshots written by hand under a temporary save folder,
 * and checks the text of every message shown in ui.Messages. The server box lists the folders
 * below the save path. The end box lists the chosen server's snapshots. Create report writes
 * Report_*.html into that server's folder, holding only the services whose start mode changed. The
 * tests also cover too few snapshots, no snapshots at all, and the database button in the free
 * edition.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EllaVanLib;
using SCMLib;
using Xunit;

namespace Security.Tests.Console
{
    /// <summary>
    /// The report window lists the servers and snapshots under the save path and writes the
    /// report between two of them.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class ReportWindowTests
    {
        /// <summary>
        /// A fixed UTC time, so the file names built from it are fixed and the second snapshot is
        /// exactly one hour later.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Loads the program's text files before the window is built, and points the settings at
        /// the test's save folder.
        /// </summary>
        private static CTaskInfo Settings(ConsoleData data)
        {
            Program.LoadTextFiles();
            CTaskInfo info = new CTaskInfo(true);
            info.strLocalSavePath = data.Save;
            return info;
        }

        [Fact]
        public void CreatesTheReportBetweenTheChosenSnapshots()
        {
            using (ConsoleData data = new ConsoleData())
            {
                // Between the two localhost snapshots Spooler goes from Auto to Disabled, while
                // Fax stays Manual. The report should therefore name Spooler and not Fax.
                data.Snapshot("localhost", T0, "Spooler", "Auto", "Fax", "Manual");
                data.Snapshot("localhost", T0.AddHours(1), "Spooler", "Disabled", "Fax", "Manual");
                // server2 gets only one snapshot, so it only adds a second entry to the server
                // list.
                data.Snapshot("server2", T0, "Spooler", "Auto");
                CTaskInfo info = Settings(data);
                string[] servers = null;
                int snapshots = 0;

                // The second argument handles only the progress window that report creation opens.
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    ServiceForm form = new ServiceForm(info);
                    form.Show();
                    // Reads the controls by field name to capture what the window shows after
                    // loading.
                    servers = Ui.Field<ComboBox>(form, "cmbSnapshotServer").Items.Cast<string>().ToArray();
                    snapshots = Ui.Field<ComboBox>(form, "cmbEndSnapshot").Items.Count;
                    Ui.Field<Button>(form, "btnCreateReport").PerformClick();
                    form.Close();
                }, dialog => dialog is ProgressBarF);

                Assert.Equal(new[] { "localhost", "server2" }, servers);
                // Two localhost snapshots give two end entries, because localhost is listed first
                // and shown first.
                Assert.Equal(2, snapshots);
                Assert.Equal(new[] { "The report has been created." }, ui.Messages);
                // Single requires exactly one report file in the localhost folder.
                string report = File.ReadAllText(Directory.GetFiles(Path.Combine(data.Save, "localhost"), "Report_*.html").Single());
                Assert.Contains("Spooler", report);
                Assert.DoesNotContain("Fax", report);
            }
        }

        [Fact]
        public void ChoosingAnotherServerListsItsSnapshotsAndTooFewGiveNoRange()
        {
            using (ConsoleData data = new ConsoleData())
            {
                data.Snapshot("localhost", T0, "Spooler", "Auto");
                data.Snapshot("localhost", T0.AddHours(1), "Spooler", "Auto");
                data.Snapshot("server2", T0, "Spooler", "Auto");
                CTaskInfo info = Settings(data);
                int snapshots = -1;

                Ui ui = Ui.Run(delegate (Ui u)
                {
                    ServiceForm form = new ServiceForm(info);
                    form.Show();
                    // Switching to server2, which has a single snapshot, leaves the end box empty.
                    Ui.Field<ComboBox>(form, "cmbSnapshotServer").SelectedItem = "server2";
                    snapshots = Ui.Field<ComboBox>(form, "cmbEndSnapshot").Items.Count;
                    Ui.Field<Button>(form, "btnCreateReport").PerformClick();
                    form.Close();
                });

                Assert.Equal(0, snapshots);
                // With no range to choose from, the click yields only the start-before-end
                // message.
                Assert.Equal(new[] { "The start snapshot must be earlier than the end snapshot. Choose other snapshots." }, ui.Messages);
                // Searches every subfolder to show that no report was written for any server.
                Assert.Empty(Directory.GetFiles(data.Save, "Report_*.html", SearchOption.AllDirectories));
            }
        }

        [Fact]
        public void WithoutSnapshotsTheWindowSaysSoAndCloses()
        {
            using (ConsoleData data = new ConsoleData())
            {
                CTaskInfo info = Settings(data);
                bool closed = false;

                Ui ui = Ui.Run(delegate (Ui u)
                {
                    // The constructor alone is enough: with no snapshots the form has already
                    // shown its warning and disposed itself.
                    closed = new ServiceForm(info).IsDisposed;
                });

                Assert.True(closed);
                Assert.Equal(new[] { EllaVanLib.TaskScheduler.CScheduledTaskMaster.GetReportWarningNoSnapshots() }, ui.Messages);
            }
        }

        [Fact]
        public void ConfiguringTheDatabaseNeedsTheFullEdition()
        {
            using (ConsoleData data = new ConsoleData())
            {
                data.Snapshot("localhost", T0, "Spooler", "Auto");
                CTaskInfo info = Settings(data);

                Ui ui = Ui.Run(delegate (Ui u)
                {
                    ServiceForm form = new ServiceForm(info);
                    form.Show();
                    Ui.Field<Button>(form, "btnConfigureDatabase").PerformClick();
                    form.Close();
                });

                // In the free edition the button only shows this message, built from the product
                // name.
                Assert.Equal(new[] { "The database is available in the full edition of " + AppStartup.ProductName + "." }, ui.Messages);
            }
        }
    }
}
