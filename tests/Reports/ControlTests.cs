/*
 * Drives WinForms user controls directly, without showing a form: the server settings control's
 * audit check boxes and enable rules, and the change viewer's lists filled from a
 * ReportRepository. Child controls are reached by their designer names through Find, so renaming
 * one breaks these tests.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SCMLib;
using SCMLib.Forms;
using SCMLib.TaskInfo.Version2;
using Xunit;

namespace Security.Tests.Reports
{
    public class ControlTests
    {
        /// <summary>
        /// Searches nested children as well as direct ones; Single throws unless exactly one
        /// control has the name, and the cast throws if that control is of another type.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        // The audit check boxes load the profile's flags and save them back; the free edition
        // takes none of the full edition's flags.
        [Fact]
        public void AuditCheckBoxesLoadAndSaveTheFlagsOfTheFreeEdition()
        {
            // The expected flags hold only for a free build, so the test stops here if the global
            // full-version switch is on.
            Assert.False(Globals.m_bFullVersion);
            using (ServerConfigSettingsUserControl control = new ServerConfigSettingsUserControl())
            {
                Configuration config = new Configuration(EditionType.FreeEdition);
                config.Audit.Flags.Clear();
                // Six flags are set, but only the first three belong to boxes that the free
                // edition loads and saves.
                foreach (ReportFlags f in new[] { ReportFlags.General, ReportFlags.Services, ReportFlags.ScheduledTasks,
                    ReportFlags.LUG, ReportFlags.RegistrySecurity, ReportFlags.DNSResource })
                    config.Audit[f] = true;

                control.InitializeCheckBoxState(config);
                // Saving into a fresh configuration rather than config shows that the flags went
                // through the check boxes.
                Configuration saved = new Configuration(EditionType.FreeEdition);
                control.SaveCheckBoxState(saved);

                // Only General, Services and ScheduledTasks come back; both sides are sorted so
                // the order in which the control saves does not matter.
                Assert.Equal(new[] { ReportFlags.General, ReportFlags.Services, ReportFlags.ScheduledTasks }.OrderBy(f => f),
                    saved.Audit.Flags.OrderBy(f => f));
                Assert.True(control.isAnyMIChecked());
                Assert.False(control.isAnyMIFullChecked());
            }
        }

        [Fact]
        public void FreeEditionLockDownDisablesTheFullEditionBoxesAndEventsNeedNoSubscriber()
        {
            using (ServerConfigSettingsUserControl control = new ServerConfigSettingsUserControl())
            {
                CheckBox general = Find<CheckBox>(control, "cbGeneral");
                // A change before anyone subscribes must not throw; the one subscriber added next
                // must count one call for one change.
                general.Checked = true; // no subscriber yet
                int changes = 0;
                control.CheckBoxStateChangedEvent += () => changes++;
                general.Checked = false;
                Assert.Equal(1, changes);

                // Passing true disables the full-edition boxes, such as the local users and groups
                // and USB device boxes, and leaves General usable.
                control.InitializeServerConfigSettingsUserControl(true);
                Assert.False(Find<CheckBox>(control, "cbLocalUserGroups").Enabled);
                Assert.False(Find<CheckBox>(control, "cbRegistryUSBDevices").Enabled);
                Assert.True(general.Enabled);

                control.DisableControls(); // no FreeVersionDisableControlsEvent subscriber
                // The flag is static and read through the type, so its value outlives this control
                // and is seen by every instance.
                Assert.True(ServerConfigSettingsUserControl.flagDisableFreeCb);
                Assert.False(Find<CheckBox>(control, "cbDNSConfiguration").Enabled);
            }
        }

        // The report viewer lists the servers with closed sessions and their sessions.
        [Fact]
        public void ChangeViewerListsTheServerAndItsSessions()
        {
            using (ReportRepository repo = new ReportRepository(ReportRepository.TwoChanges()))
            using (ChangeViewerUserControl viewer = new ChangeViewerUserControl())
            {
                Assert.True(viewer.InitializeData(repo.TaskInfo));

                Assert.Equal(new object[] { ReportRepository.Server }, Find<ComboBox>(viewer, "cbServerList").Items.Cast<object>());
                ComboBox from = Find<ComboBox>(viewer, "cbfrom"), to = Find<ComboBox>(viewer, "cbTo");
                // Each session is listed by its start time in local time, formatted with the
                // current culture, so the expected text is built the same way.
                Assert.Equal(new[] { ReportRepository.T1.ToLocalTime().ToString(), ReportRepository.T2.ToLocalTime().ToString() }, from.Items.Cast<string>());
                // The range opens on the first session and closes on the second, at index 1.
                Assert.Equal(0, from.SelectedIndex);
                Assert.Equal(1, to.SelectedIndex);
            }
        }
    }
}
