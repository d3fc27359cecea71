/*
 * Shows a panel of check boxes that picks which audit data categories are collected for a server:
 * general settings, software, services, hardware, scheduled tasks, local users and groups, two DNS
 * items and ten registry keys. The panel copies that choice to and from a Configuration's Audit
 * flags. Callers load the boxes with InitializeCheckBoxState and write them back with
 * SaveCheckBoxState, which rebuilds the flags from scratch. Every box's CheckedChanged raises the
 * instance CheckBoxStateChangedEvent, so a host can re-check isAnyMIChecked. When
 * Globals.m_bFullVersion is false, checking a restricted box runs DisableControls, which clears
 * and locks those boxes, sets the static flagDisableFreeCb and raises the static
 * FreeVersionDisableControlsEvent.
 */
using System;
using System.Windows.Forms;
using EllaVanLib;
using EllaVanLib.Controls;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.Forms
{
	public class ServerConfigSettingsUserControl : UserControl
	{
		public delegate void CheckBoxStateChanged();

		public delegate void FreeVersionDisableControls();

		/// <summary>
		/// Backing invocation list for CheckBoxStateChangedEvent; it stays null until the first
		/// handler is added, hence the ?.Invoke calls.
		/// </summary>
		private CheckBoxStateChanged mCheckBoxStateChanged;

		/// <summary>
		/// Static, so one subscription list is shared by every instance; a DisableControls call on
		/// any panel notifies all subscribers.
		/// </summary>
		private static FreeVersionDisableControls mFreeVersionDisableControls;

		/// <summary>
		/// Shared by all instances; set by InitializeServerConfigSettingsUserControl and forced
		/// true by DisableControls.
		/// </summary>
		public static bool flagDisableFreeCb;

		public ServerConfigSettingsUserControl()
		{
			this.InitializeComponent();
		}

		public event CheckBoxStateChanged CheckBoxStateChangedEvent
		{
			add
			{
				// Lock-free add: snapshot the delegate, build the combined one, and install it
				// only if the field still holds the snapshot. If another thread changed the field
				// in between, CompareExchange returns that newer value, the loop condition fails,
				// and the combine is retried against it.
				CheckBoxStateChanged checkBoxStateChanged = this.mCheckBoxStateChanged;
				CheckBoxStateChanged checkBoxStateChanged2;
				do
				{
					checkBoxStateChanged2 = checkBoxStateChanged;
					checkBoxStateChanged = System.Threading.Interlocked.CompareExchange(ref this.mCheckBoxStateChanged, 
						checkBoxStateChanged2 + value, checkBoxStateChanged);
				}
				while (checkBoxStateChanged != checkBoxStateChanged2);
			}
			remove
			{
				// Same compare-and-swap retry as add; removing a handler that is not in the list
				// leaves the delegate unchanged.
				CheckBoxStateChanged checkBoxStateChanged = this.mCheckBoxStateChanged;
				CheckBoxStateChanged checkBoxStateChanged2;
				do
				{
					checkBoxStateChanged2 = checkBoxStateChanged;
					checkBoxStateChanged = System.Threading.Interlocked.CompareExchange(
						ref this.mCheckBoxStateChanged, checkBoxStateChanged2 - value, checkBoxStateChanged);
				}
				while (checkBoxStateChanged != checkBoxStateChanged2);
			}
		}

		public static event FreeVersionDisableControls FreeVersionDisableControlsEvent
		{
			add
			{
				// Same retry loop as the instance event, applied to the static field.
				FreeVersionDisableControls freeVersionDisableControls = ServerConfigSettingsUserControl.mFreeVersionDisableControls;
				FreeVersionDisableControls freeVersionDisableControls2;
				do
				{
					freeVersionDisableControls2 = freeVersionDisableControls;
					freeVersionDisableControls = System.Threading.Interlocked.CompareExchange(ref ServerConfigSettingsUserControl.mFreeVersionDisableControls, 
						freeVersionDisableControls2 + value, freeVersionDisableControls);
				}
				while (freeVersionDisableControls != freeVersionDisableControls2);
			}
			remove
			{
				FreeVersionDisableControls freeVersionDisableControls = ServerConfigSettingsUserControl.mFreeVersionDisableControls;
				FreeVersionDisableControls freeVersionDisableControls2;
				do
				{
					freeVersionDisableControls2 = freeVersionDisableControls;
					freeVersionDisableControls = System.Threading.Interlocked.CompareExchange(
						ref ServerConfigSettingsUserControl.mFreeVersionDisableControls, freeVersionDisableControls2 - value, freeVersionDisableControls);
				}
				while (freeVersionDisableControls != freeVersionDisableControls2);
			}
		}

		/// <summary>
		/// With flag true, the thirteen full-version boxes are greyed out but their Checked values
		/// are left alone, and no event is raised, unlike DisableControls. With false, only the
		/// shared flag is reset and nothing is re-enabled.
		/// </summary>
		public void InitializeServerConfigSettingsUserControl(bool flag)
		{
			flagDisableFreeCb = flag;
			if (flagDisableFreeCb)
			{
				this.cbLocalUserGroups.Enabled = false;
				this.cbRegistryFileSharing.Enabled = false;
				this.cbRegistryGeneral.Enabled = false;
				this.cbRegistryImportantServices.Enabled = false;
				this.cbRegistryOSSecurity.Enabled = false;
				this.cbRegistryPatches.Enabled = false;
				this.cbRegistryRemoteDesktop.Enabled = false;
				this.cbRegistrySecurity.Enabled = false;
				this.cbRegistryStartupAutorun.Enabled = false;
				this.cbRegistryUSBDevices.Enabled = false;
				this.cbRegistryWindowsFirewall.Enabled = false;
				this.cbDNSConfiguration.Enabled = false;
				this.cbDNSResources.Enabled = false;
			}
		}

		/// <summary>
		/// Call after InitializeServerConfigSettingsUserControl, because the Enabled tests below
		/// depend on it. Each Checked assignment that changes a value fires the box's handler and
		/// thus CheckBoxStateChangedEvent.
		/// </summary>
		public void InitializeCheckBoxState(Configuration configuration)
		{
			this.cbGeneral.Checked = configuration.Audit[ReportFlags.General];
			this.cbSoftware.Checked = configuration.Audit[ReportFlags.Software];
			this.cbServices.Checked = configuration.Audit[ReportFlags.Services];
			this.cbHardware.Checked = configuration.Audit[ReportFlags.Hardware];
			// Local users and the two DNS boxes are only ever set to true here. A false flag, a
			// free version or a disabled box leaves the box in whatever state it already had.
			if (Globals.m_bFullVersion && this.cbLocalUserGroups.Enabled && configuration.Audit[ReportFlags.LUG])
			{
				this.cbLocalUserGroups.Checked = true;
			}
			// In the free version the ten registry boxes are not touched, so they keep their
			// current state.
			if (Globals.m_bFullVersion)
			{
				this.cbRegistryFileSharing.Checked = configuration.Audit[ReportFlags.RegistryFileSharing];
				this.cbRegistryGeneral.Checked = configuration.Audit[ReportFlags.RegistryGeneral];
				this.cbRegistryImportantServices.Checked = configuration.Audit[ReportFlags.RegistryImportantServices];
				this.cbRegistryOSSecurity.Checked = configuration.Audit[ReportFlags.RegistryOSSecurity];
				this.cbRegistryPatches.Checked = configuration.Audit[ReportFlags.RegistryPatches];
				this.cbRegistryRemoteDesktop.Checked = configuration.Audit[ReportFlags.RegistryRemoteDesktop];
				this.cbRegistrySecurity.Checked = configuration.Audit[ReportFlags.RegistrySecurity];
				this.cbRegistryStartupAutorun.Checked = configuration.Audit[ReportFlags.RegistryStartupAutorun];
				this.cbRegistryUSBDevices.Checked = configuration.Audit[ReportFlags.RegistryUSBDevices];
				this.cbRegistryWindowsFirewall.Checked = configuration.Audit[ReportFlags.RegistryWindowsFirewall];
			}
			this.cbScheduledTasks.Checked = configuration.Audit[ReportFlags.ScheduledTasks];
			if (Globals.m_bFullVersion && this.cbDNSConfiguration.Enabled && configuration.Audit[ReportFlags.DNSConfiguration])
			{
				this.cbDNSConfiguration.Checked = true;
			}
			if (Globals.m_bFullVersion && this.cbDNSResources.Enabled && configuration.Audit[ReportFlags.DNSResource])
			{
				this.cbDNSResources.Checked = true;
			}
		}

		/// <summary>
		/// True if any of the eighteen boxes is checked; false when all are cleared, for example
		/// right after DisableControls with only free boxes off.
		/// </summary>
		public bool isAnyMIChecked()
		{
			return this.cbServices.Checked || this.cbGeneral.Checked || this.cbHardware.Checked || this.cbLocalUserGroups.Checked || this.cbSoftware.Checked || this.cbScheduledTasks.Checked || this.cbDNSConfiguration.Checked || this.cbDNSResources.Checked || this.cbRegistryFileSharing.Checked || this.cbRegistryGeneral.Checked || this.cbRegistryImportantServices.Checked || this.cbRegistryOSSecurity.Checked || this.cbRegistryPatches.Checked || this.cbRegistryRemoteDesktop.Checked || this.cbRegistrySecurity.Checked || this.cbRegistryStartupAutorun.Checked || this.cbRegistryUSBDevices.Checked || this.cbRegistryWindowsFirewall.Checked;
		}

		/// <summary>
		/// Covers the thirteen boxes that DisableControls clears: local users, both DNS boxes and
		/// the ten registry keys.
		/// </summary>
		public bool isAnyMIFullChecked()
		{
			return this.cbLocalUserGroups.Checked || this.cbRegistryFileSharing.Checked || this.cbRegistryGeneral.Checked || this.cbRegistryImportantServices.Checked || this.cbRegistryOSSecurity.Checked || this.cbRegistryPatches.Checked || this.cbRegistryRemoteDesktop.Checked || this.cbRegistrySecurity.Checked || this.cbRegistryStartupAutorun.Checked || this.cbRegistryUSBDevices.Checked || this.cbRegistryWindowsFirewall.Checked || this.cbDNSConfiguration.Checked || this.cbDNSResources.Checked;
		}

		/// <summary>
		/// Each Checked = false that changes a value re-enters that box's CheckedChanged handler.
		/// Because the box is now unchecked, no second warning is shown, but
		/// CheckBoxStateChangedEvent is raised once per cleared box.
		/// </summary>
		public void DisableControls()
		{
			flagDisableFreeCb = true;
			this.cbLocalUserGroups.Enabled = false;
			this.cbLocalUserGroups.Checked = false;
			this.cbDNSConfiguration.Enabled = false;
			this.cbDNSConfiguration.Checked = false;
			this.cbDNSResources.Enabled = false;
			this.cbDNSResources.Checked = false;
			this.cbRegistryFileSharing.Enabled = false;
			this.cbRegistryGeneral.Enabled = false;
			this.cbRegistryImportantServices.Enabled = false;
			this.cbRegistryOSSecurity.Enabled = false;
			this.cbRegistryPatches.Enabled = false;
			this.cbRegistryRemoteDesktop.Enabled = false;
			this.cbRegistrySecurity.Enabled = false;
			this.cbRegistryStartupAutorun.Enabled = false;
			this.cbRegistryUSBDevices.Enabled = false;
			this.cbRegistryWindowsFirewall.Enabled = false;
			this.cbRegistryFileSharing.Checked = false;
			this.cbRegistryGeneral.Checked = false;
			this.cbRegistryImportantServices.Checked = false;
			this.cbRegistryOSSecurity.Checked = false;
			this.cbRegistryPatches.Checked = false;
			this.cbRegistryRemoteDesktop.Checked = false;
			this.cbRegistrySecurity.Checked = false;
			this.cbRegistryStartupAutorun.Checked = false;
			this.cbRegistryUSBDevices.Checked = false;
			this.cbRegistryWindowsFirewall.Checked = false;
			// Raised last, so subscribers already see every restricted box unchecked and disabled.
			mFreeVersionDisableControls?.Invoke();
		}

		public void SaveCheckBoxState(Configuration configuration)
		{
			// Clearing first drops any flag that has no box here. The eighteen assignments below
			// then store disabled boxes as false.
			configuration.Audit.Flags.Clear();
			configuration.Audit[ReportFlags.General] = this.cbGeneral.Checked;
			configuration.Audit[ReportFlags.Software] = this.cbSoftware.Checked;
			configuration.Audit[ReportFlags.Services] = this.cbServices.Checked;
			configuration.Audit[ReportFlags.Hardware] = this.cbHardware.Checked;
			configuration.Audit[ReportFlags.LUG] = this.cbLocalUserGroups.Checked;
			configuration.Audit[ReportFlags.RegistryFileSharing] = this.cbRegistryFileSharing.Checked;
			configuration.Audit[ReportFlags.RegistryGeneral] = this.cbRegistryGeneral.Checked;
			configuration.Audit[ReportFlags.RegistryImportantServices] = this.cbRegistryImportantServices.Checked;
			configuration.Audit[ReportFlags.RegistryOSSecurity] = this.cbRegistryOSSecurity.Checked;
			configuration.Audit[ReportFlags.RegistryPatches] = this.cbRegistryPatches.Checked;
			configuration.Audit[ReportFlags.RegistryRemoteDesktop] = this.cbRegistryRemoteDesktop.Checked;
			configuration.Audit[ReportFlags.RegistrySecurity] = this.cbRegistrySecurity.Checked;
			configuration.Audit[ReportFlags.RegistryStartupAutorun] = this.cbRegistryStartupAutorun.Checked;
			configuration.Audit[ReportFlags.RegistryUSBDevices] = this.cbRegistryUSBDevices.Checked;
			configuration.Audit[ReportFlags.RegistryWindowsFirewall] = this.cbRegistryWindowsFirewall.Checked;
			configuration.Audit[ReportFlags.ScheduledTasks] = this.cbScheduledTasks.Checked;
			configuration.Audit[ReportFlags.DNSConfiguration] = this.cbDNSConfiguration.Checked;
			configuration.Audit[ReportFlags.DNSResource] = this.cbDNSResources.Checked;
		}

		/// <summary>
		/// ChangedState is toggled rather than set, so two opposite changes cancel out. Example:
		/// Enabled false, outValue true, doNotify true flips ChangedState false to true; a later
		/// call with outValue false flips it back to false. Equal values, or doNotify false, only
		/// assign Enabled.
		/// </summary>
		private void SetCheckedState(TaskInfo.Version2.Settings.CommonSettings setting, bool outValue, bool doNotify)
		{
			if (doNotify && setting.Enabled != outValue)
			{
				setting.ChangedState = !setting.ChangedState;
			}
			setting.Enabled = outValue;
		}

		private void cbGeneral_CheckedChanged(object sender, EventArgs e)
		{
			this.mCheckBoxStateChanged?.Invoke();
		}

		private void cbServices_CheckedChanged(object sender, EventArgs e)
		{
			this.mCheckBoxStateChanged?.Invoke();
		}

		/// <summary>
		/// Only a transition to checked triggers the warning. The uncheck done inside
		/// ShowFeatureNotAvailable re-enters this handler with Checked false and just raises the
		/// event.
		/// </summary>
		private void cbLocalUserGroups_CheckedChanged(object sender, EventArgs e)
		{
			if (!Globals.m_bFullVersion)
			{
				if (this.cbLocalUserGroups.Checked)
				{
					this.ShowFeatureNotAvailable();
				}
			}
			this.mCheckBoxStateChanged?.Invoke();
		}

		private void cbDNSConfiguration_CheckedChanged(object sender, EventArgs e)
		{
			if (!Globals.m_bFullVersion)
			{
				if (this.cbDNSConfiguration.Checked)
				{
					this.ShowFeatureNotAvailable();
				}
			}
			this.mCheckBoxStateChanged?.Invoke();
		}

		private void cbDNSResources_CheckedChanged(object sender, EventArgs e)
		{
			if (!Globals.m_bFullVersion)
			{
				if (this.cbDNSResources.Checked)
				{
					this.ShowFeatureNotAvailable();
				}
			}
			this.mCheckBoxStateChanged?.Invoke();
		}

		/// <summary>
		/// DisableControls runs before the modal box, so the offending box is already cleared while
		/// the message is shown.
		/// </summary>
		private void ShowFeatureNotAvailable()
		{
			this.DisableControls();
			// The caption comes from LocalizedStrings.ahj(), and the text from the
			// STR_NOT_AVAILABLE resource.
			MessageBox.Show(Properties.Resources.STR_NOT_AVAILABLE, LocalizedStrings.ahj(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
		}

		private void linkLabel1_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The link is marked visited before the launch is attempted, so it shows as visited
			// even when Process.Start fails.
			this.linkLabel1.LinkVisited = true;
			try
			{
				// The resource string is handed to the shell through Process.Start. The catch
				// below drops any exception, so a click never propagates an error to the form.
				System.Diagnostics.Process.Start(Properties.Resources.FSCRFreewareHtml);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shared by all ten registry boxes, so it reads the changed box from sender instead of
		/// naming one field.
		/// </summary>
		private void cbRegistry_CheckedChanged(object sender, EventArgs e)
		{
			if (!Globals.m_bFullVersion && ((CheckBox)sender).Checked)
			{
				this.ShowFeatureNotAvailable();
			}
			this.mCheckBoxStateChanged?.Invoke();
		}

		private bool isOneRegistryChecked()
		{
			return this.cbRegistryFileSharing.Checked || this.cbRegistryGeneral.Checked || this.cbRegistryImportantServices.Checked || this.cbRegistryOSSecurity.Checked || this.cbRegistryPatches.Checked || this.cbRegistryRemoteDesktop.Checked || this.cbRegistrySecurity.Checked || this.cbRegistryStartupAutorun.Checked || this.cbRegistryUSBDevices.Checked || this.cbRegistryWindowsFirewall.Checked;
		}

		protected override void Dispose(bool disposing)
		{
			// The null test is needed because components is never assigned in InitializeComponent.
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates and lays out every child control and wires each CheckedChanged handler.
		/// Scheduled tasks, hardware and software use inline delegates that only raise
		/// CheckBoxStateChangedEvent. TabIndex values step by ten, which orders keyboard
		/// navigation. SuspendLayout and ResumeLayout batch the layout so it runs once at the end,
		/// in PerformLayout.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServerConfigSettingsUserControl));
			this.cbDNSResources = new CheckBox();
			this.cbDNSConfiguration = new CheckBox();
			this.cbScheduledTasks = new CheckBox();
			this.cbHardware = new CheckBox();
			this.cbServices = new CheckBox();
			this.cbSoftware = new CheckBox();
			this.cbGeneral = new CheckBox();
			this.cbLocalUserGroups = new CheckBox();
			this.linkLabel1 = new LinkLabel();
			this.cbRegistryFileSharing = new CheckBox();
			this.cbRegistryGeneral = new CheckBox();
			this.cbRegistryImportantServices = new CheckBox();
			this.cbRegistryOSSecurity = new CheckBox();
			this.cbRegistryPatches = new CheckBox();
			this.cbRegistryRemoteDesktop = new CheckBox();
			this.cbRegistrySecurity = new CheckBox();
			this.cbRegistryStartupAutorun = new CheckBox();
			this.cbRegistryUSBDevices = new CheckBox();
			this.cbRegistryWindowsFirewall = new CheckBox();
			this.helpIcon2 = new HelpIcon();
			this.helpIcon1 = new HelpIcon();
			this.horizLine2 = new HorizLine();
			this.label3 = new Label();
			this.label1 = new Label();
			this.horizLine1 = new HorizLine();
			this.label2 = new Label();
			this.helpIcon3 = new HelpIcon();
			this.SuspendLayout();
			this.cbDNSResources.AutoSize = true;
			this.cbDNSResources.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbDNSResources.Location = new System.Drawing.Point(241, 92);
			this.cbDNSResources.Name = "cbDNSResources";
			this.cbDNSResources.Size = new System.Drawing.Size(139, 19);
			this.cbDNSResources.TabIndex = 80;
			this.cbDNSResources.Text = "DNS server records";
			this.cbDNSResources.UseVisualStyleBackColor = true;
			this.cbDNSResources.CheckedChanged += this.cbDNSResources_CheckedChanged;
			this.cbDNSConfiguration.AutoSize = true;
			this.cbDNSConfiguration.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbDNSConfiguration.Location = new System.Drawing.Point(241, 69);
			this.cbDNSConfiguration.Name = "cbDNSConfiguration";
			this.cbDNSConfiguration.Size = new System.Drawing.Size(124, 19);
			this.cbDNSConfiguration.TabIndex = 70;
			this.cbDNSConfiguration.Text = "DNS zone details";
			this.cbDNSConfiguration.UseVisualStyleBackColor = true;
			this.cbDNSConfiguration.CheckedChanged += this.cbDNSConfiguration_CheckedChanged;
			this.cbScheduledTasks.AutoSize = true;
			this.cbScheduledTasks.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbScheduledTasks.Location = new System.Drawing.Point(241, 24);
			this.cbScheduledTasks.Name = "cbScheduledTasks";
			this.cbScheduledTasks.Size = new System.Drawing.Size(110, 19);
			this.cbScheduledTasks.TabIndex = 50;
			this.cbScheduledTasks.Text = "Scheduled tasks";
			this.cbScheduledTasks.UseVisualStyleBackColor = true;
			this.cbScheduledTasks.CheckedChanged += delegate(object sender, EventArgs e)
			{
				this.mCheckBoxStateChanged?.Invoke();
			};
			this.cbHardware.AutoSize = true;
			this.cbHardware.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbHardware.Location = new System.Drawing.Point(19, 46);
			this.cbHardware.Name = "cbHardware";
			this.cbHardware.Size = new System.Drawing.Size(77, 19);
			this.cbHardware.TabIndex = 20;
			this.cbHardware.Text = "Hardware";
			this.cbHardware.UseVisualStyleBackColor = true;
			this.cbHardware.CheckedChanged += delegate(object sender, EventArgs e)
			{
				this.mCheckBoxStateChanged?.Invoke();
			};
			this.cbServices.AutoSize = true;
			this.cbServices.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbServices.Location = new System.Drawing.Point(19, 92);
			this.cbServices.Name = "cbServices";
			this.cbServices.Size = new System.Drawing.Size(68, 19);
			this.cbServices.TabIndex = 40;
			this.cbServices.Text = "Services";
			this.cbServices.UseVisualStyleBackColor = true;
			this.cbServices.CheckedChanged += this.cbServices_CheckedChanged;
			this.cbSoftware.AutoSize = true;
			this.cbSoftware.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbSoftware.Location = new System.Drawing.Point(19, 69);
			this.cbSoftware.Name = "cbSoftware";
			this.cbSoftware.Size = new System.Drawing.Size(147, 19);
			this.cbSoftware.TabIndex = 30;
			this.cbSoftware.Text = "Installed software";
			this.cbSoftware.UseVisualStyleBackColor = true;
			this.cbSoftware.CheckedChanged += delegate(object sender, EventArgs e)
			{
				this.mCheckBoxStateChanged?.Invoke();
			};
			this.cbGeneral.AutoSize = true;
			this.cbGeneral.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbGeneral.Location = new System.Drawing.Point(19, 24);
			this.cbGeneral.Name = "cbGeneral";
			this.cbGeneral.Size = new System.Drawing.Size(165, 19);
			this.cbGeneral.TabIndex = 10;
			this.cbGeneral.Text = "General server settings";
			this.cbGeneral.UseVisualStyleBackColor = true;
			this.cbGeneral.CheckedChanged += this.cbGeneral_CheckedChanged;
			this.cbLocalUserGroups.AutoSize = true;
			this.cbLocalUserGroups.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbLocalUserGroups.Location = new System.Drawing.Point(241, 46);
			this.cbLocalUserGroups.Name = "cbLocalUserGroups";
			this.cbLocalUserGroups.Size = new System.Drawing.Size(147, 19);
			this.cbLocalUserGroups.TabIndex = 60;
			this.cbLocalUserGroups.Text = "Local users && groups";
			this.cbLocalUserGroups.UseVisualStyleBackColor = true;
			this.cbLocalUserGroups.CheckedChanged += this.cbLocalUserGroups_CheckedChanged;
			this.linkLabel1.AutoSize = true;
			this.linkLabel1.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.linkLabel1.LinkArea = new LinkArea(0, 10);
			this.linkLabel1.Location = new System.Drawing.Point(17, 282);
			this.linkLabel1.Name = "linkLabel1";
			this.linkLabel1.Size = new System.Drawing.Size(197, 21);
			this.linkLabel1.TabIndex = 220;
			this.linkLabel1.TabStop = true;
			this.linkLabel1.Text = "Download the free Free script touch";
			this.linkLabel1.UseCompatibleTextRendering = true;
			this.linkLabel1.LinkClicked += this.linkLabel1_LinkClicked;
			this.cbRegistryFileSharing.AutoSize = true;
			this.cbRegistryFileSharing.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryFileSharing.Location = new System.Drawing.Point(241, 142);
			this.cbRegistryFileSharing.Name = "cbRegistryFileSharing";
			this.cbRegistryFileSharing.Size = new System.Drawing.Size(130, 19);
			this.cbRegistryFileSharing.TabIndex = 160;
			this.cbRegistryFileSharing.Text = "«File Sharing» key";
			this.cbRegistryFileSharing.UseVisualStyleBackColor = true;
			this.cbRegistryFileSharing.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryGeneral.AutoSize = true;
			this.cbRegistryGeneral.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryGeneral.Location = new System.Drawing.Point(241, 234);
			this.cbRegistryGeneral.Name = "cbRegistryGeneral";
			this.cbRegistryGeneral.Size = new System.Drawing.Size(115, 19);
			this.cbRegistryGeneral.TabIndex = 200;
			this.cbRegistryGeneral.Text = "«General» key";
			this.cbRegistryGeneral.UseVisualStyleBackColor = true;
			this.cbRegistryGeneral.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryImportantServices.AutoSize = true;
			this.cbRegistryImportantServices.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryImportantServices.Location = new System.Drawing.Point(241, 188);
			this.cbRegistryImportantServices.Name = "cbRegistryImportantServices";
			this.cbRegistryImportantServices.Size = new System.Drawing.Size(123, 19);
			this.cbRegistryImportantServices.TabIndex = 180;
			this.cbRegistryImportantServices.Text = "«Services» key";
			this.cbRegistryImportantServices.UseVisualStyleBackColor = true;
			this.cbRegistryImportantServices.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryOSSecurity.AutoSize = true;
			this.cbRegistryOSSecurity.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryOSSecurity.Location = new System.Drawing.Point(19, 142);
			this.cbRegistryOSSecurity.Name = "cbRegistryOSSecurity";
			this.cbRegistryOSSecurity.Size = new System.Drawing.Size(85, 19);
			this.cbRegistryOSSecurity.TabIndex = 110;
			this.cbRegistryOSSecurity.Text = "«OS» key";
			this.cbRegistryOSSecurity.UseVisualStyleBackColor = true;
			this.cbRegistryOSSecurity.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryPatches.AutoSize = true;
			this.cbRegistryPatches.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryPatches.Location = new System.Drawing.Point(19, 188);
			this.cbRegistryPatches.Name = "cbRegistryPatches";
			this.cbRegistryPatches.Size = new System.Drawing.Size(67, 19);
			this.cbRegistryPatches.TabIndex = 130;
			this.cbRegistryPatches.Text = "«Path»";
			this.cbRegistryPatches.UseVisualStyleBackColor = true;
			this.cbRegistryPatches.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryRemoteDesktop.AutoSize = true;
			this.cbRegistryRemoteDesktop.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryRemoteDesktop.Location = new System.Drawing.Point(19, 234);
			this.cbRegistryRemoteDesktop.Name = "cbRegistryRemoteDesktop";
			this.cbRegistryRemoteDesktop.Size = new System.Drawing.Size(113, 19);
			this.cbRegistryRemoteDesktop.TabIndex = 150;
			this.cbRegistryRemoteDesktop.Text = "«Terminal» key";
			this.cbRegistryRemoteDesktop.UseVisualStyleBackColor = true;
			this.cbRegistryRemoteDesktop.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistrySecurity.AutoSize = true;
			this.cbRegistrySecurity.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistrySecurity.Location = new System.Drawing.Point(19, 165);
			this.cbRegistrySecurity.Name = "cbRegistrySecurity";
			this.cbRegistrySecurity.Size = new System.Drawing.Size(112, 19);
			this.cbRegistrySecurity.TabIndex = 120;
			this.cbRegistrySecurity.Text = "«Security» key";
			this.cbRegistrySecurity.UseVisualStyleBackColor = true;
			this.cbRegistrySecurity.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryStartupAutorun.AutoSize = true;
			this.cbRegistryStartupAutorun.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryStartupAutorun.Location = new System.Drawing.Point(241, 211);
			this.cbRegistryStartupAutorun.Name = "cbRegistryStartupAutorun";
			this.cbRegistryStartupAutorun.Size = new System.Drawing.Size(132, 19);
			this.cbRegistryStartupAutorun.TabIndex = 190;
			this.cbRegistryStartupAutorun.Text = "«Startup» key";
			this.cbRegistryStartupAutorun.UseVisualStyleBackColor = true;
			this.cbRegistryStartupAutorun.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryUSBDevices.AutoSize = true;
			this.cbRegistryUSBDevices.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryUSBDevices.Location = new System.Drawing.Point(241, 165);
			this.cbRegistryUSBDevices.Name = "cbRegistryUSBDevices";
			this.cbRegistryUSBDevices.Size = new System.Drawing.Size(89, 19);
			this.cbRegistryUSBDevices.TabIndex = 170;
			this.cbRegistryUSBDevices.Text = "«USB» key";
			this.cbRegistryUSBDevices.UseVisualStyleBackColor = true;
			this.cbRegistryUSBDevices.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.cbRegistryWindowsFirewall.AutoSize = true;
			this.cbRegistryWindowsFirewall.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.cbRegistryWindowsFirewall.Location = new System.Drawing.Point(19, 211);
			this.cbRegistryWindowsFirewall.Name = "cbRegistryWindowsFirewall";
			this.cbRegistryWindowsFirewall.Size = new System.Drawing.Size(121, 19);
			this.cbRegistryWindowsFirewall.TabIndex = 140;
			this.cbRegistryWindowsFirewall.Text = "«Firewall» key";
			this.cbRegistryWindowsFirewall.UseVisualStyleBackColor = true;
			this.cbRegistryWindowsFirewall.CheckedChanged += this.cbRegistry_CheckedChanged;
			this.helpIcon2.Image = (System.Drawing.Image)resources.GetObject("helpIcon2.Image");
			this.helpIcon2.Location = new System.Drawing.Point(386, 93);
			this.helpIcon2.Name = "helpIcon2";
			this.helpIcon2.Size = new System.Drawing.Size(16, 16);
			this.helpIcon2.TabIndex = 85;
			this.helpIcon2.TabStop = false;
			this.helpIcon2.ToolTipText = resources.GetString("helpIcon2.ToolTipText");
			this.helpIcon1.Image = (System.Drawing.Image)resources.GetObject("helpIcon1.Image");
			this.helpIcon1.Location = new System.Drawing.Point(371, 70);
			this.helpIcon1.Name = "helpIcon1";
			this.helpIcon1.Size = new System.Drawing.Size(16, 16);
			this.helpIcon1.TabIndex = 75;
			this.helpIcon1.TabStop = false;
			this.helpIcon1.ToolTipText = resources.GetString("helpIcon1.ToolTipText");
			this.horizLine2.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.horizLine2.Location = new System.Drawing.Point(78, 120);
			this.horizLine2.Name = "horizLine2";
			this.horizLine2.Size = new System.Drawing.Size(334, 13);
			this.horizLine2.TabIndex = 105;
			this.horizLine2.TabStop = false;
			this.label3.AutoSize = true;
			this.label3.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.label3.Location = new System.Drawing.Point(-3, 119);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(142, 15);
			this.label3.TabIndex = 100;
			this.label3.Text = "Registry data settings:";
			this.label1.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.label1.Location = new System.Drawing.Point(-3, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(333, 21);
			this.label1.TabIndex = 0;
			this.label1.Text = "Audit data retrieved by File Server Change Reporter, File Server Resource Scanner and IT Risk Assessment Tool:";
			this.horizLine1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.horizLine1.Location = new System.Drawing.Point(81, 261);
			this.horizLine1.Name = "horizLine1";
			this.horizLine1.Size = new System.Drawing.Size(331, 13);
			this.horizLine1.TabIndex = 215;
			this.horizLine1.TabStop = false;
			this.label2.AutoSize = true;
			this.label2.Font = new System.Drawing.Font("Segoe UI", 9f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 204);
			this.label2.Location = new System.Drawing.Point(-3, 261);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(156, 15);
			this.label2.TabIndex = 210;
			this.label2.Text = "Additional data settings:";
			this.helpIcon3.Image = (System.Drawing.Image)resources.GetObject("helpIcon3.Image");
			this.helpIcon3.Location = new System.Drawing.Point(190, 25);
			this.helpIcon3.Name = "helpIcon3";
			this.helpIcon3.Size = new System.Drawing.Size(16, 16);
			this.helpIcon3.TabIndex = 15;
			this.helpIcon3.TabStop = false;
			this.helpIcon3.ToolTipText = resources.GetString("helpIcon3.ToolTipText");
			base.Controls.Add(this.helpIcon3);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.horizLine1);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.horizLine2);
			base.Controls.Add(this.cbRegistryWindowsFirewall);
			base.Controls.Add(this.cbRegistryUSBDevices);
			base.Controls.Add(this.cbRegistryStartupAutorun);
			base.Controls.Add(this.cbRegistrySecurity);
			base.Controls.Add(this.cbRegistryRemoteDesktop);
			base.Controls.Add(this.cbRegistryPatches);
			base.Controls.Add(this.cbRegistryOSSecurity);
			base.Controls.Add(this.cbRegistryImportantServices);
			base.Controls.Add(this.cbRegistryGeneral);
			base.Controls.Add(this.cbRegistryFileSharing);
			base.Controls.Add(this.linkLabel1);
			base.Controls.Add(this.helpIcon2);
			base.Controls.Add(this.helpIcon1);
			base.Controls.Add(this.cbDNSResources);
			base.Controls.Add(this.cbDNSConfiguration);
			base.Controls.Add(this.cbScheduledTasks);
			base.Controls.Add(this.cbHardware);
			base.Controls.Add(this.cbServices);
			base.Controls.Add(this.cbSoftware);
			base.Controls.Add(this.cbGeneral);
			base.Controls.Add(this.cbLocalUserGroups);
			base.Name = "ServerConfigSettingsUserControl";
			base.Size = new System.Drawing.Size(412, 307);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private CheckBox cbDNSResources;
		private CheckBox cbDNSConfiguration;
		private CheckBox cbScheduledTasks;
		private CheckBox cbHardware;
		private CheckBox cbServices;
		private CheckBox cbSoftware;
		private CheckBox cbGeneral;
		private CheckBox cbLocalUserGroups;
		/// <summary>
		/// Stays null in this class, which the Dispose check relies on.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private HelpIcon helpIcon1;
		private HelpIcon helpIcon2;
		private CheckBox cbRegistryFileSharing;
		private CheckBox cbRegistryGeneral;
		private CheckBox cbRegistryImportantServices;
		private CheckBox cbRegistryOSSecurity;
		private CheckBox cbRegistryPatches;
		private CheckBox cbRegistryRemoteDesktop;
		private CheckBox cbRegistrySecurity;
		private CheckBox cbRegistryStartupAutorun;
		private CheckBox cbRegistryUSBDevices;
		private CheckBox cbRegistryWindowsFirewall;
		private LinkLabel linkLabel1;
		private Label label1;

		private HorizLine horizLine1;

		private Label label2;

		private HorizLine horizLine2;

		private Label label3;

		private HelpIcon helpIcon3;
	}
}
