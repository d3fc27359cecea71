/*
 * Lets the user pick a server and a range of its closed sessions, then writes a change report for
 * them to a chosen file. InitializeData must run first: it stores the task info, opens the session
 * store and lists the servers. Selecting a server refills both session lists from that server's
 * closed sessions in sorted order. The Generate button checks the selection, asks for a save path
 * and passes the session indices to ReportHelper, ending at the chosen To session or at the one
 * after From, then opens the saved file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.Windows.Forms;

using EllaVanLib;
using EllaVanLib.DataBase.SC;
using EllaVanLib.Configuration.NWScheduler;

using SCMLib.Common;
using SCMLib.EventAnalysis;
using SCMLib.Forms;
using SCMLib.Licensing;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.SCMService;
using SCMLib.TaskInfo.Version2;
using SCMLib.TaskInfo.Version3;
using SCMLib.Properties;
using System.Globalization;

namespace SCMLib.Forms
{
    /// <summary>
    /// Интерфейс для показа отчетов о произошедших в тестируемом периоде изменениях
    /// </summary>
    public class ChangeViewerUserControl : UserControl
    {
        ServerSessionKeeper cms;
        
        SCMLib.TaskInfo.Version2.CTaskInfo ti;

        public ChangeViewerUserControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Инициализация основных данных
        /// </summary>
        /// <param name="taskInfo">информация о задаче</param>
        /// <returns>false в случае ошибки</returns>
        public bool InitializeData(SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
        {
            ti = taskInfo;
            // Must exist before TakeServersList, which reads sessions through it.
            cms= new ServerSessionKeeper(taskInfo.strLocalSavePath, Globals.Edition);
            if (!TakeServersList())
            {
                MessageBox.Show(Resources.STR_WRN_NOENOUGH_SNAPSHOTS,
                StringResolver.axq(1787423188), MessageBoxButtons.OK, MessageBoxIcon.Warning);
             
                return false;
            }
            GetServersList();
            return true;
        }

        /// <summary>
        /// Take list of servers from all available in the path
        /// </summary>
        /// <returns></returns>
        bool TakeServersList()
        {
            cbServerList.Items.Clear();

            List<String> servers = ServerSessionHelper.GetServers(ti.strLocalSavePath, ti.profileName, Globals.Edition);
            foreach (string server in servers)
            {
                // Only servers with at least one closed session are offered.
                if (ServerSessionKeeper.FilterClosed(cms.Get(ti.profileName, server)).Count>0)
                {
                    cbServerList.Items.Add(server);
                }

            }
            if (cbServerList.Items.Count > 0)
            {
                // This raises SelectedIndexChanged, which already fills the session lists.
                cbServerList.SelectedIndex = 0;

                return true;
            }
            return false;
        }
        /// <summary>
        /// Takes the session dates available for the selected server
        /// </summary>
        void GetServersList()
        {
            List<ServerSession> lss = ServerSessionKeeper.FilterClosed(cms.Get(ti.profileName, cbServerList.Text));
            lss.Sort();
            cbfrom.Items.Clear();
            cbTo.Items.Clear();
            foreach (ServerSession s in lss)
            {
                cbfrom.Items.Add(s.StartTime.ToLocalTime().ToString());
                cbTo.Items.Add(s.StartTime.ToLocalTime().ToString());
            }
            // From defaults to the second-to-last session and To to the last; with three sessions
            // From is 1 and To is 2, and with one session both are 0, so Next mode then reports
            // that there is no next session.
            if (cbfrom.Items.Count>=2)
            {
                cbfrom.SelectedIndex = cbfrom.Items.Count - 2;
            }
            else
            {
                cbfrom.SelectedIndex= cbfrom.Items.Count-1;

            }
            cbTo.SelectedIndex = cbTo.Items.Count - 1;
        }
        String ToFileName(String a)
        {
            string dateSeparator = DateTimeFormatInfo.CurrentInfo.DateSeparator;
            string timeseparator = DateTimeFormatInfo.CurrentInfo.TimeSeparator;
            // Removes the current culture's date and time separators so that a displayed session
            // time can go into a file name.
            return a.Replace(dateSeparator,"").Replace(timeseparator,"");
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Builds the controls
        /// </summary>
        void InitializeComponent()
        {
            this.btnGenerate = new System.Windows.Forms.Button();
            this.cbListLbl = new System.Windows.Forms.Label();
            this.cbServerList = new System.Windows.Forms.ComboBox();
            this.fromLbl = new System.Windows.Forms.Label();
            this.tolbl = new System.Windows.Forms.Label();
            this.cbfrom = new System.Windows.Forms.ComboBox();
            this.rbFromTo = new System.Windows.Forms.RadioButton();
            this.rbAllSessions = new System.Windows.Forms.RadioButton();
            this.cbTo = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnGenerate
            // 
            this.btnGenerate.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.btnGenerate.Location = new System.Drawing.Point(243, 143);
            this.btnGenerate.Name = "btnGenerate";
            this.btnGenerate.Size = new System.Drawing.Size(132, 25);
            this.btnGenerate.TabIndex = 35;
            this.btnGenerate.Text = "Generate the report...";
            this.btnGenerate.UseVisualStyleBackColor = true;
            this.btnGenerate.Click +=  (a, b) =>
            {
                if (rbFromTo.Checked && cbfrom.SelectedIndex > cbTo.SelectedIndex)
                {
                    MessageBox.Show(Resources.STR_ERR_RPTVIWER_WRONGSELECTION,
                         StringResolver.axq(1787423188), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                if (rbAllSessions.Checked && cbfrom.SelectedIndex == cbfrom.Items.Count - 1)
                {
                    MessageBox.Show(Resources.NoNextSession,
                       StringResolver.axq(1787423188), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                String server = cbServerList.Text;
                String pathToServer = ServerSessionHelper.GetServerSessionDir(ti.strLocalSavePath, ti.profileName, server, Globals.Edition);
                ReportHelper rh = new ReportHelper(cbServerList.Text, pathToServer, ti);
                rh.FilterSystem = false;
                rh.ShowEllaVanProgressBar = true;
                String from = ToFileName(cbfrom.Text);
                String to = ToFileName(cbTo.Text);
                
                String fileName = string.Format(Resources.STR_FORMAT_FILE_NAME, server, from, to);
                String savePath = rh.ShowSaveDialog(fileName);
                if (savePath != null)
                {
                    rh.GenerateReport(server,  ServerSessionKeeper.FilterClosed( cms.Get(ti.profileName, server)), cbfrom.SelectedIndex, rbFromTo.Checked? cbTo.SelectedIndex: cbfrom.SelectedIndex+1, savePath);
                    try
                    {
                        Process.Start(savePath);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo(StringResolver.axq(1787410111), e);
                    }
                }
                return;
            };
            // 
            // cbListLbl
            // 
            this.cbListLbl.AutoSize = true;
            this.cbListLbl.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.cbListLbl.Location = new System.Drawing.Point(0, 4);
            this.cbListLbl.Name = "cbListLbl";
            this.cbListLbl.Size = new System.Drawing.Size(93, 15);
            this.cbListLbl.TabIndex = 1;
            this.cbListLbl.Text = "Select a server:";
            // 
            // cbServerList
            // 
            this.cbServerList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbServerList.FormattingEnabled = true;
            this.cbServerList.Location = new System.Drawing.Point(108, 1);
            this.cbServerList.Name = "cbServerList";
            this.cbServerList.Size = new System.Drawing.Size(267, 21);
            this.cbServerList.TabIndex = 5;
            this.cbServerList.SelectedIndexChanged += (a,b) =>
            {
                GetServersList();
            };
            // 
            // fromLbl
            // 
            this.fromLbl.AutoSize = true;
            this.fromLbl.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.fromLbl.Location = new System.Drawing.Point(0, 76);
            this.fromLbl.Name = "fromLbl";
            this.fromLbl.Size = new System.Drawing.Size(65, 15);
            this.fromLbl.TabIndex = 20;
            this.fromLbl.Text = "Snapshot:";
            // 
            // tolbl
            // 
            this.tolbl.AutoSize = true;
            this.tolbl.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.tolbl.Location = new System.Drawing.Point(0, 48);
            this.tolbl.Name = "tolbl";
            this.tolbl.Size = new System.Drawing.Size(79, 15);
            this.tolbl.TabIndex = 10;
            this.tolbl.Text = "From session:";
            // 
            // cbfrom
            // 
            this.cbfrom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbfrom.FormattingEnabled = true;
            this.cbfrom.Location = new System.Drawing.Point(108, 45);
            this.cbfrom.Name = "cbfrom";
            this.cbfrom.Size = new System.Drawing.Size(267, 21);
            this.cbfrom.TabIndex = 15;
            // 
            // rbFromTo
            // 
            this.rbFromTo.AutoSize = true;
            this.rbFromTo.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbFromTo.Location = new System.Drawing.Point(108, 98);
            this.rbFromTo.Name = "rbFromTo";
            this.rbFromTo.Size = new System.Drawing.Size(47, 19);
            this.rbFromTo.TabIndex = 37;
            this.rbFromTo.Text = "To:";
            this.rbFromTo.UseVisualStyleBackColor = true;
            this.rbFromTo.CheckedChanged += (a,b)=>
            {
                this.cbTo.Enabled = this.rbFromTo.Checked;
            };
            // 
            // rbAllSessions
            // 
            this.rbAllSessions.AutoSize = true;
            this.rbAllSessions.Checked = true;
            this.rbAllSessions.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.rbAllSessions.Location = new System.Drawing.Point(108, 74);
            this.rbAllSessions.Name = "rbAllSessions";
            this.rbAllSessions.Size = new System.Drawing.Size(49, 19);
            this.rbAllSessions.TabIndex = 36;
            this.rbAllSessions.TabStop = true;
            this.rbAllSessions.Text = "Next:";
            this.rbAllSessions.UseVisualStyleBackColor = true;
            // 
            // cbTo
            // 
            this.cbTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbTo.Enabled = false;
            this.cbTo.FormattingEnabled = true;
            this.cbTo.Location = new System.Drawing.Point(174, 97);
            this.cbTo.Name = "cbTo";
            this.cbTo.Size = new System.Drawing.Size(201, 21);
            this.cbTo.TabIndex = 38;
            // 
            // TicketSCEventLogUserControl
            // 
            this.Controls.Add(this.rbFromTo);
            this.Controls.Add(this.rbAllSessions);
            this.Controls.Add(this.cbTo);
            this.Controls.Add(this.btnGenerate);
            this.Controls.Add(this.cbListLbl);
            this.Controls.Add(this.cbServerList);
            this.Controls.Add(this.fromLbl);
            this.Controls.Add(this.tolbl);
            this.Controls.Add(this.cbfrom);
            this.Name = "TicketSCEventLogUserControl";
            this.Size = new System.Drawing.Size(375, 168);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        System.ComponentModel.IContainer components;
        Label cbListLbl;
        ComboBox cbServerList;
        Label fromLbl;
        Label tolbl;
        ComboBox cbfrom;
        public Button btnGenerate;
        RadioButton rbFromTo;
        /// <summary>
        /// Checked by default; Next mode ends the report at the session after From, while rbFromTo
        /// enables cbTo.
        /// </summary>
        RadioButton rbAllSessions;
        ComboBox cbTo;
    }
}
