using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using sessioninterfaces;
using SCMLib.ApplicationHelpers;
using SCMLib.ServerSessions.Version0;
using EllaVanLib.TaskScheduler;

namespace SCMLib
{
    /// <summary>
    /// Helper class to get reports and compare reports
    /// </summary>
    public class ReportHelper : IProgressCounter
    {
        bool bFilterSystem = false;
        bool bShowEllaVanProgressBar = false;

        string strServerName;
        string m_strSessionDir;

        private DateTime m_DtFrom = DateTime.MinValue;
        private DateTime m_DtTo = DateTime.MaxValue;

        SCMLib.TaskInfo.Version2.CTaskInfo mTaskInfo;

        ReportGenerator _progressbar;

        /// <summary>
        /// Initializes ReportHelper class
        /// </summary>
        /// <param name="serverName">Server name</param>
        /// <param name="sessionDir">Path to the server session directory</param>
        /// <param name="taskInfo">Task information</param>
        public ReportHelper(string serverName, string sessionDir, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
        {
            strServerName = serverName;
            m_strSessionDir = sessionDir;
            mTaskInfo = taskInfo;
        }

        /// <summary>
        /// Gets or sets a value to turn on/off filter system changes during report generation.
        /// </summary>
        public bool FilterSystem
        {
            get { return bFilterSystem; }
            set { bFilterSystem = value; }
        }

        /// <summary>
        /// Gets or sets a value to turn on/off EllaVan Progress Bar.
        /// </summary>
        public bool ShowEllaVanProgressBar
        {
            get { return bShowEllaVanProgressBar; }
            set { bShowEllaVanProgressBar = value; }
        }

        /// <summary>
        /// Custom report period. The Start Date.
        /// </summary>
        public DateTime From
        {
            get { return this.m_DtFrom; }
            set { this.m_DtFrom = value; }
        }

        /// <summary>
        /// Custom report period. The End Date.
        /// </summary>
        public DateTime To
        {
            get { return this.m_DtTo; }
            set { this.m_DtTo = value; }
        }

        /// <summary>
        /// Creates and shows Save File Dialog. It will automatically fill the next file name and file extension fields.
        /// </summary>
        /// <param name="fileNameToSave">Filename to save.</param>
        /// <returns>File name selected or null if cancelled.</returns>
        public string ShowSaveDialog(string fileNameToSave)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.Filter = CommandTemplates.GenerateExportFilter();

                dlg.FileName = fileNameToSave;
                dlg.CheckFileExists = false;
                dlg.OverwritePrompt = true;
                dlg.CheckPathExists = true;
                dlg.Title = Properties.Resources.STR_SAVE_REPORT;
                if (dlg.ShowDialog() == DialogResult.OK)
                    return dlg.FileName;
                return null;
            }
        }
        /// <summary>
        /// Creates and shows Save File Dialog. It will automatically fill the next file name and file extension fields.
        /// </summary>
        /// <returns>File name selected or null if cancelled.</returns>
        public string ShowSaveDialog()
        {
            return ShowSaveDialog(Properties.Resources.WscrReport);
        }

        #region "PROGRESSBAR REPORTS"
        public int Percent
        {
            get
            {
                if (_progressbar != null)
                    return _progressbar.Percent;
                return 0;
            }
        }
        public string Step
        {
            get
            {
                if (_progressbar != null)
                    return _progressbar.Step;
                return string.Empty; ;
            }
        }
        #endregion
        // Wf-10533_start_7
        /// <summary>
        /// Generates report (.HTML) file and save it to disk
        /// </summary>
        /// <param name="serverName">Server short name</param>
        /// <param name="serverSessions">List of server sessions</param>
        /// <param name="firstSession">The index of the first session</param>
        /// <param name="secondSession">The index of the second session</param>
        /// <param name="outputFile">Path and file name to write report file to</param>
        public void GenerateReport(string serverName, List<ServerSession> serverSessions, int firstSession, int secondSession, string outputFile)
        {
            serverSessions.Sort();
            List<ServerSession> lSrvSessions = null;
            try
            {
                int iMinValue = Math.Min(firstSession, secondSession);
                int iMaxValue = Math.Max(firstSession, secondSession);
                lSrvSessions = serverSessions.GetRange( iMinValue, iMaxValue - iMinValue + 1);
            }
            catch (Exception)
            {
            }
            if (String.IsNullOrEmpty(serverName) || lSrvSessions == null)
            {
                string error = CScheduledTaskMaster.GetReportWarningNoSnapshots(); 

                MessageBox.Show(error, EllaVanLib.About.productCode, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
                GenerateReport(serverName, lSrvSessions, outputFile);
        }
        /// <summary>
        /// Generates report (.HTML) file and save it to disk
        /// </summary>
        /// <param name="serverName">Server short name</param>
        /// <param name="sessionRange">List of server sessions included in report range</param>
        /// <param name="outputFile">Path and file name to write report file to</param>
        public void GenerateReport(string serverName, List<ServerSession> sessionRange, string outputFile)
        {
            if (!bShowEllaVanProgressBar)
                _progressbar = new ReportGenerator(serverName, sessionRange, m_strSessionDir, outputFile, mTaskInfo);
            else
                _progressbar = new ReportGeneratorWithProgressBar(serverName, sessionRange, m_strSessionDir, outputFile, mTaskInfo);

            _progressbar.FilterSystem = bFilterSystem;
            _progressbar.From = this.m_DtFrom;
            _progressbar.To = this.m_DtTo;
            _progressbar.Generate();
        }

        //Wf-10533_end_7
    }
}
