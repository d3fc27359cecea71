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
    /// C1/C2: the settings window and its audit settings dialog, with the Task Scheduler stand-in in
    /// a folder of the test's own.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class SettingsWindowTests
    {
        private sealed class TaskStore : IDisposable
        {
            public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));
            private readonly string old = Environment.GetEnvironmentVariable("TASK_SCHEDULER_DIR");

            public TaskStore()
            {
                Directory.CreateDirectory(Path);
                Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", System.IO.Path.Combine(Path, "Tasks"));
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", old);
                Directory.Delete(Path, true);
            }
        }

        /// <summary>Types a server name into the list as the user does: Add, then the label edit ends.</summary>
        private static void TypeServer(TaskSettingsForm form, string name)
        {
            Ui.Call(form, "addButton_Click", null, EventArgs.Empty);
            ListView list = Ui.Field<ListView>(form, "serverListView");
            int index = list.Items.Count - 1;
            LabelEditEventArgs edit = new LabelEditEventArgs(index, name);
            typeof(ListView).GetMethod("OnAfterLabelEdit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(list, new object[] { edit });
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
            using (TaskStore store = new TaskStore())
            {
                Ui ui = Ui.Run(delegate (Ui u)
                {
                    TaskSettingsForm form = new TaskSettingsForm(new CTaskInfo(true));
                    form.Show();
                    TypeServer(form, "server-b");
                    TypeServer(form, "server-a");
                    FillMail(form, store.Path);
                    Ui.Field<Button>(form, "applyButton").PerformClick();
                    Assert.True(form.IsDisposed);
                }, EnterAccount);

                Assert.Contains("The task has been scheduled.", ui.Messages);
                string job = Directory.GetFiles(Path.Combine(store.Path, "Tasks"), "*.job").Single();
                Assert.Contains("AccountName=scheduler", File.ReadAllLines(job));

                CTaskInfo scheduled = AppStartup.ReadScheduledTask();
                Assert.Equal(new[] { "server-a", "server-b" }, scheduled.ServerList);
                Assert.Equal(store.Path, scheduled.strLocalSavePath);
                Assert.Equal(2525, scheduled.nSmtpPort);
                Assert.Equal(new object[] { "admin@mail.local" }, scheduled.lstAdminAddrs.ToArray());
                Assert.Contains(CmdLineParser.GenerateCmdLine(scheduled), File.ReadAllText(job));
            }
        }

        [Fact]
        public void AuditSettingsDialogSetsAndClearsTheMonitoringFlagsAndKeepsThem()
        {
            CTaskInfo info = new CTaskInfo(true);
            info.mi |= Mon_Info.Mon_Delete;
            bool[] shownChecked = null;
            Ui.Run(delegate (Ui u)
            {
                TaskSettingsForm form = new TaskSettingsForm(info);
                form.Show();
                TypeServer(form, "localhost");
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

                AuditSettingsForm again = new AuditSettingsForm(info, false, info.ServerList, true);
                shownChecked = new[] { "createCheckBox", "deleteCheckBox", "integrityCheckBox" }.Select(n => Ui.Field<CheckBox>(again, n).Checked).ToArray();
                form.Close();
            });

            Assert.Equal(Mon_Info.Mon_Create | Mon_Info.Mon_Integrity, info.mi & (Mon_Info.Mon_Create | Mon_Info.Mon_Delete | Mon_Info.Mon_Integrity));
            Assert.Equal(new[] { true, false, true }, shownChecked);
        }
    }
}
