/*
 * Edits a CTaskInfo through a settings dialog: the constructor copies its values into the
 * controls, the user edits the server list, save folder, history, agent and SMTP options, and
 * Apply writes them back and registers the scheduled task. Apply runs through applyButton_Click,
 * ValidateInput, SaveSettings, an AuditSettingsForm confirmation and ScheduleTask, which asks for
 * credentials before calling CScheduledTaskMaster. SetControlsEnabled and DisableScheduleOptions
 * share the isLocked flag, so options locked once stay disabled whenever the enable box is
 * toggled. Several handlers check AppStartup.IsFullVersion and either enable the history and agent
 * options or lock them with a warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using SCMLib;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using EllaVanLib.Controls;

public sealed class TaskSettingsForm : Form {
	private Button applyButton;
	private Button cancelButton;
	private Button advancedButton;
	private CheckBox enableCheckBox;
	private Label smtpUserLabel;
	private TextBox adminAddressesTextBox;
	private TextBox smtpServerTextBox;
	private TextBox savePathTextBox;
	private Label savePathLabel;
	private MaskedTextBox smtpUserTextBox;
	private Label smtpServerLabel;
	private Label portLabel;
	private TextBox portTextBox;
	private HLine separatorLine;
	private Label smtpSettingsLabel;
	private Label schedulerLabel;
	private Label titleLabel;
	private Label licenseLabel;
	private PictureBox logoPictureBox;
	private Button browseButton;
	private LinkLabel siteLinkLabel;
	private Label adminAddressesLabel;
	private CheckBox saveHistoryCheckBox;
	private TextBox monthsTextBox;
	private Label monthsLabel;
	private LinkLabel buyLinkLabel;
	private Label salesLabel;
	private Button verifyMailButton;
	private Label visitSiteLabel;
	private Button importButton;
	private Button removeButton;
	private Button addButton;
	private ListView serverListView;
	private ColumnHeader serverColumnHeader;
	private Label serverListLabel;
	private Button databaseButton;
	private Label databaseLabel;
	private Button auditSettingsButton;
	private Label auditSettingsLabel;
	private HelpIcon agentsHelpIcon;
	private CheckBox useAgentsCheckBox;
	private IContainer components = null;
	/// <summary>
	/// The task being edited; the constructor fills the controls from it and SaveSettings writes
	/// the control values back into the same object.
	/// </summary>
	private CTaskInfo taskInfo;
    /// <summary>
    /// Default file name for the import/export dialog; ImportExportList replaces it, and
    /// listFolder, with the last chosen file so the next dialog opens there.
    /// </summary>
    private string listFileName = StringResolver.ResolveString(-1268148610);
    private string listFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
    /// <summary>
    /// Indicates whether the schedule options were disabled
    /// </summary>
    public bool isLocked = false;

    /// <summary>
    /// Set to true by SetControlsEnabled when taskInfo.mi equals default(Mon_Info);
    /// auditSettingsButton_Click also reassigns it after the audit dialog closes.
    /// </summary>
    public bool infoUnavailable = false;

	/// <summary>
	/// Constructor for GUI
	/// </summary>
    public TaskSettingsForm(CTaskInfo info) {
		//
		// Required for Windows Form Designer support
		//
		InitializeComponent();

		//
		// Adding 'About...' menu item
		//
        About.AppendSystemMenu(this.Handle.ToInt32());
		InitButtonActions();

        // taskInfo must be assigned before enableCheckBox.Checked is set, because that assignment
        // can raise CheckedChanged, and SetControlsEnabled reads taskInfo.mi.
        taskInfo = info;
        enableCheckBox.Checked = taskInfo.bTaskScheduled;
        for (int i = 0; i < taskInfo.ServerList.Count; i++)
            serverListView.Items.Add(taskInfo.ServerList[i] as string);

        savePathTextBox.Text = taskInfo.strLocalSavePath;
        smtpServerTextBox.Text = taskInfo.strSmtpServer;
        smtpUserTextBox.Text = taskInfo.strSmtpUser;
        portTextBox.Text = taskInfo.nSmtpPort.ToString();

        // In the full version the stored history and agent values are loaded and the sales and
        // site labels are hidden. Otherwise saveHistoryCheckBox keeps its designer state, and its
        // handler never runs here.
        if (AppStartup.IsFullVersion) {
            saveHistoryCheckBox.Checked = taskInfo.bSaveHistory;
			monthsTextBox.Text = taskInfo.iMonthsToSave.ToString();
            siteLinkLabel.Visible = false;
            buyLinkLabel.Visible = false;
            salesLabel.Visible = false;
            visitSiteLabel.Visible = false;
            useAgentsCheckBox.Checked = taskInfo.bUseAgents;
        }

        string[] values = (string[]) taskInfo.lstAdminAddrs.ToArray(typeof(string));
        // serverSeparator is the same string that ParseAddresses later splits on, so the joined
        // text round-trips back into a list.
        adminAddressesTextBox.Text = String.Join(serverSeparator, values);


		// Runs again after all values are loaded so that the enabled state, including the months
		// box and the isLocked options, matches the loaded enable flag.
		SetControlsEnabled(enableCheckBox.Checked);

		((rcb)separatorLine).TabStop = false; // can be alternatively done in visual designer

        TopMost = info.bTopmost;

		agentsHelpIcon.ToolTipText = ResourceEx.STR_AGENTS_TOOLTIP;

        logoPictureBox.Image = (Image)MessageStrings.AppIcon().ToBitmap();
	}
	/// <summary>
	/// Separator for admin's email addresses when they are showed in TextBox
	/// </summary>
    public static string serverSeparator = CmdLineParser.SEPARATOR + StringResolver.ResolveString(-1268138936);
    /// <summary>
    /// Default monitor mode
    /// </summary>
    public static MonitorMode defaultMode = MonitorMode.F;

	/// <summary>
	/// Standard designer dispose: the components container is released only on an explicit dispose,
	/// then the base form cleans up.
	/// </summary>
	protected override void Dispose( bool disposing ) {
		if( disposing ) {
			if(components != null)
				components.Dispose();
		}
		base.Dispose( disposing );
	}

	#region Windows Form Designer generated code
    /// <summary>
    /// Designer-built layout. The inline handlers here carry logic: the history and agents
    /// checkboxes lock the options in the trial version, and the verify button passes the raw SMTP
    /// field text to VerifyMail.
    /// </summary>
    private void InitializeComponent() {
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TaskSettingsForm));
		this.applyButton = new System.Windows.Forms.Button();
		this.cancelButton = new System.Windows.Forms.Button();
		this.advancedButton = new System.Windows.Forms.Button();
		this.enableCheckBox = new System.Windows.Forms.CheckBox();
		this.smtpUserLabel = new System.Windows.Forms.Label();
		this.adminAddressesTextBox = new System.Windows.Forms.TextBox();
		this.smtpServerTextBox = new System.Windows.Forms.TextBox();
		this.savePathLabel = new System.Windows.Forms.Label();
		this.smtpUserTextBox = new System.Windows.Forms.MaskedTextBox();
		this.smtpServerLabel = new System.Windows.Forms.Label();
		this.portLabel = new System.Windows.Forms.Label();
		this.smtpSettingsLabel = new System.Windows.Forms.Label();
		this.schedulerLabel = new System.Windows.Forms.Label();
		this.titleLabel = new System.Windows.Forms.Label();
		this.licenseLabel = new System.Windows.Forms.Label();
		this.logoPictureBox = new System.Windows.Forms.PictureBox();
		this.savePathTextBox = new System.Windows.Forms.TextBox();
		this.browseButton = new System.Windows.Forms.Button();
		this.siteLinkLabel = new System.Windows.Forms.LinkLabel();
		this.adminAddressesLabel = new System.Windows.Forms.Label();
		this.saveHistoryCheckBox = new System.Windows.Forms.CheckBox();
		this.monthsTextBox = new System.Windows.Forms.TextBox();
		this.monthsLabel = new System.Windows.Forms.Label();
		this.buyLinkLabel = new System.Windows.Forms.LinkLabel();
		this.salesLabel = new System.Windows.Forms.Label();
		this.verifyMailButton = new System.Windows.Forms.Button();
		this.visitSiteLabel = new System.Windows.Forms.Label();
		this.portTextBox = new System.Windows.Forms.TextBox();
		this.importButton = new System.Windows.Forms.Button();
		this.removeButton = new System.Windows.Forms.Button();
		this.addButton = new System.Windows.Forms.Button();
		this.serverListView = new System.Windows.Forms.ListView();
		this.serverColumnHeader = new System.Windows.Forms.ColumnHeader();
		this.serverListLabel = new System.Windows.Forms.Label();
		this.databaseButton = new System.Windows.Forms.Button();
		this.databaseLabel = new System.Windows.Forms.Label();
		this.auditSettingsButton = new System.Windows.Forms.Button();
		this.auditSettingsLabel = new System.Windows.Forms.Label();
		this.separatorLine = new EllaVanLib.HLine();
		this.agentsHelpIcon = new EllaVanLib.Controls.HelpIcon();
		this.useAgentsCheckBox = new System.Windows.Forms.CheckBox();
		((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
		this.SuspendLayout();
		// 
		// applyButton
		// 
		this.applyButton.Location = new System.Drawing.Point(173, 547);
		this.applyButton.Name = StringResolver.ResolveString(-1268148085);
		this.applyButton.Size = new System.Drawing.Size(75, 23);
		this.applyButton.TabIndex = 32;
		this.applyButton.Text = StringResolver.ResolveString(-1268148041);
		this.applyButton.UseVisualStyleBackColor = true;
        this.applyButton.Click += new System.EventHandler(this.applyButton_Click);
		// 
		// cancelButton
		// 
		this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		this.cancelButton.Location = new System.Drawing.Point(254, 547);
		this.cancelButton.Name = StringResolver.ResolveString(-1268143020);
		this.cancelButton.Size = new System.Drawing.Size(75, 23);
		this.cancelButton.TabIndex = 33;
		this.cancelButton.Text = StringResolver.ResolveString(-1268148062);
		this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
		// 
		// advancedButton
		// 
		this.advancedButton.Location = new System.Drawing.Point(254, 422);
		this.advancedButton.Name = StringResolver.ResolveString(-1268148050);
		this.advancedButton.Size = new System.Drawing.Size(75, 23);
		this.advancedButton.TabIndex = 20;
		this.advancedButton.Text = StringResolver.ResolveString(-1268147903);
		this.advancedButton.UseVisualStyleBackColor = true;
		this.advancedButton.Click += delegate (object sender, EventArgs e) {
			bool bl = CScheduledTaskMaster.ShowPages();
			if (bl == false)
				MessageBox.Show(MessageStrings.ScheduledTaskAccessRequired(), MessageStrings.MessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
		};
		// 
		// enableCheckBox
		// 
		this.enableCheckBox.AutoSize = true;
		this.enableCheckBox.Location = new System.Drawing.Point(12, 55);
		this.enableCheckBox.Name = StringResolver.ResolveString(-1268147856);
		this.enableCheckBox.Size = new System.Drawing.Size(247, 17);
		this.enableCheckBox.TabIndex = 1;
		this.enableCheckBox.Text = StringResolver.ResolveString(-1268147872);
		this.enableCheckBox.UseVisualStyleBackColor = true;
        this.enableCheckBox.CheckedChanged += new System.EventHandler(this.enableCheckBox_CheckedChanged);
		// 
		// smtpUserLabel
		// 
		this.smtpUserLabel.AutoSize = true;
		this.smtpUserLabel.Location = new System.Drawing.Point(25, 523);
		this.smtpUserLabel.Name = StringResolver.ResolveString(-1268147916);
		this.smtpUserLabel.Size = new System.Drawing.Size(73, 13);
		this.smtpUserLabel.TabIndex = 29;
		this.smtpUserLabel.Text = StringResolver.ResolveString(-1268147934);
		// 
		// adminAddressesTextBox
		// 
		this.adminAddressesTextBox.Location = new System.Drawing.Point(164, 468);
		this.adminAddressesTextBox.Name = StringResolver.ResolveString(-1268147751);
		this.adminAddressesTextBox.Size = new System.Drawing.Size(165, 20);
		this.adminAddressesTextBox.TabIndex = 24;
		// 
		// smtpServerTextBox
		// 
		this.smtpServerTextBox.Location = new System.Drawing.Point(107, 494);
		this.smtpServerTextBox.Name = StringResolver.ResolveString(-1268147765);
		this.smtpServerTextBox.Size = new System.Drawing.Size(127, 20);
		this.smtpServerTextBox.TabIndex = 26;
		// 
		// savePathLabel
		// 
		this.savePathLabel.AutoSize = true;
		this.savePathLabel.Location = new System.Drawing.Point(27, 286);
		this.savePathLabel.Name = StringResolver.ResolveString(-1268143081);
		this.savePathLabel.Size = new System.Drawing.Size(71, 13);
		this.savePathLabel.TabIndex = 7;
		this.savePathLabel.Text = StringResolver.ResolveString(-1268147722);
		// 
		// smtpUserTextBox
		// 
		this.smtpUserTextBox.Location = new System.Drawing.Point(107, 520);
		this.smtpUserTextBox.Name = StringResolver.ResolveString(-1268147732);
		this.smtpUserTextBox.Size = new System.Drawing.Size(141, 20);
		this.smtpUserTextBox.TabIndex = 30;
		// 
		// smtpServerLabel
		// 
		this.smtpServerLabel.AutoSize = true;
		this.smtpServerLabel.Location = new System.Drawing.Point(25, 497);
		this.smtpServerLabel.Name = StringResolver.ResolveString(-1268144024);
		this.smtpServerLabel.Size = new System.Drawing.Size(74, 13);
		this.smtpServerLabel.TabIndex = 25;
		this.smtpServerLabel.Text = StringResolver.ResolveString(-1268147809);
		// 
		// portLabel
		// 
		this.portLabel.AutoSize = true;
		this.portLabel.Location = new System.Drawing.Point(240, 497);
		this.portLabel.Name = StringResolver.ResolveString(-1268142154);
		this.portLabel.Size = new System.Drawing.Size(29, 13);
		this.portLabel.TabIndex = 27;
		this.portLabel.Text = StringResolver.ResolveString(-1268147789);
		// 
		// smtpSettingsLabel
		// 
		this.smtpSettingsLabel.AutoSize = true;
		this.smtpSettingsLabel.Location = new System.Drawing.Point(16, 450);
		this.smtpSettingsLabel.Name = StringResolver.ResolveString(-1268141195);
		this.smtpSettingsLabel.Size = new System.Drawing.Size(140, 13);
		this.smtpSettingsLabel.TabIndex = 21;
		this.smtpSettingsLabel.Text = StringResolver.ResolveString(-1268147778);
		// 
		// schedulerLabel
		// 
		this.schedulerLabel.AutoSize = true;
		this.schedulerLabel.Location = new System.Drawing.Point(27, 427);
		this.schedulerLabel.Name = StringResolver.ResolveString(-1268144056);
		this.schedulerLabel.Size = new System.Drawing.Size(127, 13);
		this.schedulerLabel.TabIndex = 19;
		this.schedulerLabel.Text = StringResolver.ResolveString(-1268147643);
		// 
		// titleLabel
		// 
		this.titleLabel.Location = new System.Drawing.Point(50, 14);
		this.titleLabel.Name = StringResolver.ResolveString(-1268141529);
		this.titleLabel.Size = new System.Drawing.Size(283, 35);
		this.titleLabel.TabIndex = 0;
		this.titleLabel.Tag = string.Empty;
		this.titleLabel.Text = StringResolver.ResolveString(-1268147611);
		// 
		// licenseLabel
		// 
		this.licenseLabel.AutoSize = true;
		this.licenseLabel.Location = new System.Drawing.Point(10, 615);
		this.licenseLabel.Name = StringResolver.ResolveString(-1268141160);
        this.licenseLabel.Size = new System.Drawing.Size(188, 13);
		this.licenseLabel.TabIndex = 38;
		this.licenseLabel.Text = StringResolver.ResolveString(-1268147508);
		// 
		// logoPictureBox
		// 
		this.logoPictureBox.BackColor = System.Drawing.SystemColors.Control;
		this.logoPictureBox.Location = new System.Drawing.Point(12, 12);
		this.logoPictureBox.Name = StringResolver.ResolveString(-1268141378);
		this.logoPictureBox.Size = new System.Drawing.Size(32, 32);
		this.logoPictureBox.TabIndex = 31;
		this.logoPictureBox.TabStop = false;
		// 
		// savePathTextBox
		// 
		this.savePathTextBox.Location = new System.Drawing.Point(110, 283);
		this.savePathTextBox.Name = StringResolver.ResolveString(-1268147559);
		this.savePathTextBox.Size = new System.Drawing.Size(186, 20);
		this.savePathTextBox.TabIndex = 8;
		// 
		// browseButton
		// 
		this.browseButton.Location = new System.Drawing.Point(304, 281);
		this.browseButton.Name = StringResolver.ResolveString(-1268147578);
		this.browseButton.Size = new System.Drawing.Size(25, 23);
		this.browseButton.TabIndex = 9;
		this.browseButton.Text = StringResolver.ResolveString(-1268147529);
		this.browseButton.UseVisualStyleBackColor = true;
        this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
		// 
		// siteLinkLabel
		// 
		this.siteLinkLabel.AutoSize = true;
		this.siteLinkLabel.Location = new System.Drawing.Point(118, 596);
		this.siteLinkLabel.Name = StringResolver.ResolveString(-1268143956);
		this.siteLinkLabel.Size = new System.Drawing.Size(90, 13);
		this.siteLinkLabel.TabIndex = 37;
		this.siteLinkLabel.TabStop = true;
		this.siteLinkLabel.Text = StringResolver.ResolveString(-1268147552);
		this.siteLinkLabel.Click += delegate (object sender, System.EventArgs e) {
			this.siteLinkLabel.LinkVisited = true;
			try {
				System.Diagnostics.Process.Start(StringResolver.ResolveString(-1268142222));
			}
			catch(Exception) { }
		};
		// 
		// adminAddressesLabel
		// 
		this.adminAddressesLabel.AutoSize = true;
		this.adminAddressesLabel.Location = new System.Drawing.Point(25, 471);
		this.adminAddressesLabel.Name = StringResolver.ResolveString(-1268142627);
		this.adminAddressesLabel.Size = new System.Drawing.Size(114, 13);
		this.adminAddressesLabel.TabIndex = 23;
		this.adminAddressesLabel.Text = StringResolver.ResolveString(-1268147370);
		// 
		// saveHistoryCheckBox
		// 
		this.saveHistoryCheckBox.AutoSize = true;
		this.saveHistoryCheckBox.Location = new System.Drawing.Point(30, 313);
		this.saveHistoryCheckBox.Name = StringResolver.ResolveString(-1268147337);
		this.saveHistoryCheckBox.Size = new System.Drawing.Size(169, 17);
		this.saveHistoryCheckBox.TabIndex = 10;
		this.saveHistoryCheckBox.Text = StringResolver.ResolveString(-1268147355);
		this.saveHistoryCheckBox.UseVisualStyleBackColor = true;
		this.saveHistoryCheckBox.CheckedChanged += delegate (object sender, System.EventArgs e) {
			if ( AppStartup.IsFullVersion == true )
			{
				if ((saveHistoryCheckBox.Checked == true) && (saveHistoryCheckBox.Enabled==true))	monthsTextBox.Enabled = true;
				else monthsTextBox.Enabled = false;
				return;
			}
			else
			{
				if (saveHistoryCheckBox.Enabled == true)
				{
					string message = MessageStrings.FullVersionRequired();
					DisableScheduleOptions();
					MessageBox.Show(message, MessageStrings.MessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		};
		// 
		// monthsTextBox
		// 
		this.monthsTextBox.Enabled = false;
		this.monthsTextBox.Location = new System.Drawing.Point(204, 311);
		this.monthsTextBox.Name = StringResolver.ResolveString(-1268147446);
		this.monthsTextBox.Size = new System.Drawing.Size(35, 20);
		this.monthsTextBox.TabIndex = 11;
		this.monthsTextBox.Text = StringResolver.ResolveString(-1268147397);
		// 
		// monthsLabel
		// 
		this.monthsLabel.AutoSize = true;
		this.monthsLabel.Location = new System.Drawing.Point(245, 314);
		this.monthsLabel.Name = StringResolver.ResolveString(-1268147422);
		this.monthsLabel.Size = new System.Drawing.Size(47, 13);
		this.monthsLabel.TabIndex = 12;
		this.monthsLabel.Text = StringResolver.ResolveString(-1268147247);
		// 
		// buyLinkLabel
		// 
		this.buyLinkLabel.AutoSize = true;
		this.buyLinkLabel.Location = new System.Drawing.Point(206, 579);
		this.buyLinkLabel.Name = StringResolver.ResolveString(-1268142610);
		this.buyLinkLabel.Size = new System.Drawing.Size(86, 13);
		this.buyLinkLabel.TabIndex = 35;
		this.buyLinkLabel.TabStop = true;
		this.buyLinkLabel.Text = StringResolver.ResolveString(-1268142828);
		this.buyLinkLabel.Click += new System.EventHandler(this.buyLinkLabel_Click);
		// 
		// salesLabel
		// 
		this.salesLabel.AutoSize = true;
		this.salesLabel.Location = new System.Drawing.Point(9, 579);
		this.salesLabel.Name = StringResolver.ResolveString(-1268147234);
		this.salesLabel.Size = new System.Drawing.Size(198, 13);
		this.salesLabel.TabIndex = 34;
		this.salesLabel.Text = StringResolver.ResolveString(-1268147252);
		// 
		// verifyMailButton
		// 
		this.verifyMailButton.Location = new System.Drawing.Point(254, 518);
		this.verifyMailButton.Name = StringResolver.ResolveString(-1268147299);
		this.verifyMailButton.Size = new System.Drawing.Size(75, 23);
		this.verifyMailButton.TabIndex = 31;
		this.verifyMailButton.Text = StringResolver.ResolveString(-1268147315);
		this.verifyMailButton.UseVisualStyleBackColor = true;
		this.verifyMailButton.Click +=delegate (object sender, System.EventArgs e) {
			string emailTo = this.adminAddressesTextBox.Text;
			string smtpServer;
			smtpServer = this.smtpServerTextBox.Text;
			VerifyMail.MailVerify(emailTo, smtpServer, portTextBox.Text, this.smtpUserTextBox.Text, AppStartup.ProductCode);
		};
		// 
		// visitSiteLabel
		// 
		this.visitSiteLabel.AutoSize = true;
		this.visitSiteLabel.Location = new System.Drawing.Point(10, 596);
		this.visitSiteLabel.Name = StringResolver.ResolveString(-1268147269);
		this.visitSiteLabel.Size = new System.Drawing.Size(108, 13);
		this.visitSiteLabel.TabIndex = 36;
		this.visitSiteLabel.Text = StringResolver.ResolveString(-1268147287);
		// 
		// portTextBox
		// 
		this.portTextBox.Location = new System.Drawing.Point(275, 494);
		this.portTextBox.Name = StringResolver.ResolveString(-1268149179);
		this.portTextBox.Size = new System.Drawing.Size(54, 20);
		this.portTextBox.TabIndex = 28;
		this.portTextBox.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.portTextBox_KeyPress);
		// 
		// importButton
		// 
		this.importButton.Location = new System.Drawing.Point(256, 154);
		this.importButton.Name = StringResolver.ResolveString(-1268149131);
		this.importButton.Size = new System.Drawing.Size(75, 23);
		this.importButton.TabIndex = 6;
		this.importButton.Text = StringResolver.ResolveString(-1268149137);
		this.importButton.UseVisualStyleBackColor = true;
		this.importButton.Click += delegate (object sender, System.EventArgs e) {
			ImportExportList(true);
		};
		// 
		// removeButton
		// 
		this.removeButton.Location = new System.Drawing.Point(256, 125);
		this.removeButton.Name = StringResolver.ResolveString(-1268149218);
		this.removeButton.Size = new System.Drawing.Size(75, 23);
		this.removeButton.TabIndex = 5;
		this.removeButton.Text = StringResolver.ResolveString(-1268149192);
		this.removeButton.UseVisualStyleBackColor = true;
		this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
		// 
		// addButton
		// 
		this.addButton.Location = new System.Drawing.Point(256, 96);
		this.addButton.Name = StringResolver.ResolveString(-1268149210);
		this.addButton.Size = new System.Drawing.Size(75, 23);
		this.addButton.TabIndex = 4;
		this.addButton.Text = StringResolver.ResolveString(-1268149025);
		this.addButton.UseVisualStyleBackColor = true;
		this.addButton.Click += new System.EventHandler(this.addButton_Click);
		// 
		// serverListView
		// 
		this.serverListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
        this.serverColumnHeader});
		this.serverListView.FullRowSelect = true;
		this.serverListView.GridLines = true;
		this.serverListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
		this.serverListView.HideSelection = false;
		this.serverListView.LabelEdit = true;
		this.serverListView.Location = new System.Drawing.Point(30, 96);
		this.serverListView.MultiSelect = false;
		this.serverListView.Name = StringResolver.ResolveString(-1268149048);
		this.serverListView.ShowGroups = false;
		this.serverListView.Size = new System.Drawing.Size(219, 181);
		this.serverListView.TabIndex = 3;
		this.serverListView.UseCompatibleStateImageBehavior = false;
		this.serverListView.View = System.Windows.Forms.View.Details;
        this.serverListView.AfterLabelEdit += new System.Windows.Forms.LabelEditEventHandler(this.serverListView_AfterLabelEdit);
		// 
		// serverColumnHeader
		// 
		this.serverColumnHeader.Text = StringResolver.ResolveString(-1268148995);
		this.serverColumnHeader.Width = 198;
		// 
		// serverListLabel
		// 
		this.serverListLabel.AutoSize = true;
		this.serverListLabel.Location = new System.Drawing.Point(27, 80);
		this.serverListLabel.Name = StringResolver.ResolveString(-1268141231);
		this.serverListLabel.Size = new System.Drawing.Size(179, 13);
		this.serverListLabel.TabIndex = 2;
		this.serverListLabel.Text = StringResolver.ResolveString(-1268149009);
		// 
		// databaseButton
		// 
		this.databaseButton.Location = new System.Drawing.Point(254, 392);
		this.databaseButton.Name = StringResolver.ResolveString(-1268149061);
		this.databaseButton.Size = new System.Drawing.Size(75, 23);
		this.databaseButton.TabIndex = 18;
		this.databaseButton.Text = StringResolver.ResolveString(-1268143944);
		this.databaseButton.UseVisualStyleBackColor = true;
		this.databaseButton.Click += new System.EventHandler(this.databaseButton_Click);
		// 
		// databaseLabel
		// 
		this.databaseLabel.AutoSize = true;
		this.databaseLabel.Location = new System.Drawing.Point(27, 399);
		this.databaseLabel.Name = StringResolver.ResolveString(-1268149078);
		this.databaseLabel.Size = new System.Drawing.Size(158, 13);
		this.databaseLabel.TabIndex = 17;
		this.databaseLabel.Text = StringResolver.ResolveString(-1268148904);
		// 
		// auditSettingsButton
		// 
		this.auditSettingsButton.Location = new System.Drawing.Point(254, 362);
		this.auditSettingsButton.Name = StringResolver.ResolveString(-1268148865);
		this.auditSettingsButton.Size = new System.Drawing.Size(75, 23);
		this.auditSettingsButton.TabIndex = 16;
		this.auditSettingsButton.Text = StringResolver.ResolveString(-1268148972);
		this.auditSettingsButton.UseVisualStyleBackColor = true;
		this.auditSettingsButton.Click += new System.EventHandler(this.auditSettingsButton_Click);
		// 
		// auditSettingsLabel
		// 
		this.auditSettingsLabel.AutoSize = true;
		this.auditSettingsLabel.Location = new System.Drawing.Point(27, 367);
		this.auditSettingsLabel.Name = StringResolver.ResolveString(-1268148985);
		this.auditSettingsLabel.Size = new System.Drawing.Size(144, 13);
		this.auditSettingsLabel.TabIndex = 15;
		this.auditSettingsLabel.Text = StringResolver.ResolveString(-1268148931);
		// 
		// separatorLine
		// 
		this.separatorLine.Location = new System.Drawing.Point(154, 457);
		this.separatorLine.Name = StringResolver.ResolveString(-1268148770);
		this.separatorLine.Size = new System.Drawing.Size(155, 2);
		this.separatorLine.TabIndex = 22;
		this.separatorLine.Tag = string.Empty;
		// 
		// agentsHelpIcon
		// 
		this.agentsHelpIcon.Image = ((System.Drawing.Image)(resources.GetObject(StringResolver.ResolveString(-1268148751))));
		this.agentsHelpIcon.Location = new System.Drawing.Point(222, 340);
		this.agentsHelpIcon.Name = StringResolver.ResolveString(-1268148761);
		this.agentsHelpIcon.Size = new System.Drawing.Size(16, 16);
		this.agentsHelpIcon.TabIndex = 14;
		this.agentsHelpIcon.ToolTipText = resources.GetString(StringResolver.ResolveString(-1268148841));
		// 
		// useAgentsCheckBox
		// 
		this.useAgentsCheckBox.AutoSize = true;
		this.useAgentsCheckBox.Location = new System.Drawing.Point(30, 339);
		this.useAgentsCheckBox.Name = StringResolver.ResolveString(-1268148813);
		this.useAgentsCheckBox.Size = new System.Drawing.Size(191, 17);
		this.useAgentsCheckBox.TabIndex = 13;
		this.useAgentsCheckBox.Text = StringResolver.ResolveString(-1268148826);
		this.useAgentsCheckBox.UseVisualStyleBackColor = true;
		this.useAgentsCheckBox.CheckedChanged += delegate (object sender, System.EventArgs e) {
			if( AppStartup.IsFullVersion == false )
			{
				if (useAgentsCheckBox.Enabled == true)
				{
					string message;
					message = MessageStrings.FullVersionRequired();
					DisableScheduleOptions();
					MessageBox.Show(message, MessageStrings.MessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		};
		// 
		// TaskSettingsForm
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(344, 640);
		this.Controls.Add(this.useAgentsCheckBox);
		this.Controls.Add(this.agentsHelpIcon);
		this.Controls.Add(this.auditSettingsButton);
		this.Controls.Add(this.auditSettingsLabel);
		this.Controls.Add(this.databaseLabel);
		this.Controls.Add(this.databaseButton);
		this.Controls.Add(this.serverListLabel);
		this.Controls.Add(this.serverListView);
		this.Controls.Add(this.removeButton);
		this.Controls.Add(this.addButton);
		this.Controls.Add(this.importButton);
		this.Controls.Add(this.visitSiteLabel);
		this.Controls.Add(this.verifyMailButton);
		this.Controls.Add(this.salesLabel);
		this.Controls.Add(this.buyLinkLabel);
		this.Controls.Add(this.monthsLabel);
		this.Controls.Add(this.monthsTextBox);
		this.Controls.Add(this.saveHistoryCheckBox);
		this.Controls.Add(this.adminAddressesLabel);
		this.Controls.Add(this.siteLinkLabel);
		this.Controls.Add(this.browseButton);
		this.Controls.Add(this.logoPictureBox);
		this.Controls.Add(this.licenseLabel);
		this.Controls.Add(this.titleLabel);
		this.Controls.Add(this.savePathTextBox);
		this.Controls.Add(this.savePathLabel);
		this.Controls.Add(this.enableCheckBox);
		this.Controls.Add(this.schedulerLabel);
		this.Controls.Add(this.applyButton);
		this.Controls.Add(this.smtpSettingsLabel);
		this.Controls.Add(this.cancelButton);
		this.Controls.Add(this.separatorLine);
		this.Controls.Add(this.advancedButton);
		this.Controls.Add(this.portTextBox);
		this.Controls.Add(this.smtpUserTextBox);
		this.Controls.Add(this.portLabel);
		this.Controls.Add(this.smtpServerLabel);
		this.Controls.Add(this.smtpUserLabel);
		this.Controls.Add(this.adminAddressesTextBox);
		this.Controls.Add(this.smtpServerTextBox);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringResolver.ResolveString(-1268141483))));
		this.MaximizeBox = false;
		this.Name = StringResolver.ResolveString(-1268148624);
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Tag = string.Empty;
		this.Text = StringResolver.ResolveString(-1268138901);
        this.Shown += new System.EventHandler(this.TaskSettingsForm_Shown);
		((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
		this.ResumeLayout(false);
		this.PerformLayout();

	}
	#endregion

    private void InitButtonActions() {
		// Enter triggers Apply and Esc triggers Cancel; cancelButton also carries
		// DialogResult.Cancel.
		AcceptButton = applyButton;
		CancelButton = cancelButton;
	}

    /// <summary>
    /// Enables or disables the controls depending on the value of the 'Enable' check box
    /// </summary>
    /// <param name="state"></param>
    protected void SetControlsEnabled(bool state) {
        // Disables or enables every top-level control first. The lines after it then re-enable
        // those that must stay usable while scheduling is off: the enable box itself, the
        // branding, the sales links and the Apply/Cancel buttons.
        foreach (Control control in this.Controls) {
            control.Enabled = state;
        }
        enableCheckBox.Enabled = true;
        titleLabel.Enabled = true;
        logoPictureBox.Enabled = true;
        applyButton.Enabled = true;
        cancelButton.Enabled = true;
        salesLabel.Enabled = true;
        buyLinkLabel.Enabled = true;
        visitSiteLabel.Enabled = true;
        siteLinkLabel.Enabled = true;
        licenseLabel.Enabled = true;
        // When locked, the database, history and agent options stay disabled even if state is
        // true, because DisableScheduleOptions runs again on every call.
        if(isLocked==true) DisableScheduleOptions();
        else
        {
            databaseButton.Enabled = state;
            databaseLabel.Enabled = state;
        }
		// The months box is usable only when history saving is checked and the form is enabled;
		// with either false it is disabled.
		if ( (saveHistoryCheckBox.Checked == true) && (state == true) )	monthsTextBox.Enabled = true;
		else monthsTextBox.Enabled = false;
        if ( taskInfo.mi == default(Mon_Info) ) infoUnavailable = true;
    }

	#region Handlers
	private void enableCheckBox_CheckedChanged(object sender, EventArgs e) {
		SetControlsEnabled(enableCheckBox.Checked);
	}

	private void cancelButton_Click(object sender, EventArgs e) {
        Trace.TraceInformation(StringResolver.ResolveString(-1268148712));
		Close();
	}
    #region emails array parse code
    /// <summary>
    /// Each character of serverSeparator acts as a delimiter on its own, and RemoveEmptyEntries
    /// drops the gaps between adjacent delimiters and at the ends of the text.
    /// </summary>
    private static ArrayList ParseAddresses(string text) {
		string[] strs=text.Split(serverSeparator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
		ArrayList list = new ArrayList(strs);
		return list;
	}
	#endregion

    private void applyButton_Click(object sender, EventArgs e) {
        // Input is validated only when scheduling is being enabled; turning the task off saves
        // without any field checks.
        if (!enableCheckBox.Checked || ValidateInput())
			SaveSettings();
	}

    private void SaveSettings() {
        Cursor cursor = Cursor.Current;
        Cursor.Current = Cursors.WaitCursor;

        taskInfo.bTaskScheduled = enableCheckBox.Checked;

        // Rebuilds the list from the view. Items are trimmed, empty items are skipped, duplicates
        // after trimming are kept once, and the result is sorted.
        taskInfo.ServerList.Clear();
        for (int i = 0; i < serverListView.Items.Count; i++)
        {
			if (string.IsNullOrEmpty(serverListView.Items[i].Text) == false && !(taskInfo.ServerList.Contains(serverListView.Items[i].Text.Trim()))) taskInfo.ServerList.Add(serverListView.Items[i].Text.Trim());
        }
		taskInfo.ServerList.Sort();

		taskInfo.strLocalSavePath = savePathTextBox.Text;
        taskInfo.lstAdminAddrs = ParseAddresses(adminAddressesTextBox.Text);
        taskInfo.strSmtpServer = smtpServerTextBox.Text;
        int port;
        // Text that does not parse as an Int32 leaves the previous port value unchanged;
        // iMonthsToSave below follows the same rule.
        if (Int32.TryParse(portTextBox.Text, out port)) taskInfo.nSmtpPort = port;
        taskInfo.strSmtpUser = smtpUserTextBox.Text;
        taskInfo.bUseAgents = useAgentsCheckBox.Checked;
		if (AppStartup.IsFullVersion)
        {
            taskInfo.bSaveHistory = saveHistoryCheckBox.Checked;
            int months;
            if (Int32.TryParse(monthsTextBox.Text, out months)) taskInfo.iMonthsToSave = months;
        }

		// By this point taskInfo already holds the new values. Cancel in the confirmation only
		// skips scheduling and closing.
		AuditSettingsForm w = new AuditSettingsForm(taskInfo, isLocked, taskInfo.ServerList, true);
        if (w.ConfirmSaveChanges()==DialogResult.Cancel) 
			return;
		else
        {
            ScheduleTask();
			Cursor.Current = cursor;
        }
	}

    private void ScheduleTask() {
        // The credentials are used for both scheduler calls. If the dialog is not confirmed with
        // OK, nothing is scheduled and the settings form stays open.
        CredentialForm credentialForm = new CredentialForm(MessageStrings.TaskCredentialsCaption(), string.Empty);

        DialogResult dr = credentialForm.ShowDialog(this);
        if (dr == DialogResult.OK ) {

            bool bJobScheduled, bEnablingTaskStr;
            string strErrMsg = string.Empty;
            string strErrMsg2 = string.Empty;

            bEnablingTaskStr = CScheduledTaskMaster.SetScheduledTaskInfo( CmdLineParser.GenerateCmdLine( taskInfo ), taskInfo.bTaskScheduled, 
                                                                            credentialForm.ctrlUserName.Text, credentialForm.ctrlPasswd.Text, ref strErrMsg);
			// task for agents processing
            bJobScheduled = true;
			if( AppStartup.IsFullVersion )
			{
				int iActualStartInterval=60; // min			
				// Worked value: 1440 minutes in a day minus the 60-minute interval gives 1380,
				// passed with DateTime.Now as the start time.
				int iWaitForSyncStop = 1440 - iActualStartInterval;

				//process .Job file
				string strJobName = CScheduledTaskMaster.GetJobName() + StringResolver.ResolveString(-1268148682);
				// The job name is extended with a suffix and set before the second
				// SetScheduledTaskInfo call, which registers the agents-processing job.
				CScheduledTaskMaster.SetJobName( strJobName );
				bJobScheduled = CScheduledTaskMaster.SetScheduledTaskInfo(StringResolver.ResolveString(-1268138718), taskInfo.bTaskScheduled, 
					credentialForm.ctrlUserName.Text, credentialForm.ctrlPasswd.Text, DateTime.Now, iActualStartInterval, iWaitForSyncStop, ref strErrMsg2);
				System.Diagnostics.Trace.TraceWarning(StringResolver.ResolveString(-1268148523)+strErrMsg2);
			}

            if (bEnablingTaskStr && bJobScheduled) {
                string strMessage2 = string.Empty;
                // Both calls succeeded, but a non-empty strErrMsg from the main call produces a
                // warning that asks for a manual entry instead of the success message.
                if (strErrMsg.Length > 0) {
                    strMessage2 = string.Format(MessageStrings.ScheduledTaskManualEntry(),
                        strErrMsg);
                    MessageBox.Show(strMessage2, MessageStrings.CredentialsDialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else {
                    // The form is hidden before the information box, so only the message remains
                    // on screen until Close below.
                    Visible = false;
                    if ( taskInfo.bTaskScheduled ) {
                        strMessage2 = MessageStrings.ScheduledTaskScheduled();
                        MessageBox.Show(MessageStrings.ScheduledTaskScheduled(),
                                MessageStrings.MessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else {
                        strMessage2 = MessageStrings.ScheduledTaskUnscheduled();
                        MessageBox.Show(MessageStrings.ScheduledTaskUnscheduled(),
                                MessageStrings.MessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }      
                }
				
				System.Diagnostics.Trace.TraceInformation(strMessage2);
            }
            else {
                // If the main task succeeded, the failure came from the agents job, so its message
                // strErrMsg2 is reported; otherwise the main task's message is reported.
                string strError = string.Format(MessageStrings.ScheduledTaskFailed(), bEnablingTaskStr ? strErrMsg2 : strErrMsg);

                Trace.TraceError(strError);
                ShowError(strError);
            }
            // Reached after any scheduling attempt, successful or not, so the form closes in both
            // cases.
            Close();
        }
        credentialForm.Dispose();
    }

    private bool ValidateInput() {
		bool bl = false;

		// Checks run in a fixed order and stop at the first failure. Each failure shows one error
		// and focuses the offending field.
		if (serverListView.Items.Count == 0)
        {
            ShowError(MessageStrings.ServerRequired());
            serverListView.Focus();
        }
        else if (smtpServerTextBox.Text.Length == 0 || portTextBox.Text.Length == 0 || smtpUserTextBox.Text.Length == 0 || adminAddressesTextBox.Text.Length == 0)
        {
            ShowError(MessageStrings.SmtpSettingsRequired());
            // When both the server and port are empty, the port box gets focus because its Focus
            // call runs last.
            if (smtpServerTextBox.Text.Length == 0) smtpServerTextBox.Focus();
            if (portTextBox.Text.Length == 0) portTextBox.Focus();
        }
        else if (savePathTextBox.Text.Length == 0)
        {
            ShowError(MessageStrings.SaveFolderRequired());
            savePathTextBox.Focus();
        }
        else if (saveHistoryCheckBox.Checked && (monthsTextBox.Text.Length == 0))
        {
            ShowError(MessageStrings.MonthsRequired());
            monthsTextBox.Focus();
        }
        else bl = true;
		return bl;
	}

    private void ShowError(string scMsg) {
        DialogResult dr = MessageBox.Show(scMsg, MessageStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
	}

    private void siteLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
        try {
            Process.Start(StringResolver.ResolveString(-1268142222));
        }
        catch(Exception){}
	}

    private void TaskSettingsForm_Shown(object sender, EventArgs e) {
        this.Activate();
	}

    private void browseButton_Click(object sender, EventArgs e) {
        FolderBrowser folderBrowser = new FolderBrowser();
		folderBrowser.Title = StringResolver.ResolveString(-1268148535);
		folderBrowser.Flags = BrowseFlags.NewDialogStyle | BrowseFlags.EditBox | BrowseFlags.StatusText;
		DialogResult result = folderBrowser.ShowDialog(this);
		if( result == DialogResult.OK )	savePathTextBox.Text = folderBrowser.DirectoryPath;
	}

    private void buyLinkLabel_Click(object sender, EventArgs e) {
		this.buyLinkLabel.LinkVisited = true;
		try
		{
			System.Diagnostics.Process.Start(StringResolver.ResolveString(-1268142403));
		}
		catch(Exception) { }
	}

    /// <summary>
    /// After normal processing, a WM_SYSCOMMAND (0x112) whose WParam equals 0x307 opens the About
    /// box. Exceptions from message handling are swallowed.
    /// </summary>
    protected override void WndProc( ref System.Windows.Forms.Message m ) {
		try {
			base.WndProc( ref m );

			if( m.Msg == 0x112 && m.WParam.ToInt32() == 0x307 ) 
				About.Show();
		}
		catch ( Exception ) {
		}
	}

    private void portTextBox_KeyPress(object sender, KeyPressEventArgs e) {
		// Only digits and control keys such as Backspace are accepted; SaveSettings still uses
		// TryParse on the text.
		if( char.IsDigit(e.KeyChar) == false && char.IsControl(e.KeyChar) == false ) e.Handled = true;
	}

    private void exportButton_Click(object sender, EventArgs e) {
		ImportExportList(false);
	}

    /// <summary>
    /// One OpenFileDialog serves both directions. For export the existence checks are turned off so
    /// a new file name can be typed. The list file holds one server name per line in the system
    /// default encoding.
    /// </summary>
    private void ImportExportList(bool import) {
        try {
            OpenFileDialog ld = new OpenFileDialog();

            ld.Filter = StringResolver.ResolveString(-1268148586);
            ld.FileName = listFolder + StringResolver.ResolveString(-1268139072) + listFileName;

            if (import) {
                ld.CheckFileExists = true;
                ld.CheckPathExists = true;
                ld.Title = MessageStrings.ImportTitle();
            }
            else {
                ld.CheckFileExists = false;
                ld.CheckPathExists = false;
                ld.Title = MessageStrings.ExportTitle();
            }
            if (ld.ShowDialog() == DialogResult.OK) {
                listFileName = System.IO.Path.GetFileName(ld.FileName);
                listFolder = System.IO.Path.GetDirectoryName(ld.FileName);

                // Separator characters are trimmed from the end of the folder so that
                // concatenating folder, separator and file name at the next call does not double
                // them.
                listFolder = listFolder.TrimEnd(StringResolver.ResolveString(-1268139072).ToCharArray());

                if (import) {
                    // Import replaces the whole list. Every line becomes an item, including blank
                    // lines, which SaveSettings later skips.
                    serverListView.Items.Clear();

                    System.IO.StreamReader sr1 = new System.IO.StreamReader(ld.FileName, Encoding.Default);
                    string str1;
                    while ((str1 = sr1.ReadLine()) != null) {
                        serverListView.Items.Add(str1);
                    }
                    sr1.Close();
                }
                else {
                    if (!Directory.Exists(System.IO.Path.GetDirectoryName(ld.FileName)))
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ld.FileName));

                    // The export overwrites the file (append is false); a missing directory is
                    // created first.
                    System.IO.StreamWriter sw = new System.IO.StreamWriter(ld.FileName, false, Encoding.Default);
                    for (int i1 = 0; i1 < serverListView.Items.Count; i1++) {
                        string str2 = serverListView.Items[i1].Text;
                        sw.WriteLine(str2);
                    }
                    sw.Flush();
                    sw.Close();
                }


            }
        }
        catch (Exception ex) {
            Trace.TraceInformation(StringResolver.ResolveString(-1268148566) + ex.Message + ex.StackTrace);
            ShowError(ex.Message);
        }
    }

    private void removeButton_Click(object sender, EventArgs e) {
		try {
            if (serverListView.SelectedItems.Count == 0) return;
            int cur_i = serverListView.SelectedItems[0].Index;
            int next_i = -1;
            // Selection moves to the item that takes over the removed index, or to the new last
            // item when the last one is removed. Example: with 3 items, removing index 2 selects
            // index 1, and removing index 0 selects the former index 1, now at 0. A single item
            // leaves nothing selected.
            if (cur_i >= 0)
            {
                if (serverListView.Items.Count > 1)
                {
                    if (cur_i == serverListView.Items.Count - 1) next_i = serverListView.Items.Count - 2;
                    else next_i = cur_i;
                }       
                System.Diagnostics.Trace.TraceInformation(StringResolver.ResolveString(-1268148415) + serverListView.SelectedItems[0].Text);
			    serverListView.SelectedItems[0].Remove();
				serverListView.HideSelection=false;
				if (next_i > -1 )serverListView.Items[next_i].Selected = true;
			}
		}
        catch (Exception ex) {
            System.Diagnostics.Trace.TraceError(StringResolver.ResolveString(-1268148362) + ex.Message + ex.StackTrace);
		}
	}

    private void addButton_Click(object sender, EventArgs e) {
        try {
			serverListView.LabelEdit = true;
			// Adds an empty row and opens it for editing; serverListView_AfterLabelEdit then
			// rejects duplicate or empty names. If the edit is cancelled, the empty row stays and
			// SaveSettings skips it.
			serverListView.Items.Add(string.Empty);
			serverListView.Items[serverListView.Items.Count-1].BeginEdit();
		}
        catch (Exception ex) {
            System.Diagnostics.Trace.TraceError(StringResolver.ResolveString(-1268148456) + ex.Message + ex.StackTrace);
		}
	}

    private void serverListView_AfterLabelEdit(object sender, LabelEditEventArgs e) {
        try
		{
			// e.Label is null when the edit ended without a new text, so nothing is checked in
			// that case.
			if( e.Label != null )
			{
				bool bValid = false;
				// The comparison is case-insensitive and ignores surrounding spaces, so " Srv1"
				// and "srv1" count as the same server.
				string lbl = e.Label.ToLower().Trim();
				if( !string.IsNullOrEmpty(lbl) )
				{
					#region checking for double items
					foreach(ListViewItem i in serverListView.Items)
					{
						if( i.Index != e.Item && lbl == i.Text.ToLower().Trim() )
						{
							MessageBox.Show(MessageStrings.ItemExists(), MessageStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
							// bValid is set to true here when a duplicate is found, not when the
							// name is valid.
							bValid = true;
							break;
						}
					}
					#endregion
					if( bValid )
					{
						// A freshly added empty row is removed; an existing item keeps its old
						// text because the edit is cancelled.
						if( string.IsNullOrEmpty(serverListView.Items[e.Item].Text) ) serverListView.Items[e.Item].Remove();
						e.CancelEdit = true;
                        Trace.TraceInformation(StringResolver.ResolveString(-1268148423) + lbl);
					}
					else Trace.TraceInformation(StringResolver.ResolveString(-1268148276) + lbl);
				}
				else
				{
					MessageBox.Show(MessageStrings.EmptyItemName(), MessageStrings.ErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
					// An empty or whitespace-only name removes the item, whether it was new or
					// existing.
					serverListView.Items[e.Item].Remove();
					e.CancelEdit = true;
                    Trace.TraceInformation(StringResolver.ResolveString(-1268148423) + lbl);
				}
			}
		}
        catch (Exception ex) {
            Trace.TraceError(StringResolver.ResolveString(-1268148351) + ex.Message + ex.StackTrace);
		}
		finally
		{
			Cursor.Current = Cursors.Default;
		}
	}		
	#endregion

    public void DisableScheduleOptions() {
        // isLocked makes later SetControlsEnabled calls keep these controls off. Enabled is
        // cleared before Checked, so the CheckedChanged handlers see a disabled box and do not
        // show the warning again.
        isLocked = true;
		databaseLabel.Enabled = false;
		databaseButton.Enabled = false;
        saveHistoryCheckBox.Enabled = false;
        saveHistoryCheckBox.Checked = false;
        monthsLabel.Enabled = false;
        useAgentsCheckBox.Enabled = false;
        useAgentsCheckBox.Checked = false;
        agentsHelpIcon.Enabled = false;
    }

    void databaseButton_Click(object sender, EventArgs e) {
        if( AppStartup.IsFullVersion )
        {
            // Only the full version opens the database configuration; the trial version shows a
            // warning and locks the options.
            DB_Utils.ConfigureDB(StringResolver.ResolveString(-1268140392), AppStartup.ProductName, taskInfo.bTopmost, AppStartup.ProductId, AppStartup.DatabaseVersion, this, false);
        }
        else
        {
            string message = MessageStrings.FullVersionRequired();
            MessageBox.Show(message, MessageStrings.MessageBoxTitle(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            DisableScheduleOptions();
        }
    }

    void auditSettingsButton_Click(object sender, EventArgs e)
    {
        // Builds the same trimmed, de-duplicated and sorted server list that SaveSettings stores,
        // but from the current, unsaved view.
        List<string> servers = new List<string>();
        for (int i = 0; i < serverListView.Items.Count; i++)
        {
            if (!(string.IsNullOrEmpty(serverListView.Items[i].Text.Trim()) || servers.Contains(serverListView.Items[i].Text.Trim())))
                servers.Add(serverListView.Items[i].Text.Trim());
        }
        servers.Sort();

        AuditSettingsForm form = new AuditSettingsForm(taskInfo, isLocked, servers, true);
        form.ShowDialog();
        // The audit dialog's read-only mode becomes the form's lock state, so locking there also
        // disables the schedule options here.
        isLocked = form.readOnlyMode;
        if (isLocked)
            DisableScheduleOptions();
        if (taskInfo.mi == default(Mon_Info)) infoUnavailable = true;
        // The value set here replaces the one from the line above, so infoUnavailable ends up
        // equal to form.hasChanges.
        infoUnavailable = form.hasChanges;
        form.Dispose();
    }
}
