/*
 * Shows a dialog where the user picks a snapshot server and two of its snapshots, then builds a
 * change report between them. The constructor fills the server list. Selecting a server raises
 * SelectedIndexChanged, which fills both snapshot lists. The report handlers pass the chosen
 * indexes, the shared snapshots list, the task info and the server text to TaskLauncher together
 * with a ProgressController. ReportTask wraps a WMIReportPuzzle as an ILongTask: it builds the
 * report, completes its progress form and passes cancellation on through the puzzle's isCanceled
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;

using EllaVanLib;
using EllaVanLib.TaskScheduler;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;

public sealed class ServiceForm : System.Windows.Forms.Form
{
    /// <summary>
    /// Snapshot times for the selected server, kept in the same order as the items of both snapshot
    /// combo boxes, so a combo SelectedIndex is also an index into this list.
    /// </summary>
    private List<DateTime> snapshots = null;
    private string[] snapshotServers = null;
    /// <summary>
    /// Set by the constructor after the lists are filled, then handed unchanged to TaskLauncher
    /// with each report.
    /// </summary>
    public SCMLib.CTaskInfo TaskInfo = null;
    private Label lblSnapshotServer;
    private ComboBox cmbSnapshotServer;
    private Label lblDomain;
    private Label lblDomainCaption;
    private Label lblClose;
    private Button btnClose;
    private Label lblCompany;
    private LinkLabel lnkCompany;
    private Label lblCopyright;
    private Label lblCreateReport;
    private Label lblConfigureDatabase;
    private Button btnConfigureDatabase;
    private LinkLabel lnkSupport;
    private LinkLabel lnkProduct;
    private Label lblProduct;
    private Button btnCreateReport;
    private Label lblEndSnapshot;
    private Label lblStartSnapshot;
    private PictureBox picIcon;
    private Label lblTitle;
    private ComboBox cmbEndSnapshot;
    private ComboBox cmbStartSnapshot;

    private System.ComponentModel.IContainer components = null;
    /// <summary>
    /// Any exception during setup, including one from the server or snapshot queries, shows an
    /// error naming ti.strDomainName and closes the form; with no snapshot server the form warns
    /// and closes before TaskInfo is set.
    /// </summary>
    public ServiceForm(SCMLib.CTaskInfo ti)
    {
        try
        {
            InitializeComponent();
            EllaVanLib.About.AppendSystemMenu(this.Handle.ToInt32());

            if(AppStartup.IsFullVersion)
            {
                this.lblCopyright.Visible = false;
                this.lnkCompany.Visible = false;
                this.lblCompany.Visible = false;
            }
            
            this.AcceptButton = btnCreateReport;
            this.CancelButton = btnClose;
            this.picIcon.Image = MessageStrings.ReportIcon().ToBitmap();
            // Setting SelectedIndex inside LoadSnapshotServers raises SelectedIndexChanged, so the
            // snapshot lists are loaded once already before the explicit LoadSnapshots call below.
            bool vValue = this.LoadSnapshotServers();
            if (!vValue)
            {
                // Reached only when the query returned an empty array; the form then closes
                // without loading any snapshots.
                if (snapshotServers.Length == 0)
                {
                    string sMessage = CScheduledTaskMaster.GetReportWarningNoSnapshots();
                    MessageBox.Show(sMessage,
                        MessageStrings.MessageCaption(),
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    this.Close();
                    return;
                }
            }
            this.LoadSnapshots();
            this.TaskInfo = ti;
            this.lblDomain.Text = ti.strDomainName;

            Updater updater = new Updater(About.title, About.productCode, About.version, AppStartup.ProductCode);
            updater.StartUpdate(AppStartup.LicenseHelper, AppStartup.UpdateRequested);
        }
        catch (Exception err)
        {
            string errorMessage = string.Format(MessageStrings.OpenErrorFormat(), 
                ti.strDomainName, err.Message);
            MessageBox.Show(errorMessage, MessageStrings.ExceptionCaption(),
                MessageBoxButtons.OK, MessageBoxIcon.Stop);
            this.Close();
        }
    }

    /// <summary>
    /// Returns false and leaves the combo empty when no server is available; otherwise lists every
    /// server and selects the first one.
    /// </summary>
    private bool LoadSnapshotServers()
    {
        bool flag = true;

        snapshotServers = SCMLib.SCSnapshot.GetAvailableSnapshotServer();
        cmbSnapshotServer.Items.Clear();
        if (snapshotServers.Length >= 1)
        {

            for (int i = 0; i < snapshotServers.Length; i++)
                cmbSnapshotServer.Items.Add(snapshotServers[i]);

            cmbSnapshotServer.SelectedIndex = 0;


        }
        else
        {
            flag = false;

        }

        return flag;
    }

    private bool LoadSnapshots()
    {
        bool flag = true;
        // Queries by the combo's text, so right after LoadSnapshotServers this is the first server
        // in the list.
        snapshots = SCMLib.SCSnapshot.GetAvailableSnapshots(this.cmbSnapshotServer.Text);

        cmbStartSnapshot.Items.Clear();
        cmbEndSnapshot.Items.Clear();
        // Fewer than two snapshots leave both combos empty with SelectedIndex -1, so the report
        // handlers compare -1 < -1, get false and show the range error.
        if (snapshots.Count >= 2)
        {
            foreach (DateTime tm in snapshots)
            {
                cmbStartSnapshot.Items.Add(tm.ToLocalTime().ToString());
                cmbEndSnapshot.Items.Add(tm.ToLocalTime().ToString());
            }

            // Preselects the last two entries: with 5 snapshots, start gets index 3 and end gets
            // index 4.
            cmbStartSnapshot.SelectedIndex = snapshots.Count - 2;
            cmbEndSnapshot.SelectedIndex = snapshots.Count - 1;
        }
        else flag = false;

        return flag;
    }

    /// <summary>
    /// Same flow as OnCreateReportClick but without the database version check, and an exception
    /// from the launch is discarded with no message.
    /// </summary>
    private void OnCreateReportWithoutCheckClick(object Sender, System.EventArgs events)
    {
        int vStart = cmbStartSnapshot.SelectedIndex;
        int vEnd = cmbEndSnapshot.SelectedIndex;

        // Start must come strictly before end in list order, so picking the same snapshot twice is
        // rejected too.
        if (vStart < vEnd)
        {
            Cursor old_cursor = System.Windows.Forms.Cursor.Current;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            ProgressController pBarF = new ProgressController();
            try
            {
                TaskLauncher.LaunchWithProgress(pBarF, vStart, vEnd, snapshots, TaskInfo, cmbSnapshotServer.Text);
                // The report counts as created only if the controller was not aborted and the
                // progress bar's cancel flag stayed clear.
                if (!pBarF.IsAborted() && !pBarF.ProgressBar.doCancel)
                    MessageBox.Show(MessageStrings.ReportCreatedMessage(), MessageStrings.ExceptionCaption(),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                    MessageBox.Show(MessageStrings.ReportFailedMessage(), MessageStrings.ExceptionCaption(),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception) { }
            finally
            {
                // Restores the previous cursor even when the launch throws.
                System.Windows.Forms.Cursor.Current = old_cursor;
            }
        }
        else
        {
            MessageBox.Show(MessageStrings.RangeError() + MessageStrings.ChangeSnapshotsHint(),
                MessageStrings.ExceptionCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void OnCompanyLinkClick(object Sender, System.EventArgs events)
    {
        lnkCompany.LinkVisited = true;
        try
        {
            System.Diagnostics.Process.Start(StringResolver.ResolveString(-1268142135));
        }
        catch (Exception)
        {
        }
    }

    private void OnCancelClick(object Sender, System.EventArgs events)
    {
        Close();
    }

    protected override void WndProc(ref System.Windows.Forms.Message m)
    {
        try
        {
            base.WndProc(ref m);
            // 0x112 is WM_SYSCOMMAND. Base handling runs first, then the system command 775 opens
            // the About box. Exceptions are caught here so none leaves the window procedure.
            if (m.Msg == 0x112)
            {
                if (m.WParam.ToInt32() == 775)
                    About.Show();
            }
        }
        catch (Exception)
        {
        }
    }

    private void OnProductLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        lnkProduct.LinkVisited = true;
        try
        {
            System.Diagnostics.Process.Start(StringResolver.ResolveString(-1268141059));
        }
        catch (Exception)
        {

        }
    }

    private void OnSupportLinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
    {
        lnkSupport.LinkVisited = true;
        try
        {
            System.Diagnostics.Process.Start(StringResolver.ResolveString(-1268142222));
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Runs on every server selection change, including the one made while the servers are loaded,
    /// and rebuilds both snapshot lists for the new server.
    /// </summary>
    private void OnSnapshotServerChanged(object sender, System.EventArgs e)
    {
        bool vValue = LoadSnapshots();
    }

    private void OnCreateReportClick(object Sender, System.EventArgs events)
    {
        int vStart = cmbStartSnapshot.SelectedIndex;
        int vEnd = cmbEndSnapshot.SelectedIndex;

        if (vStart < vEnd)
        {
            // Checks that the configured database version suits this product before any report is
            // written; when it fails, DB_Utils.UncompatibleDB supplies the reason shown, if it is
            // set.
            bool vValue = EllaVanLib.DB_Utils.CheckDBVersionBeforeSaveProductChanges(StringResolver.ResolveString(-1268140392), AppStartup.ProductName, AppStartup.ProductId);
            if (vValue)
            {
                Cursor old_cursor = System.Windows.Forms.Cursor.Current;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                ProgressController pBarF = new ProgressController();
                try
                {
                    TaskLauncher.LaunchWithProgress(pBarF, vStart, vEnd, snapshots, TaskInfo, cmbSnapshotServer.Text);
                    if (!pBarF.IsAborted() && !pBarF.ProgressBar.doCancel)
                        MessageBox.Show(MessageStrings.ReportCreatedMessage(), MessageStrings.ExceptionCaption(),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                    else
                        MessageBox.Show(MessageStrings.ReportFailedMessage(), MessageStrings.ExceptionCaption(),
                            MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                catch (Exception err)
                {
                    // Unlike the unchecked variant, a launch failure here is reported with the
                    // exception message appended.
                    MessageBox.Show(MessageStrings.ReportFailedMessage() + "\n" + err.Message, MessageStrings.ExceptionCaption(),
                        MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
                finally
                {
                    System.Windows.Forms.Cursor.Current = old_cursor;
                }
            }
            else
            {
                if(!string.IsNullOrEmpty(DB_Utils.UncompatibleDB))
                    MessageBox.Show(MessageStrings.ReportFailedMessage() + "\n" + DB_Utils.UncompatibleDB, "Warning",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                {
                    MessageBox.Show(MessageStrings.ReportFailedMessage(), "Warning",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            }
        }
        else
        {
            MessageBox.Show(MessageStrings.RangeError() + MessageStrings.ChangeSnapshotsHint(),
                MessageStrings.ExceptionCaption(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void onConfigurationDBClick(object sender, System.EventArgs e)
    {
        // Opens the database configuration for this product with its expected DatabaseVersion,
        // parented to this form's Owner.
        bool configured = EllaVanLib.DB_Utils.ConfigureDB(StringResolver.ResolveString(-1268140392), AppStartup.ProductName,
            false, AppStartup.ProductId, AppStartup.DatabaseVersion, Owner);
    }

    private void OnCloseClick(object Sender, System.EventArgs events)
    {
        Close();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (components != null)
                components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and lays out the controls. Every caption comes from StringResolver at run time, and
    /// the domain label and its caption start hidden.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblSnapshotServer = new System.Windows.Forms.Label();
        this.cmbSnapshotServer = new System.Windows.Forms.ComboBox();
        this.lblDomain = new System.Windows.Forms.Label();
        this.lblDomainCaption = new System.Windows.Forms.Label();
        this.lblClose = new System.Windows.Forms.Label();
        this.btnClose = new System.Windows.Forms.Button();
        this.lblCompany = new System.Windows.Forms.Label();
        this.lnkCompany = new System.Windows.Forms.LinkLabel();
        this.lblCopyright = new System.Windows.Forms.Label();
        this.lblCreateReport = new System.Windows.Forms.Label();
        this.lblConfigureDatabase = new System.Windows.Forms.Label();
        this.btnConfigureDatabase = new System.Windows.Forms.Button();
        this.lnkSupport = new System.Windows.Forms.LinkLabel();
        this.lnkProduct = new System.Windows.Forms.LinkLabel();
        this.lblProduct = new System.Windows.Forms.Label();
        this.btnCreateReport = new System.Windows.Forms.Button();
        this.lblEndSnapshot = new System.Windows.Forms.Label();
        this.lblStartSnapshot = new System.Windows.Forms.Label();
        this.picIcon = new System.Windows.Forms.PictureBox();
        this.lblTitle = new System.Windows.Forms.Label();
        this.cmbEndSnapshot = new System.Windows.Forms.ComboBox();
        this.cmbStartSnapshot = new System.Windows.Forms.ComboBox();
        ((System.ComponentModel.ISupportInitialize)(this.picIcon)).BeginInit();
        this.SuspendLayout();
        // 
        // label10
        // 
        this.lblSnapshotServer.AutoSize = true;
        this.lblSnapshotServer.Location = new System.Drawing.Point(6, 52);
        this.lblSnapshotServer.Name = "label10";
        this.lblSnapshotServer.Size = new System.Drawing.Size(60, 13);
        this.lblSnapshotServer.TabIndex = 74;
        this.lblSnapshotServer.Text = StringResolver.ResolveString(-1268142648);
        // 
        // comboBox2
        // 
        this.cmbSnapshotServer.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbSnapshotServer.FormattingEnabled = true;
        this.cmbSnapshotServer.Location = new System.Drawing.Point(139, 49);
        this.cmbSnapshotServer.Name = "comboBox2";
        this.cmbSnapshotServer.Size = new System.Drawing.Size(199, 21);
        this.cmbSnapshotServer.TabIndex = 73;
        this.cmbSnapshotServer.SelectedIndexChanged += new System.EventHandler(this.OnSnapshotServerChanged);
        // 
        // label9
        // 
        this.lblDomain.AutoSize = true;
        this.lblDomain.Location = new System.Drawing.Point(135, 41);
        this.lblDomain.Name = "label9";
        this.lblDomain.Size = new System.Drawing.Size(70, 13);
        this.lblDomain.TabIndex = 72;
        this.lblDomain.Text = StringResolver.ResolveString(-1268144042);
        this.lblDomain.Visible = false;
        // 
        // label8
        // 
        this.lblDomainCaption.AutoSize = true;
        this.lblDomainCaption.Location = new System.Drawing.Point(7, 41);
        this.lblDomainCaption.Name = "label8";
        this.lblDomainCaption.Size = new System.Drawing.Size(75, 13);
        this.lblDomainCaption.TabIndex = 71;
        this.lblDomainCaption.Text = StringResolver.ResolveString(-1268144009);
        this.lblDomainCaption.Visible = false;
        // 
        // jobReport
        // 
        this.lblClose.AutoSize = true;
        this.lblClose.Location = new System.Drawing.Point(6, 193);
        this.lblClose.Name = "jobReport";
        this.lblClose.Size = new System.Drawing.Size(233, 13);
        this.lblClose.TabIndex = 70;
        this.lblClose.Text = StringResolver.ResolveString(-1268144105);
        // 
        // button3
        // 
        this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnClose.Location = new System.Drawing.Point(263, 188);
        this.btnClose.Name = "button3";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 69;
        this.btnClose.Text = StringResolver.ResolveString(-1268143035);
        this.btnClose.UseVisualStyleBackColor = true;
        this.btnClose.Click += new System.EventHandler(this.OnCloseClick);
        // 
        // label6
        // 
        this.lblCompany.Location = new System.Drawing.Point(161, 278);
        this.lblCompany.Name = "label6";
        this.lblCompany.Size = new System.Drawing.Size(144, 17);
        this.lblCompany.TabIndex = 68;
        this.lblCompany.Text = StringResolver.ResolveString(-1268142789);
        // 
        // linkLabel4
        // 
        this.lnkCompany.AutoSize = true;
        this.lnkCompany.Location = new System.Drawing.Point(75, 278);
        this.lnkCompany.Name = "linkLabel4";
        this.lnkCompany.Size = new System.Drawing.Size(86, 13);
        this.lnkCompany.TabIndex = 67;
        this.lnkCompany.TabStop = true;
        this.lnkCompany.Text = StringResolver.ResolveString(-1268142828);
        this.lnkCompany.Click += new System.EventHandler(this.OnCompanyLinkClick);
        // 
        // label5
        // 
        this.lblCopyright.Location = new System.Drawing.Point(6, 252);
        this.lblCopyright.Name = "label5";
        this.lblCopyright.Size = new System.Drawing.Size(341, 47);
        this.lblCopyright.TabIndex = 66;
        this.lblCopyright.Text = StringResolver.ResolveString(-1268142907);
        // 
        // label4
        // 
        this.lblCreateReport.AutoSize = true;
        this.lblCreateReport.Location = new System.Drawing.Point(5, 164);
        this.lblCreateReport.Name = "label4";
        this.lblCreateReport.Size = new System.Drawing.Size(122, 13);
        this.lblCreateReport.TabIndex = 65;
        this.lblCreateReport.Text = StringResolver.ResolveString(-1268143914);
        // 
        // label3
        // 
        this.lblConfigureDatabase.AutoSize = true;
        this.lblConfigureDatabase.Location = new System.Drawing.Point(5, 135);
        this.lblConfigureDatabase.Name = "label3";
        this.lblConfigureDatabase.Size = new System.Drawing.Size(219, 13);
        this.lblConfigureDatabase.TabIndex = 64;
        this.lblConfigureDatabase.Text = StringResolver.ResolveString(-1268143882);
        // 
        // button2
        // 
        this.btnConfigureDatabase.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnConfigureDatabase.Location = new System.Drawing.Point(263, 130);
        this.btnConfigureDatabase.Name = "button2";
        this.btnConfigureDatabase.Size = new System.Drawing.Size(75, 23);
        this.btnConfigureDatabase.TabIndex = 63;
        this.btnConfigureDatabase.Text = StringResolver.ResolveString(-1268143944);
        this.btnConfigureDatabase.UseVisualStyleBackColor = true;
        this.btnConfigureDatabase.Click += new System.EventHandler(this.onConfigurationDBClick);
        // 
        // linkLabel3
        // 
        this.lnkSupport.AutoSize = true;
        this.lnkSupport.Location = new System.Drawing.Point(6, 232);
        this.lnkSupport.Name = "linkLabel3";
        this.lnkSupport.Size = new System.Drawing.Size(262, 13);
        this.lnkSupport.TabIndex = 62;
        this.lnkSupport.TabStop = true;
        this.lnkSupport.Text = StringResolver.ResolveString(-1268141263);
        this.lnkSupport.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnSupportLinkClicked);
        // 
        // linkLabel2
        // 
        this.lnkProduct.AutoSize = true;
        this.lnkProduct.Location = new System.Drawing.Point(198, 214);
        this.lnkProduct.Name = "linkLabel2";
        this.lnkProduct.Size = new System.Drawing.Size(121, 13);
        this.lnkProduct.TabIndex = 61;
        this.lnkProduct.TabStop = true;
        this.lnkProduct.Text = StringResolver.ResolveString(-1268141059);
        this.lnkProduct.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OnProductLinkClicked);
        // 
        // label2
        // 
        this.lblProduct.AutoSize = true;
        this.lblProduct.Location = new System.Drawing.Point(6, 214);
        this.lblProduct.Name = "label2";
        this.lblProduct.Size = new System.Drawing.Size(195, 13);
        this.lblProduct.TabIndex = 60;
        this.lblProduct.Text = StringResolver.ResolveString(-1268141178);
        // 
        // button1
        // 
        this.btnCreateReport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.btnCreateReport.Location = new System.Drawing.Point(263, 159);
        this.btnCreateReport.Name = "button1";
        this.btnCreateReport.Size = new System.Drawing.Size(75, 23);
        this.btnCreateReport.TabIndex = 59;
        this.btnCreateReport.Text = StringResolver.ResolveString(-1268143793);
        this.btnCreateReport.UseVisualStyleBackColor = true;
        this.btnCreateReport.Click += new System.EventHandler(this.OnCreateReportClick);
        // 
        // label1
        // 
        this.lblEndSnapshot.AutoSize = true;
        this.lblEndSnapshot.Location = new System.Drawing.Point(5, 106);
        this.lblEndSnapshot.Name = "label1";
        this.lblEndSnapshot.Size = new System.Drawing.Size(76, 13);
        this.lblEndSnapshot.TabIndex = 58;
        this.lblEndSnapshot.Text = StringResolver.ResolveString(-1268143747);
        // 
        // label7
        // 
        this.lblStartSnapshot.AutoSize = true;
        this.lblStartSnapshot.Location = new System.Drawing.Point(6, 79);
        this.lblStartSnapshot.Name = "label7";
        this.lblStartSnapshot.Size = new System.Drawing.Size(75, 13);
        this.lblStartSnapshot.TabIndex = 57;
        this.lblStartSnapshot.Text = StringResolver.ResolveString(-1268141220);
        // 
        // pictureBox1
        // 
        this.picIcon.BackColor = System.Drawing.SystemColors.Control;
        this.picIcon.Location = new System.Drawing.Point(8, 4);
        this.picIcon.Name = "pictureBox1";
        this.picIcon.Size = new System.Drawing.Size(32, 32);
        this.picIcon.TabIndex = 56;
        this.picIcon.TabStop = false;
        //
        //comboBox2
        //
        this.cmbEndSnapshot.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbEndSnapshot.FormattingEnabled = true;
        this.cmbEndSnapshot.Location = new System.Drawing.Point(139, 103);
        this.cmbEndSnapshot.Name = "comboBox2";
        this.cmbEndSnapshot.Size = new System.Drawing.Size(199, 21);
        this.cmbEndSnapshot.TabIndex = 54;
        // 
        // comboBox1
        // 
        this.cmbStartSnapshot.DropDownStyle = ComboBoxStyle.DropDownList;
        this.cmbStartSnapshot.FormattingEnabled = true;
        this.cmbStartSnapshot.Location = new System.Drawing.Point(139, 76);
        this.cmbStartSnapshot.Name = "comboBox1";
        this.cmbStartSnapshot.Size = new System.Drawing.Size(199, 21);
        this.cmbStartSnapshot.TabIndex = 53;
        // 
        // label11
        // 
        this.lblTitle.Location = new System.Drawing.Point(46, 2);
        this.lblTitle.Name = "label11";
        this.lblTitle.Size = new System.Drawing.Size(283, 45);
        this.lblTitle.TabIndex = 55;
        this.lblTitle.Text = StringResolver.ResolveString(-1268143853);
        // 
        // frmNewReport
        // 
        this.ClientSize = new System.Drawing.Size(353, 301);
        this.Controls.Add(this.lblSnapshotServer);
        this.Controls.Add(this.cmbSnapshotServer);
        this.Controls.Add(this.lblDomain);
        this.Controls.Add(this.lblDomainCaption);
        this.Controls.Add(this.lblClose);
        this.Controls.Add(this.btnClose);
        this.Controls.Add(this.lblCompany);
        this.Controls.Add(this.lnkCompany);
        this.Controls.Add(this.lblCopyright);
        this.Controls.Add(this.lblCreateReport);
        this.Controls.Add(this.lblConfigureDatabase);
        this.Controls.Add(this.btnConfigureDatabase);
        this.Controls.Add(this.lnkSupport);
        this.Controls.Add(this.lnkProduct);
        this.Controls.Add(this.lblProduct);
        this.Controls.Add(this.btnCreateReport);
        this.Controls.Add(this.lblEndSnapshot);
        this.Controls.Add(this.lblStartSnapshot);
        this.Controls.Add(this.picIcon);
        this.Controls.Add(this.lblTitle);
        this.Controls.Add(this.cmbEndSnapshot);
        this.Controls.Add(this.cmbStartSnapshot);
        this.Name = "frmNewReport";
        ((System.ComponentModel.ISupportInitialize)(this.picIcon)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}

/// <summary>
/// Long-running report job: builds the report through the puzzle, then completes the progress form.
/// </summary>
internal sealed class ReportTask : ILongTask
{
    private ProgressBarF progressForm = null;
    private SCMLib.WMIReportPuzzle reportPuzzle = null;


    public ReportTask(EllaVanLib.ProgressBarF progressBar, SCMLib.WMIReportPuzzle puzzle)
    {
        this.reportPuzzle = puzzle;
        // A null progress bar is allowed; RunTask then skips the completion call.
        if (progressBar != null)
            progressForm = progressBar;
    }

    public void RunTask()
    {
        SCChanges cg = null;
        // Uses a change set supplied from outside when one is present; otherwise the puzzle
        // computes the changes itself, with cg passed by reference and not read afterwards here.
        if (reportPuzzle.ExternalChangesForReport != null)
            reportPuzzle.CreateReportByChanges(reportPuzzle.ExternalChangesForReport);
        else
            reportPuzzle.CreateReport(ref cg);

        if (progressForm != null)
        {
            progressForm.Complete();
            // Cleared after Complete so that a second RunTask on this instance does not complete
            // the form again.
            progressForm = null;
        }
    }

    public void CancelTask()
    {
        // Only sets the puzzle's flag; whether and when the work stops is left to the puzzle.
        this.reportPuzzle.isCanceled = true;
    }
}
