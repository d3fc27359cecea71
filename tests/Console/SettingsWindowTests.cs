/*
 * Drives TaskSettingsForm and AuditSettingsForm inside Ui.Run the way a user would. It adds
 * servers through the add handler and the list's label-edit event, fills the mail fields and
 * presses buttons. A dialog callback answers dialogs, such as the account prompt. Job files land
 * in ConsoleData's Tasks folder. AppStartup.ReadScheduledTask reads them back, and their content
 * is compared with the command line CmdLineParser builds. Other tests check the validation
 * messages, how server names are de-duplicated, the controls locked in the free edition, the
 * schedule pages opened by Advanced and a test mail through SmtpSink.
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
    /// The settings window and its audit settings dialog, with the Task Scheduler stand-in in
    /// a folder of the test's own.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class SettingsWindowTests
    {
        /// <summary>Types a server name into the list as the user does: Add, then the label edit ends.</summary>
        private static void TypeServer(TaskSettingsForm form, string name)
        {
            // The add handler appends an empty entry at the end of the list; its label edit is
            // then ended with the name.
            Ui.Call(form, "addButton_Click", null, EventArgs.Empty);
            EditServer(form, Ui.Field<ListView>(form, "serverListView").Items.Count - 1, name);
        }

        /// <summary>Ends a label edit of the list's entry at index as the user does.</summary>
        private static void EditServer(TaskSettingsForm form, int index, string name)
        {
            // Builds the same event arguments the list raises when a user finishes typing into an
            // entry.
            ListView list = Ui.Field<ListView>(form, "serverListView");
            LabelEditEventArgs edit = new LabelEditEventArgs(index, name);
            // OnAfterLabelEdit is protected, so reflection calls it; this runs the form's handler,
            // which may refuse the name.
            typeof(ListView).GetMethod("OnAfterLabelEdit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, new object[] { edit });
            // A refused name sets CancelEdit, and the entry keeps its old text as a real list
            // would. Without this check, refused names would end up in the list.
            if (!edit.CancelEdit)
                list.Items[index].Text = name;
        }

        private static void FillMail(TaskSettingsForm form, string savePath)
        {
            Ui.Field<TextBox>(form, "adminAddressesTextBox").Text = "admin@mail.local";
            Ui.Field<TextBox>(form, "smtpServerTextBox").Text = "localhost";
            Ui.Field<TextBox>(form, "portTextBox").Text = "2525";
            Ui.Field<MaskedTextBox>(form, "smtpUserTextBox").Text = "console@mail.local";
            Ui.Field<TextBox>(form, "savePathTextBox").Text = savePath;
        }

        private static bool EnterAccount(Form dialog)
        {
            // Any other dialog is left unanswered by returning false. The credential dialog gets
            // the account and is accepted.
            CredentialForm credentials = dialog as CredentialForm;
            if (credentials == null)
                return false;
            credentials.ctrlUserName.Text = "scheduler";
            credentials.ctrlPasswd.Text = "secret";
            credentials.DialogResult = DialogResult.OK;
            return true;
        }

        [Fact]
        public void ApplySchedulesTheTaskWithTheCommandLineTheStartReadsBack()
        {
            using (ConsoleData store = new ConsoleData())
            {
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    // The servers are typed in reverse order; the list read back comes out as
                    // server-a, server-b, so it is sorted by name.
                    TypeServer(form, "server-b");
                    TypeServer(form, "server-a");
                    FillMail(form, store.Save);
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                    // A successful apply closes and disposes the window.
                    Assert.True(form.IsDisposed);
                }, EnterAccount);

                Assert.Contains("The task has been scheduled.", ui.Messages);
                // Exactly one job file is written, and it records the account entered in the
                // credential dialog.
                string job = Directory.GetFiles(store.Tasks, "*.job").Single();
                Assert.Contains("AccountName=scheduler", File.ReadAllLines(job));

                CTaskInfo scheduled = AppStartup.ReadScheduledTask();
                Assert.Equal(new[] { "server-a", "server-b" }, scheduled.ServerList);
                Assert.Equal(store.Save, scheduled.strLocalSavePath);
                Assert.Equal(2525, scheduled.nSmtpPort);
                Assert.Equal(new object[] { "admin@mail.local" }, scheduled.lstAdminAddrs.ToArray());
                // The command line rebuilt from the read-back settings appears in the job text,
                // which shows the settings survive the round trip.
                Assert.Contains(CmdLineParser.GenerateCmdLine(scheduled), File.ReadAllText(job));
            }
        }

        [Fact]
        public void AuditSettingsDialogSetsAndClearsTheMonitoringFlagsAndKeepsThem()
        {
            CTaskInfo info = new CTaskInfo(true);
            // Starts with Mon_Delete set, so the dialog has to clear a flag as well as set two.
            info.mi |= Mon_Info.Mon_Delete;
            bool[] shownChecked = null;
            Ui.Run(delegate (Ui u)
            {
                TaskSettingsForm form = new TaskSettingsForm(info);
                form.Show();
                TypeServer(form, "localhost");
                // Set after the server is typed, so the callback sees only the dialogs opened by
                // the audit button.
                u.OnDialog = delegate (Form dialog)
                {
                    if (!(dialog is AuditSettingsForm))
                        return false;
                    Ui.Field<CheckBox>(dialog, "createCheckBox").Checked = true;
                    Ui.Field<CheckBox>(dialog, "deleteCheckBox").Checked = false;
                    Ui.Field<CheckBox>(dialog, "integrityCheckBox").Checked = true;
                    Ui.Field<Button>(dialog, "okButton").PerformClick();
                    return true;
                };
                Ui.Field<Button>(form, "auditSettingsButton").PerformClick();

                // A fresh dialog built from the same settings shows what was stored in info.mi.
                AuditSettingsForm again = new AuditSettingsForm(info, false, info.ServerList, true);
                shownChecked = new[] { "createCheckBox", "deleteCheckBox", "integrityCheckBox" }.Select(n => Ui.Field<CheckBox>(again, n).Checked).ToArray();
                form.Close();
            });

            // Masks out the three flags the dialog touched, so any other bits in mi do not affect
            // the check.
            Assert.Equal(Mon_Info.Mon_Create | Mon_Info.Mon_Integrity, info.mi & (Mon_Info.Mon_Create | Mon_Info.Mon_Delete | Mon_Info.Mon_Integrity));
            Assert.Equal(new[] { true, false, true }, shownChecked);
        }

        [Fact]
        public void UntickingTheScheduleKeepsTheJobDisabledAndTheStartReadsThatBack()
        {
            using (ConsoleData store = new ConsoleData())
            {
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    TypeServer(form, "localhost");
                    // Mail fields are left empty here. Unticking the schedule still lets apply
                    // succeed and unschedule the job.
                    Ui.Field<CheckBox>(form, "enableCheckBox").Checked = false;
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                }, EnterAccount);

                Assert.Equal(new[] { "The task has been unscheduled." }, ui.Messages);
                CTaskInfo scheduled = AppStartup.ReadScheduledTask();
                // The job is kept with the schedule off, and the server list is still stored.
                Assert.False(scheduled.bTaskScheduled);
                Assert.Equal(new[] { "localhost" }, scheduled.ServerList);
            }
        }

        [Fact]
        public void ApplyRefusesAnEmptyRequiredFieldAndSchedulesNothing()
        {
            using (ConsoleData store = new ConsoleData())
            {
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    FillMail(form, store.Save);
                    // The first apply has no server. The second has a server but an empty SMTP
                    // server, so each apply fails on a different rule, in that order.
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                    TypeServer(form, "localhost");
                    Ui.Field<TextBox>(form, "smtpServerTextBox").Text = string.Empty;
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                    // A refused apply keeps the window open.
                    Assert.False(form.IsDisposed);
                    form.Close();
                }, EnterAccount);

                Assert.Equal(new[] { "Add at least one server.", "Enter the SMTP server, port, SMTP user and administrators' e-mail addresses." }, ui.Messages);
                // Nothing was scheduled, so the Tasks folder was never created.
                Assert.False(Directory.Exists(store.Tasks));
            }
        }

        [Fact]
        public void TheServerListRefusesDuplicateAndEmptyNamesAndRemovesTheSelectedOne()
        {
            string[] left = null;
            Ui ui = Ui.Run(delegate (Ui u)
            {
                TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                form.Show();
                TypeServer(form, "server-a");
                TypeServer(form, "server-b");
                // The trailing space and other case still match server-a, so the name is trimmed
                // and compared without case before being refused. A blank name is refused as
                // empty.
                TypeServer(form, "SERVER-A ");
                TypeServer(form, " ");
                ListView list = Ui.Field<ListView>(form, "serverListView");
                // Removes the selected first entry, leaving only server-b.
                list.Items[0].Selected = true;
                Ui.Field<Button>(form, "removeButton").PerformClick();
                left = list.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                form.Close();
            });

            Assert.Equal(new[] { "This server is already in the list.", "The server name cannot be empty." }, ui.Messages);
            Assert.Equal(new[] { "server-b" }, left);
        }

        [Fact]
        public void EditingAListedServerToItsOwnNameInOtherCaseOrToAnotherListedNameKeepsBothEntries()
        {
            string[] left = null;
            Ui ui = Ui.Run(delegate (Ui u)
            {
                TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                form.Show();
                TypeServer(form, "server-a");
                TypeServer(form, "server-b");
                // Renaming an entry to its own name in other case is allowed. Renaming entry 1 to
                // entry 0's name is refused, and entry 1 keeps server-b.
                EditServer(form, 0, "Server-A");
                EditServer(form, 1, "server-a");
                left = Ui.Field<ListView>(form, "serverListView").Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();
                form.Close();
            });

            Assert.Equal(new[] { "This server is already in the list." }, ui.Messages);
            Assert.Equal(new[] { "Server-A", "server-b" }, left);
        }

        [Fact]
        public void WhenTheSchedulerRefusesTheUserIsToldWhy()
        {
            using (ConsoleData store = new ConsoleData())
            {
                // A file where the Tasks folder should be makes the scheduler fail.
                File.WriteAllText(store.Tasks, "not a folder");
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    TypeServer(form, "localhost");
                    FillMail(form, store.Save);
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                }, EnterAccount);

                Assert.Single(ui.Messages);
                Assert.StartsWith("The task could not be scheduled: ", ui.Messages[0]);
                // The message must carry a reason after the fixed prefix.
                Assert.True(ui.Messages[0].Length > "The task could not be scheduled: ".Length);
            }
        }

        [Fact]
        public void CancellingTheAccountLeavesTheWindowOpenAndNothingScheduled()
        {
            using (ConsoleData store = new ConsoleData())
            {
                bool open = false;
                Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    TypeServer(form, "localhost");
                    FillMail(form, store.Save);
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                    open = !form.IsDisposed;
                    form.Close();
                }, dialog => false);

                Assert.True(open);
                // No job and no Tasks folder are left behind.
                Assert.False(Directory.Exists(store.Tasks));
            }
        }

        [Fact]
        public void TheDatabaseButtonNeedsTheFullEditionAndLocksTheFullEditionOptions()
        {
            bool[] enabled = null;
            Ui ui = Ui.Run(delegate (Ui u)
            {
                TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                form.Show();
                // In the free edition the click shows a message, and afterwards all three controls
                // are disabled.
                Ui.Field<Button>(form, "databaseButton").PerformClick();
                enabled = new[] { "saveHistoryCheckBox", "useAgentsCheckBox", "databaseButton" }.Select(n => Ui.Field<Control>(form, n).Enabled).ToArray();
                form.Close();
            });

            Assert.Equal(new[] { "This option is available in the full edition only." }, ui.Messages);
            Assert.Equal(new[] { false, false, false }, enabled);
        }

        [Fact]
        public void TheFreeEditionTurnsOffOwnershipAndPermissionAuditing()
        {
            bool[] state = null;
            Ui ui = Ui.Run(delegate (Ui u)
            {
                AuditSettingsForm form = new AuditSettingsForm(new CTaskInfo(true), false, new System.Collections.Generic.List<string>(), true);
                form.Show();
                // Ticking ownership auditing in the free edition shows the message and unticks the
                // box again.
                Ui.Field<CheckBox>(form, "takeOwnershipCheckBox").Checked = true;
                state = new[] { Ui.Field<CheckBox>(form, "takeOwnershipCheckBox").Checked, Ui.Field<CheckBox>(form, "takeOwnershipCheckBox").Enabled,
                    Ui.Field<CheckBox>(form, "changePermissionsCheckBox").Enabled, form.readOnlyMode };
                form.Close();
            });

            Assert.Equal(new[] { "Auditing of permission and ownership changes is available in the full edition only." }, ui.Messages);
            // Both the ownership and permission boxes end up disabled, and the dialog is in
            // read-only mode.
            Assert.Equal(new[] { false, false, false, true }, state);
        }

        [Fact]
        public void AdvancedOpensTheScheduledJobsPagesOnceThereIsAJob()
        {
            using (ConsoleData store = new ConsoleData())
            {
                string schedule = null;
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    // The first click finds no job, so only the apply-first message appears.
                    Ui.Field<Button>(form, "advancedButton").PerformClick();
                    string error = string.Empty;
                    // Creates a job directly, so the second click has one to open.
                    EllaVanLib.TaskScheduler.CScheduledTaskMaster.SetScheduledTaskInfo("-SEVER=localhost", true, "scheduler", "secret", ref error);
                    u.OnDialog = delegate (Form pages)
                    {
                        // The single editable text box on the pages holds the schedule; accepting
                        // the pages writes it to the job.
                        Ui.All(pages).OfType<TextBox>().Single(t => !t.ReadOnly).Text = "Weekly on Monday at 06:00";
                        pages.AcceptButton.PerformClick();
                        return true;
                    };
                    Ui.Field<Button>(form, "advancedButton").PerformClick();
                    // Reads the Schedule line from the only job file after the pages close.
                    schedule = File.ReadAllLines(Directory.GetFiles(store.Tasks, "*.job").Single()).Single(l => l.StartsWith("Schedule="));
                    form.Close();
                });

                Assert.Equal(new[] { "The scheduled task cannot be opened: apply the settings first, with an account that may use the Task Scheduler." }, ui.Messages);
                Assert.Equal("Schedule=Weekly on Monday at 06:00", schedule);
            }
        }

        [Fact]
        public void VerifyMailSendsATestMessageThroughTheSmtpServer()
        {
            using (Security.Tests.Reports.SmtpSink smtp = new Security.Tests.Reports.SmtpSink())
            {
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    FillMail(form, Path.GetTempPath());
                    // Overrides the 2525 set by FillMail with the sink's port, so the test mail
                    // reaches the sink.
                    Ui.Field<TextBox>(form, "portTextBox").Text = smtp.Port.ToString();
                    Ui.Field<Button>(form, "verifyMailButton").PerformClick();
                    form.Close();
                });

                // The sink receives exactly one mail, addressed to the administrator address, and
                // the window confirms the send.
                Assert.Equal(new[] { "admin@mail.local" }, smtp.WaitFor(1).Single().To);
                Assert.Equal(new[] { "The test message was sent to admin@mail.local." }, ui.Messages);
            }
        }
    }
}
