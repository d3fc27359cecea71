/*
 * A modal dialog that edits a task's monitoring bits in taskInfo.mi through one checkbox per bit.
 * The constructor copies the bits into the checkboxes, and the OK click writes them back through
 * UpdateFlags before closing. The take ownership bit also records changes in taskInfo.mi_changes.
 * Unless the full version is running, checking the change permissions or take ownership option
 * clears and disables both and sets readOnlyMode. Each checkbox event recomputes whether OK is
 * enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

public sealed class AuditSettingsForm : Form
{
    public bool hasChanges;
    /// <summary>
    /// The task being edited; its mi bits are read here at construction and rewritten only when OK
    /// is clicked.
    /// </summary>
    private SCMLib.CTaskInfo taskInfo;
    private readonly List<string> serverNames = new List<string>();
    private Button cancelButton;
    private Button okButton;
    private Label titleLabel;
    private CheckBox changePermissionsCheckBox;
    private CheckBox takeOwnershipCheckBox;
    private CheckBox createCheckBox;
    private CheckBox deleteCheckBox;
    private CheckBox readCheckBox;
    private CheckBox writeCheckBox;
    private CheckBox integrityCheckBox;
    private Label remoteInfoLabel;
    private LinkLabel whyRemoteLinkLabel;
    private Label remoteSettingLabel;
    private Label remoteSectionLabel;
    private SCMLib.RegistryAuditing registryAuditing;
    /// <summary>
    /// Set from the constructor argument, and also forced to true by the handlers that disable the
    /// permission and ownership options.
    /// </summary>
    public bool readOnlyMode;
    private System.ComponentModel.IContainer components;

    /// <summary>
    ///     Creates a new configuration dialog.
    /// </summary>
    /// <param name="Target">The monitoring task whose options are edited.</param>
    /// <param name="ReadOnlyMode">Disables the permission and ownership options when set.</param>
    /// <param name="ServerNames">The servers to configure auditing on.</param>
    /// <param name="IsCluster">Indicates a cluster target.</param>
    public AuditSettingsForm(SCMLib.CTaskInfo Target, bool ReadOnlyMode, List<string> ServerNames, bool IsCluster)
    {
        // Must run first: the checkboxes and OK button it creates are used below, and their
        // CheckedChanged handlers fire as soon as the flag bits are loaded.
        InitializeComponent();
        serverNames = ServerNames;
        registryAuditing = new SCMLib.RegistryAuditing(serverNames);
        readOnlyMode = ReadOnlyMode;
        // Disabling these before loading means the Enabled tests at 60 and 62 skip them, so they
        // stay unchecked even when their bits are set.
        if (readOnlyMode)
        {
            changePermissionsCheckBox.Enabled = false;
            takeOwnershipCheckBox.Enabled = false;
        }

        taskInfo = Target;
        // Each bit only ever checks its box, never unchecks it; the designer default of unchecked
        // covers a clear bit.
        if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Create) != 0)
            createCheckBox.Checked = true;
        if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Delete) != 0)
            deleteCheckBox.Checked = true;
        if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Read) != 0)
            readCheckBox.Checked = true;
        if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Write) != 0)
            writeCheckBox.Checked = true;
        if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Integrity) != 0)
            integrityCheckBox.Checked = true;
        if (changePermissionsCheckBox.Enabled && (taskInfo.mi & SCMLib.Mon_Info.Mon_ChangePerm) != 0)
            changePermissionsCheckBox.Checked = true;
        if (takeOwnershipCheckBox.Enabled && (taskInfo.mi & SCMLib.Mon_Info.Mon_TakeOwnership) != 0)
            takeOwnershipCheckBox.Checked = true;
        // Needed because the handlers only run on a change; a task with no matching bits raises no
        // event and leaves OK as the designer made it.
        okButton.Enabled = HasSelection();
    }

    /// <summary>
    ///     Called when the OK button is clicked.
    /// </summary>
    private void OnOkClick(object sender, EventArgs e)
    {
        // Cancel has no click handler, so closing that way leaves taskInfo.mi untouched.
        UpdateFlags();
        Close();
    }

    /// <summary>
    ///     Checks whether at least one option is selected.
    /// </summary>
    /// <returns>True if an option is selected, otherwise false.</returns>
    private bool HasSelection()
    {
        var selected = false;
        // The read option is not counted; its checkbox is hidden in InitializeComponent. With
        // nothing checked this returns false and OK is disabled.
        if (writeCheckBox.Checked || createCheckBox.Checked || integrityCheckBox.Checked ||
            changePermissionsCheckBox.Checked || takeOwnershipCheckBox.Checked || deleteCheckBox.Checked) selected = true;
        return selected;
    }

    /// <summary>
    ///     Asks whether the audit configuration should be applied on the servers.
    /// </summary>
    public void PromptSave()
    {
        // The Yes, No or Cancel answer is discarded; callers that need it call ConfirmSaveChanges
        // directly.
        ConfirmSaveChanges();
    }

    public DialogResult ConfirmSaveChanges()
    {
        // Stays None when the full version is not running or when the prompt throws.
        var result = DialogResult.None;
        try
        {
            if (AppStartup.IsFullVersion)
            {
                result = MessageBox.Show(MessageStrings.SaveChangesQuestion(), AppStartup.ProductName, MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Exclamation);
                // Cancel leaves ConfigureAuditOnServers as it was.
                if (result == DialogResult.Yes)
                    taskInfo.ConfigureAuditOnServers = true;
                else if (result == DialogResult.No)
                    taskInfo.ConfigureAuditOnServers = false;
            }
        }
        catch (Exception)
        {
            // ignored
        }

        return result;
    }

    /// <summary>
    ///     Update the change flags (they are the same as the real bits we're tracking).
    /// </summary>
    private void UpdateFlags()
    {
        // The XOR only runs after the bit test shows the bit is set, so it always clears it.
        // Example: mi holds Create and Delete and create is unchecked, so Create is removed and
        // Delete kept.
        if (createCheckBox.Checked)
            taskInfo.mi |= SCMLib.Mon_Info.Mon_Create;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Create) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_Create;
        if (deleteCheckBox.Checked) taskInfo.mi |= SCMLib.Mon_Info.Mon_Delete;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Delete) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_Delete;
        if (readCheckBox.Checked) taskInfo.mi |= SCMLib.Mon_Info.Mon_Read;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Read) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_Read;
        if (writeCheckBox.Checked) taskInfo.mi |= SCMLib.Mon_Info.Mon_Write;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Write) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_Write;
        if (integrityCheckBox.Checked) taskInfo.mi |= SCMLib.Mon_Info.Mon_Integrity;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_Integrity) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_Integrity;
        if (changePermissionsCheckBox.Checked) taskInfo.mi |= SCMLib.Mon_Info.Mon_ChangePerm;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_ChangePerm) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_ChangePerm;
        // Must run before the mi bit below is updated, since it compares against the old bit. If
        // it ran afterwards, a newly checked box would find the bit already set and record no
        // change.
        UpdateRegFlag(SCMLib.Mon_Info.Mon_TakeOwnership, takeOwnershipCheckBox.Checked);
        if (takeOwnershipCheckBox.Checked)
            taskInfo.mi |= SCMLib.Mon_Info.Mon_TakeOwnership;
        else if ((taskInfo.mi & SCMLib.Mon_Info.Mon_TakeOwnership) != 0) taskInfo.mi ^= SCMLib.Mon_Info.Mon_TakeOwnership;
    }

    /// <summary>
    ///     Updates the change bit of a flag.  When the checkbox is checked and the real bit is empty,
    ///     the change bit is set.  When the checkbox is unchecked and both the real bit and the change
    ///     bit are set, the change bit is cleared.
    /// </summary>
    /// <param name="Flag">The flag to update.</param>
    /// <param name="Checked">Indicates if the checkbox is checked.</param>
    private void UpdateRegFlag(SCMLib.Mon_Info Flag, bool Checked)
    {
        if (Checked)
        {
            // A bit that is off and now checked is marked as changed.
            if ((taskInfo.mi & Flag) == (SCMLib.Mon_Info)0) taskInfo.mi_changes |= Flag;
        }
        else
        {
            // A bit that was already on and is now unchecked loses its change mark, if it had one.
            if ((taskInfo.mi & Flag) != (SCMLib.Mon_Info)0 && (taskInfo.mi_changes & Flag) != (SCMLib.Mon_Info)0)
                taskInfo.mi_changes ^= Flag;
        }
    }

    /// <summary>
    ///     Clicked on the more information link.
    /// </summary>
    private void OnWhyRemoteLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        whyRemoteLinkLabel.LinkVisited = true;
        try
        {
            // Any failure to start the target is swallowed, so the click never raises an error.
            Process.Start(StringResolver.ResolveString(-1268140213));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    ///     Unless the full version is running, the permission and ownership options are cleared and
    ///     disabled with a warning.  Then the OK button is enabled when an option is selected.
    /// </summary>
    public void OnWriteAuditChanged(object sender, EventArgs e)
    {
        // The Enabled test also stops re-entry: setting Checked to false below raises this event
        // again, but the box is already disabled, so only one warning shows.
        if (!AppStartup.IsFullVersion && takeOwnershipCheckBox.Enabled)
        {
            var message = MessageStrings.RemoteAuditUnavailable();
            takeOwnershipCheckBox.Enabled = false;
            takeOwnershipCheckBox.Checked = false;
            changePermissionsCheckBox.Enabled = false;
            changePermissionsCheckBox.Checked = false;
            readOnlyMode = true;
            MessageBox.Show(message, MessageStrings.WarningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        okButton.Enabled = HasSelection();
    }

    protected override void Dispose(bool Disposing)
    {
        if (Disposing) if (components != null) components.Dispose();
        base.Dispose(Disposing);
    }

    /// <summary>
    /// Designer layout. Every control name and caption comes from StringResolver. The two
    /// permission options route to the non-full-version guards.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new System.ComponentModel.ComponentResourceManager(typeof(AuditSettingsForm));
        cancelButton = new Button();
        okButton = new Button();
        titleLabel = new Label();
        changePermissionsCheckBox = new CheckBox();
        takeOwnershipCheckBox = new CheckBox();
        createCheckBox = new CheckBox();
        deleteCheckBox = new CheckBox();
        readCheckBox = new CheckBox();
        writeCheckBox = new CheckBox();
        integrityCheckBox = new CheckBox();
        remoteInfoLabel = new Label();
        whyRemoteLinkLabel = new LinkLabel();
        remoteSettingLabel = new Label();
        remoteSectionLabel = new Label();
        SuspendLayout();
        //
        // cancelButton
        //
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Location = new System.Drawing.Point(242, 235);
        cancelButton.Name = StringResolver.ResolveString(-1268140178);
        cancelButton.Size = new System.Drawing.Size(73, 23);
        cancelButton.TabIndex = 55;
        cancelButton.Text = StringResolver.ResolveString(-1268140258);
        cancelButton.UseVisualStyleBackColor = true;
        //
        // okButton
        //
        okButton.Location = new System.Drawing.Point(161, 235);
        okButton.Name = StringResolver.ResolveString(-1268140275);
        okButton.Size = new System.Drawing.Size(75, 23);
        okButton.TabIndex = 50;
        okButton.Text = StringResolver.ResolveString(-1268140232);
        okButton.UseVisualStyleBackColor = true;
        okButton.Click += OnOkClick;
        //
        // titleLabel
        //
        titleLabel.Location = new System.Drawing.Point(12, 9);
        titleLabel.Name = StringResolver.ResolveString(-1268140254);
        titleLabel.Size = new System.Drawing.Size(302, 30);
        titleLabel.TabIndex = 1;
        titleLabel.Text = StringResolver.ResolveString(-1268140079);
        //
        // changePermissionsCheckBox
        //
        changePermissionsCheckBox.AutoSize = true;
        changePermissionsCheckBox.Location = new System.Drawing.Point(31, 133);
        changePermissionsCheckBox.Name = StringResolver.ResolveString(-1268140148);
        changePermissionsCheckBox.Size = new System.Drawing.Size(136, 17);
        changePermissionsCheckBox.TabIndex = 30;
        changePermissionsCheckBox.Text = StringResolver.ResolveString(-1268140104);
        changePermissionsCheckBox.UseVisualStyleBackColor = true;
        changePermissionsCheckBox.CheckedChanged += (sender, e) =>
        {
            if (!AppStartup.IsFullVersion && changePermissionsCheckBox.Enabled)
            {
                var message = MessageStrings.RemoteAuditUnavailable();
                changePermissionsCheckBox.Enabled = false;
                changePermissionsCheckBox.Checked = false;
                takeOwnershipCheckBox.Enabled = false;
                takeOwnershipCheckBox.Checked = false;
                readOnlyMode = true;
                MessageBox.Show(message, MessageStrings.WarningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            okButton.Enabled = HasSelection();
        };
        //
        // takeOwnershipCheckBox
        //
        takeOwnershipCheckBox.AutoSize = true;
        takeOwnershipCheckBox.Location = new System.Drawing.Point(31, 156);
        takeOwnershipCheckBox.Name = StringResolver.ResolveString(-1268141993);
        takeOwnershipCheckBox.Size = new System.Drawing.Size(106, 17);
        takeOwnershipCheckBox.TabIndex = 35;
        takeOwnershipCheckBox.Text = StringResolver.ResolveString(-1268142010);
        takeOwnershipCheckBox.UseVisualStyleBackColor = true;
        takeOwnershipCheckBox.CheckedChanged += OnWriteAuditChanged;
        //
        // createCheckBox
        //
        createCheckBox.AutoSize = true;
        createCheckBox.Location = new System.Drawing.Point(31, 42);
        createCheckBox.Name = StringResolver.ResolveString(-1268141953);
        createCheckBox.Size = new System.Drawing.Size(149, 17);
        createCheckBox.TabIndex = 5;
        createCheckBox.Text = StringResolver.ResolveString(-1268141969);
        createCheckBox.UseVisualStyleBackColor = true;
        createCheckBox.CheckedChanged += (sender, e) =>
        {
            okButton.Enabled = HasSelection();
        };
        //
        // deleteCheckBox
        //
        deleteCheckBox.AutoSize = true;
        deleteCheckBox.Location = new System.Drawing.Point(31, 64);
        deleteCheckBox.Name = StringResolver.ResolveString(-1268142065);
        deleteCheckBox.Size = new System.Drawing.Size(120, 17);
        deleteCheckBox.TabIndex = 10;
        deleteCheckBox.Text = StringResolver.ResolveString(-1268142039);
        deleteCheckBox.UseVisualStyleBackColor = true;
        deleteCheckBox.CheckedChanged += (sender, e) =>
        {
            okButton.Enabled = HasSelection();
        };
        //
        // readCheckBox
        //
        readCheckBox.AutoSize = true;
        readCheckBox.Location = new System.Drawing.Point(211, 87);
        readCheckBox.Name = StringResolver.ResolveString(-1268141883);
        readCheckBox.Size = new System.Drawing.Size(106, 17);
        readCheckBox.TabIndex = 15;
        readCheckBox.Text = StringResolver.ResolveString(-1268141835);
        readCheckBox.UseVisualStyleBackColor = true;
        readCheckBox.Visible = false;
        readCheckBox.CheckedChanged += (sender, e) =>
        {
            okButton.Enabled = HasSelection();
        };
        //
        // writeCheckBox
        //
        writeCheckBox.AutoSize = true;
        writeCheckBox.Location = new System.Drawing.Point(31, 87);
        writeCheckBox.Name = StringResolver.ResolveString(-1268141846);
        writeCheckBox.Size = new System.Drawing.Size(67, 17);
        writeCheckBox.TabIndex = 20;
        writeCheckBox.Text = StringResolver.ResolveString(-1268141951);
        writeCheckBox.UseVisualStyleBackColor = true;
        writeCheckBox.CheckedChanged += (sender, e) =>
        {
            okButton.Enabled = HasSelection();
        };
        //
        // integrityCheckBox
        //
        integrityCheckBox.AutoSize = true;
        integrityCheckBox.Location = new System.Drawing.Point(31, 110);
        integrityCheckBox.Name = StringResolver.ResolveString(-1268141938);
        integrityCheckBox.Size = new System.Drawing.Size(162, 17);
        integrityCheckBox.TabIndex = 25;
        integrityCheckBox.Text = StringResolver.ResolveString(-1268141919);
        integrityCheckBox.UseVisualStyleBackColor = true;
        integrityCheckBox.CheckedChanged += (sender, e) =>
        {
            okButton.Enabled = HasSelection();
        };
        //
        // remoteInfoLabel
        //
        remoteInfoLabel.AutoSize = true;
        remoteInfoLabel.Location = new System.Drawing.Point(13, 179);
        remoteInfoLabel.Name = StringResolver.ResolveString(-1268141757);
        remoteInfoLabel.Size = new System.Drawing.Size(230, 13);
        remoteInfoLabel.TabIndex = 51;
        remoteInfoLabel.Text = StringResolver.ResolveString(-1268141712);
        //
        // whyRemoteLinkLabel
        //
        whyRemoteLinkLabel.AutoSize = true;
        whyRemoteLinkLabel.Location = new System.Drawing.Point(13, 194);
        whyRemoteLinkLabel.Name = StringResolver.ResolveString(-1268141815);
        whyRemoteLinkLabel.Size = new System.Drawing.Size(128, 13);
        whyRemoteLinkLabel.TabIndex = 40;
        whyRemoteLinkLabel.TabStop = true;
        whyRemoteLinkLabel.Text = StringResolver.ResolveString(-1268141763);
        whyRemoteLinkLabel.LinkClicked += OnWhyRemoteLinkClicked;
        //
        // remoteSettingLabel
        //
        remoteSettingLabel.AutoSize = true;
        remoteSettingLabel.Location = new System.Drawing.Point(137, 194);
        remoteSettingLabel.Name = StringResolver.ResolveString(-1268141603);
        remoteSettingLabel.Size = new System.Drawing.Size(139, 13);
        remoteSettingLabel.TabIndex = 53;
        remoteSettingLabel.Text = StringResolver.ResolveString(-1268141621);
        //
        // remoteSectionLabel
        //
        remoteSectionLabel.AutoSize = true;
        remoteSectionLabel.Location = new System.Drawing.Point(13, 209);
        remoteSectionLabel.Name = StringResolver.ResolveString(-1268141588);
        remoteSectionLabel.Size = new System.Drawing.Size(255, 13);
        remoteSectionLabel.TabIndex = 54;
        remoteSectionLabel.Text = StringResolver.ResolveString(-1268141670);
        //
        // AuditSettingsForm
        //
        AcceptButton = okButton;
        AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = cancelButton;
        ClientSize = new System.Drawing.Size(326, 269);
        Controls.Add(remoteSectionLabel);
        Controls.Add(remoteSettingLabel);
        Controls.Add(whyRemoteLinkLabel);
        Controls.Add(remoteInfoLabel);
        Controls.Add(integrityCheckBox);
        Controls.Add(writeCheckBox);
        Controls.Add(readCheckBox);
        Controls.Add(deleteCheckBox);
        Controls.Add(createCheckBox);
        Controls.Add(takeOwnershipCheckBox);
        Controls.Add(changePermissionsCheckBox);
        Controls.Add(titleLabel);
        Controls.Add(cancelButton);
        Controls.Add(okButton);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon = ((System.Drawing.Icon)(resources.GetObject(StringResolver.ResolveString(-1268141483))));
        MaximizeBox = false;
        MinimizeBox = false;
        Name = StringResolver.ResolveString(-1268141500);
        ShowInTaskbar = false;
        SizeGripStyle = SizeGripStyle.Hide;
        StartPosition = FormStartPosition.CenterParent;
        Text = StringResolver.ResolveString(-1268141466);
        ResumeLayout(false);
        PerformLayout();
    }
}
