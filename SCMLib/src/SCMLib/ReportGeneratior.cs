/*
 * Builds an HTML change report for one server from a list of recorded sessions, writes it to a
 * file and exposes progress through IProgressCounter. Each session's changes are read, passed
 * through a combining, time and omit filter chain, then through a per-session user filter. The
 * results are merged into one ChangeCollectionReader and given to HtmlReport2. When a newer
 * session has no recorded changes but both it and the previous session have snapshots, the changes
 * are produced by snapshot analysis and saved back into that session's file. A subclass runs the
 * same generation on a worker thread while a second thread shows Percent and Step on a
 * ProgressBarF and can abort the work.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using SCMLib.EventAnalysis;
using EllaVanLib;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Impl;
using SCMLib.Impl;
using SCMLib.EventAnalysis.Streams;
using SCMLib.EventAnalysis.Filters;
using SCMLib.Reporting;
using SCMLib.Properties;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;

namespace SCMLib
{
	/* менеджер для генерации отчётов
	 * */

	public class ReportGenerator : IProgressCounter
    {


        private readonly string directoryToAddReportExpanders;
        private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
        private readonly string outputFilePath;
        private readonly string workingDirPath;
        private readonly string serverName;
        private readonly List<ServerSession> sessionList;

        //progress bar
        private int percent;
        private string step = string.Empty;

        //time and filters
        private DateTime from;
        private DateTime to;
        private bool filterSystem;

		// Инициализация контекста запуска
	
        public ReportGenerator(string serverName, List<ServerSession> sessionList, string sessionDir, string outputFile, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
        {
            this.serverName = serverName;
            this.sessionList = sessionList;
            this.workingDirPath = sessionDir;
            this.outputFilePath = outputFile;
            // Temporary snapshot-analysis folders are created under this ReportExpanders subfolder
            // of the session directory and removed after each pair.
            this.directoryToAddReportExpanders = Funcs.Combine(sessionDir, Funcs.ReportExpanders);
            this.taskInfo = taskInfo;
        }

        public DateTime To
        {
            get { return to; }
            set { to = value; }
        }

        public DateTime From
        {
            get { return from; }
            set { from = value; }
        }

        public bool FilterSystem
        {
            get { return filterSystem; }
            set { filterSystem = value; }
        }

        /// <summary>
        /// When GenerateHtmlReport returns null, no file is written, but Step and Percent still end
        /// at ReportViewerEnd and 100.
        /// </summary>
        public virtual void Generate()
        {
            this.percent = 1;
            StringBuilder output = this.GenerateHtmlReport();

            if (output != null)
            {
                using (StreamWriter writer = new StreamWriter(this.outputFilePath))
                {
                    writer.Write(output.ToString());
                    writer.Close();
                }
            }

            this.step = Resources.ReportViewerEnd;
            this.percent = 100;
        }

        protected StringBuilder GenerateHtmlReport()
        {
            //create array of readers(from sessionList )
            //Merge them
            //Process them
            //Output them

            IReader<SCChangeElem> reader;
            // A session-processing failure is traced and shown in an error MessageBox, and null is
            // returned to Generate.
            try
            {
                reader = ProccesSessions();

            }
            catch ( Exception exc)
            {
                string message = string.Format(Resources.STR_ERR_REPORT_GENERATING, this.serverName, exc.Message);
                Tracer.TraceFormatInfo(Resources.STR_LOG_ERR_REPORT_GENERATING, exc);
                System.Windows.Forms.MessageBox.Show(message, Resources.STR_ERR,
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
                return null;
            }

            // The count only feeds the ReportViewerResult step text.
            ScObjCounter objCounter = new ScObjCounter(reader);
            objCounter.RefreshCount();
            int total = objCounter.GetNumOf();

            HtmlReport2 report = new HtmlReport2(new List<ServerSessions.Error>(), Globals.Edition, taskInfo.profileName);
            this.percent = 81;
            this.step = string.Format( Resources.ReportViewerResult,total);
            
            
            // Empty error lists are passed, so the report holds no session errors.
            report.AddReportData(reader, new List<ServerSessions.Error>() , serverName, false);
            this.percent = 91;
            this.step = Resources.ReportViewerWritingTo;

            return report.BuildViewerReport();
        }

        protected IReader<SCChangeElem> ProccesSessions()
        {
            IReader<SCChangeElem> totalReader = null;
            ScObjCounter counter;
            List<IReader<SCChangeElem>> list = new List<IReader<SCChangeElem>>();
            string[] mServers = {serverName};
            SidTranslator sidTranslator = new SidTranslator(mServers); 

                // With exactly one session, its own changes file is read directly. With two or
                // more, only the per-pair readers from the loop below are used.
                if (sessionList.Count == 1)
                {
                    try
                    {
                        ChangesFileReader reader = new ChangesFileReader(sessionList[0].Changes, workingDirPath);
                        totalReader = reader;
                        ScObjCounter cnt = new ScObjCounter(totalReader);
                        counter = cnt;
                        counter.RefreshCount();

                        list.Add ( PrepareReader(PrepareXFilter(totalReader), sessionList[0] ));
                    }
                    catch (Exception exc)
                    {
                        Tracer.TraceFormatInfo(Resources.STR_SESSION_CHANGE_FILE_LOADING_FAILED, sessionList[0].FileName, exc);
                    }
                }

            // Each pair, previous and current session, adds 90 / Count to percent using integer
            // division. With 4 sessions, the three pairs add 22 each, so percent goes from 1 to
            // 67.
            for (int i = 1; i < sessionList.Count; i++)
            {
                percent += 90 / sessionList.Count;
                step = String.Format(Resources.ReportViewerProgress, sessionList[i].StartTime.ToLocalTime());
                String currDir = null;
                try
                {
                    ServerSession oldSession = sessionList[i - 1];
                    ServerSession newSession = sessionList[i];
                    // Snapshot analysis runs only when the newer session has no changes yet and
                    // both sessions have snapshots. Its result is added to newSession.Changes and
                    // persisted, so a later run reads the stored changes instead.
                    if ((newSession.Changes.Count == 0) &&
                        (newSession.SystemSnapshots.Count != 0) &&
                        (oldSession.SystemSnapshots.Count != 0))
                    {
                        currDir = Funcs.Combine(this.directoryToAddReportExpanders, Path.GetRandomFileName());
                        Funcs.CreateDirectory(currDir);

                        SnapshotAnalysis sa = new SnapshotAnalysis(newSession.ServerName, currDir, taskInfo.Configuration , Globals.Edition, sidTranslator);

                        ChangesFile file = new ChangesFile(sa.AnalyseData(oldSession, newSession, this.workingDirPath, new List<ServerSessions.Error>()));
                        newSession.Changes.Add(file);

                        ServerSessionLoader.SaveToFile(newSession, Funcs.Combine(this.workingDirPath, newSession.FileName));

                    }

                    // The reader covers the current session's changes, whether they were recorded
                    // earlier or produced just above.
                    IReader<SCChangeElem> currProvider = PrepareReader(PrepareXFilter(new ChangesFileReader(newSession.Changes, workingDirPath)), sessionList[i]);

                    ScObjCounter cnt = new ScObjCounter(currProvider);
                    cnt.RefreshCount();

                    list.Add(currProvider);

                }
                catch (Exception ex)
                {
                    // A failing pair is traced and left out of the merged reader; the remaining
                    // pairs are still processed.
                    Tracer.TraceFormatInfo(Resources.STR_SESSIONS_COMPARISON_FAILED, sessionList[i - 1].FileName, sessionList[i].FileName, ex);
                }
                finally
                {
                    try
                    {
                        // currDir stays null when no analysis ran, and Directory.Exists(null)
                        // returns false, so nothing is deleted in that case.
                        if (Directory.Exists(currDir))
                            Directory.Delete(currDir, true);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo(Resources.STR_TEMP_DIR_FAILED_TO_DELETE, currDir, ex);
                    }
                }
                Tracer.TraceFormatInfo(Resources.STR_SESSIONS_COMPARED_SUCCESS, sessionList[i].StartTime, sessionList.Count);
            }
            // The list may be empty when there is no session, when only the single-session read
            // failed, or when every pair failed.
            return new ChangeCollectionReader(list);
        }

        /// <summary>
        /// Applies a UserStub filter seeded with the session's start time. It runs after the
        /// filters from PrepareXFilter, because it wraps their output.
        /// </summary>
        IReader<SCChangeElem> PrepareReader(IReader<SCChangeElem> reader, ServerSession session)
        {
            var filters = new List<Filter<SCChangeElem>>();
            filters.Add(new UserStub(session.StartTime));
            FilterChain<SCChangeElem> chain = new FilterChain<SCChangeElem>(filters);

            ConveyerToReader<SCChangeElem> retVal = new ConveyerToReader<SCChangeElem>(chain.CreateInputConveyer(new ReaderToConveyer<SCChangeElem>(reader)));
            return retVal;
        }

        /// <summary>
        /// Filters run in list order: modify combining, add/remove combining, then the time range.
        /// The omit filter from NoReportFile, keyed by profile and server, is added only when the
        /// file can be read.
        /// </summary>
        IReader<SCChangeElem> PrepareXFilter(IReader<SCChangeElem> reader)
        {
            var filters = new List<Filter<SCChangeElem>>();
            filters.Add(new ModifyCombiner(6000));
            filters.Add(new AddOrRemoveCombiner(6000));
            filters.Add(new TimeFilter(from, to, filterSystem));
            Filter<SCChangeElem> omitFilter;

            try
            {
                omitFilter = new OmitReportFilter(OmitReportFilter.ReadFile(Resources.NoReportFile),taskInfo.UnescapedProfileName , serverName);
                filters.Add(omitFilter);
            }
            catch (Exception exc)
            {
                Tracer.TraceFormatInfo(Resources.STR_FILE_CANNOT_BE_READ, Resources.NoReportFile, exc);
            }


            FilterChain<SCChangeElem> chain = new FilterChain<SCChangeElem>(filters);

            ConveyerToReader<SCChangeElem> retVal = new ConveyerToReader<SCChangeElem>(chain.CreateInputConveyer(new ReaderToConveyer<SCChangeElem>(reader)));
            return retVal;
        }


		#region IProgressCounter Members

		public int Percent
		{
            get { return this.percent; }
		}

		public string Step
		{
            get { return this.step; }
		}

		#endregion
	}

	/// <summary>
	/// Adds a modal progress bar with cancel support around the base report generation.
	/// </summary>
	public class ReportGeneratorWithProgressBar : ReportGenerator
	{
		private bool cancelled = false;
		private ProgressBarF progressBar = new ProgressBarF();

        public ReportGeneratorWithProgressBar(string serverName, List<ServerSession> sessionList, string sessionDir, string outputFile, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
            : base(serverName, sessionList, sessionDir, outputFile,taskInfo)
		{
		}
		public bool IsCanceled
		{
			get { return cancelled; }
			set { cancelled = value; }
		}

		/// <summary>
		/// The generator thread runs base.Generate. The progress thread polls every 500 ms and
		/// copies Percent and Step to the bar until the generator ends or the user cancels.
		/// </summary>
		public override void Generate()
		{
			Thread generatorThread = new Thread(new ThreadStart(this.generatorThreadMethod));
			Thread progressThread = new Thread(new ThreadStart(delegate()
				{
					while (generatorThread.IsAlive)
					{
						// The bar value is max / 100 * Percent in integer arithmetic. For example,
						// max 1000 and Percent 81 give 10 * 81 = 810.
						progressBar.ShowProgress(progressBar.max / 100 * this.Percent, this.Step);
						// On cancel, IsCanceled is set, the generator thread is aborted and the
						// bar is closed without the final fill.
						if (progressBar.doCancel)
						{
							IsCanceled = true;
							generatorThread.Abort();
							progressBar.Complete();
							return;
						}
						Thread.Sleep(500);
					}

					// A normal finish fills the bar to max before completing it.
					progressBar.ShowProgress(progressBar.max);
					progressBar.Complete();
				}
			));

			generatorThread.Start();
			progressThread.Start();
			// The bar is driven with NullLongTask, which does no work of its own; the report work
			// happens on generatorThread.
			this.progressBar.Do(new NullLongTask());
		}

		private void generatorThreadPhase()
		{
			base.Generate();
		}

		private void generatorThreadMethod()
		{
			this.generatorThreadPhase();
		}

		/// <summary>
		/// Empty ILongTask whose run and cancel steps do nothing, used only to drive
		/// ProgressBarF.Do.
		/// </summary>
		private sealed class NullLongTask : ILongTask
		{
			public void CancelTask()
			{
			}

			public void RunTask()
			{
			}
		}
	}
}
