/*
 * Builds an HTML change report for one server from a comparison of two dump files. Each report
 * section goes into its own StringBuilder, and read-only string properties expose the sections. A
 * caller either passes precomputed changes to CreateReportByChanges or calls CreateReport, which
 * compares the previous and current dumps through SCAudit, sorts the change list and renders one
 * table row per change. Both entry points reset the first-run and no-change flags and append the
 * footers, then choose between first-run text, a no-changes notice or the change table.
 * StandartBuilding joins the sections into one page, and static counters let several instances add
 * their counts into a shared summary.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Security;
using System.Security.AccessControl;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using System.Web;
using System.Diagnostics;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

namespace SCMLib
{
	public class ReportPuzzle
	{
		/// <summary>
		/// Static totals shared by every instance. They grow only while isAccumulateSummary is set,
		/// and only InitAccumulateSummary zeroes them, so a caller resets them before starting a
		/// new batch of servers.
		/// </summary>
		public static Int64			accumAdded;
		public static Int64			accumRemoved;
		public static Int64			accumModified;

		/// <summary>
		/// Section buffers are only appended to and never cleared, except the three body buffers
		/// that CreateReport replaces on failure. Calling a Create method twice on one instance
		/// therefore repeats sections such as the footers.
		/// </summary>
		private StringBuilder		header  = new StringBuilder();    /// Just text for report
		private StringBuilder		footer = new StringBuilder();
		private StringBuilder		bodyHeader  = new StringBuilder();
		private StringBuilder       bodyHeaderAlternate = new StringBuilder();
		private StringBuilder		bodyFooter = new StringBuilder();
		private StringBuilder		bodyColumnNames = new StringBuilder();
		private StringBuilder		bodyRows = new StringBuilder();
		private StringBuilder		noChanges = new StringBuilder();
		private StringBuilder		summary = new StringBuilder();
		private StringBuilder       policy = new StringBuilder();

		private System.Collections.Generic.List<string> 
									errors = new System.Collections.Generic.List<string>();

		/// <summary>
		/// The change list being rendered; it stays null when no comparison result is available.
		/// </summary>
		private ArrayList			fsito = null;
		private bool				nochanged = false;

		/// <summary>
		/// Only the first-run methods set this, to Success or Warnings; None marks a normal
		/// comparison report.
		/// </summary>
		private	ReportFirstRunResult 
									firstRunResult = ReportFirstRunResult.None;
		private bool				accumulateSummary = false;
		private string              dumpPathPrev = string.Empty;
		private string              dumpPath = string.Empty;
		private EllaVanLib.DataBase.SC.SCChanges  fsChanges;
		private bool                reportDlg = false;
		private bool                attached = false;
		private bool				auditProblem = false;
		private string				modernGroup = string.Empty;
		private string				serverNameValue = string.Empty;

		public EllaVanLib.ProgressBarF  pbar = null;
		/// <summary>
		/// ThrowException checks this together with the progress bar's own cancel flag, but only
		/// while pbar is set.
		/// </summary>
		private bool isCancel = false;
		/// <summary>
		/// ThrowException uses this text as the exception message. CreateReport compares e.Message
		/// against it so that a cancellation is traced as information, not as an error.
		/// </summary>
		public string sTaskCanceled = "task canceled.";
		public bool bNotifier = false;

		/// <summary>
		/// These are used only to add a "step current of max" suffix to the progress title when
		/// maxProgressStage is above 1.
		/// </summary>
		public int			        currentProgressStage = 1;
		public int			        maxProgressStage = 1;
		/// <summary>
		/// Both dump paths are left empty, so CreateReport throws unless isAttach is set; this form
		/// fits CreateReportByChanges.
		/// </summary>
		public ReportPuzzle()
		{
            dumpPathPrev = dumpPath = "";
		}

		public ReportPuzzle(string pathDumpPrev, string pathDump)
		{
			this.dumpPathPrev = pathDumpPrev;
			this.dumpPath = pathDump;
		}
		/////////////////////////////
		/// RESULTS
        public string    reportHeader		{ get { return header.ToString(); } } 
        public string    reportFooter	{ get { return footer.ToString(); } }
        public string    reportBodyHeader	{ get { return bodyHeader.ToString(); } }
		public string    reportBodyHeaderAlternate
												{ get { return bodyHeaderAlternate.ToString(); } }
        public string    reportBodyFooter	{ get { return bodyFooter.ToString(); } }
        public string    reportBodyColumnNames 
												{ get { return bodyColumnNames.ToString(); } }
	    public string    reportBodyRows	{ get { return bodyRows.ToString(); } }
	    public string    reportNoChanges	{ get { return noChanges.ToString(); } }
	    public string    reportSummary		{ get { return summary.ToString(); } }
        public string    reportPolicy		{ get { return policy.ToString(); } }
        public System.Collections.Generic.List<string> 
					     reportErrors			{ get { return errors; } }
		////  ITO RESULTS
		public bool			isNoChanges			{ get { return nochanged; } } // Nothing has changed
		public	ReportFirstRunResult resultFirstRun	{ get { return firstRunResult; } }
		public bool			isAccumulateSummary	{ get { return accumulateSummary; } set { accumulateSummary = value; } }
		public string		pathDumpPrev		{ get { return this.dumpPathPrev; } } // Prev
		public string       pathDump					{ get { return dumpPath; } } // Curr

		public EllaVanLib.DataBase.SC.SCChanges   fschanges		{ get { return fsChanges; } }
		public bool         flgReportDlg		{ get { return reportDlg; } set { reportDlg = value; } }
		public bool         isAttach			{ get { return attached; } set { attached = value; } }
		public bool         isAuditProblem		{ get { return auditProblem; } set { auditProblem = value; } }
        public string       serverName	{ get { return serverNameValue; } set { serverNameValue = value; } }
		public bool			isCanceled			{ get { return isCancel; } set { isCancel = value; } }

		/// <summary>
		/// Renders a report from changes computed elsewhere instead of comparing dumps. With init
		/// set, it only checks the first-run condition and writes the no-change notice. Otherwise
		/// it takes changes.changes, or null, as the list and runs ChChangedSequence. Unlike
		/// CreateReport, it never calls ReportHeader, so the header stays empty.
		/// </summary>
		public void CreateReportByChanges( EllaVanLib.DataBase.SC.SCChanges changes, bool init )
		{
			fsChanges = changes;

			try
			{
				firstRunResult = ReportFirstRunResult.None;
				// Assumed true until ChChangedSequence finds a non-empty change list.
				nochanged = true;
				BodyFooter();
				ReportFooter();

				if( init ){
					if( IsItFirstRun( pathDump ) )
					{ 
						ReportFirstRunHeadError();
						ReportFirstRunTailError();
					}
					ResultNoChange();
				}
				else
				{
					fsito = changes != null ? changes.changes : null;
					ChChangedSequence();
				}
			}
			catch( Exception e )
			{
				// Keeps the first, more specific message, because CalcChanges and
				// ChChangedSequence record their own error before rethrowing.
				if (reportErrors.Count == 0)
					this.reportErrors.Add(string.Format(Strings.FScript["SKIP"], serverName, (e.Message + e.StackTrace)));
				Trace.TraceInformation("SCMLIB: Can't create report '" );
			}

		} 

		/// <summary>
		/// Main entry point: compares pathDumpPrev with pathDump and fills every section. The
		/// header is written last because ReportHeader reads firstRunResult and the error list set
		/// during the run. fsc receives the computed changes so the caller can reuse them.
		/// </summary>
		public void CreateReport(ref EllaVanLib.DataBase.SC.SCChanges fsc)
		{
			try
			{
				firstRunResult = ReportFirstRunResult.None;
				nochanged = true;
				BodyFooter();
				ReportFooter();

				// A missing current dump is an error unless the server is attached, in which case
				// it is handled as a first run or as no change.
				if( !File.Exists( this.pathDump ) )
				{
                    if (!isAttach)
                    {
                        throw new System.Exception("-error File '" + pathDump + "' is not found, not exist");
                    }
					// on first run 
					if( IsItFirstRun( pathDump ) )
					{ 
						ReportFirstRunHeadError();
						ReportFirstRunTailError();
					}
					ResultNoChange();

				}
				else
				{
					ProgressBar0();
					CalcChanges();
                    // fsc is assigned after CalcChanges, so it is left untouched if the comparison
                    // throws. With an empty pathDumpPrev, CalcChanges compares nothing and fsc
                    // gets whatever fsChanges already held.
                    fsc = fsChanges;
					ChChangedSequence();

				}
			}
			catch( Exception e )
			{
                // Drops the partial table output, so a failed or canceled run shows no half-built
                // table; the footers remain.
                bodyRows = new StringBuilder();
                bodyFooter = new StringBuilder();
                bodyColumnNames = new StringBuilder();

                if (reportErrors.Count == 0)
                    this.reportErrors.Add(string.Format(Strings.FScript["SKIP"], serverName, (e.Message + e.StackTrace)));

                if (e.Message == sTaskCanceled)
                    Trace.TraceInformation("SCMLIB: Task is manual canceled" + e.Message);
                else
                    Trace.TraceError("SCMLIB: Could't create report with exception " + e.Message + " " + e.StackTrace);
            }
			// This runs even after a failure, so the report always gets a header that shows
			// success, errors or the first-run state.
			try
			{
				ReportHeader();
			}
			catch (Exception e)
			{
				reportErrors.Add("-Problem with report generation " + serverName + " " + e.Message);
			}
		}

		/// <summary>
		/// A run counts as first when the given dump does not exist and its directory holds fewer
		/// than two files ending in the dump extension plus ".xml". For example, one such file
		/// returns true and two return false. An existing dump always returns false.
		/// </summary>
		private bool IsItFirstRun( string i )
		{
			if( System.IO.File.Exists( i ) )
				return false;

			string dnReport = System.IO.Path.GetDirectoryName( i );
			string[] files = System.IO.Directory.GetFiles( dnReport, "*" + Globals.DumpFileExt() + ".xml" );

			return ( files.Length < 2 ) ? true : false;
		}

		/////////////////////////////////////////////////
		private void ProgressBar0()
		{
			if( pbar != null)
			{
                string stage = string.Empty;
                // For example, stage 2 of 3 appends " - " plus MULTISTEPOPERATION filled with "2"
                // and "3"; a single-stage run adds nothing.
                if (maxProgressStage > 1)
                {
                    string stageTempl = " - " + string.Format(Strings.ProgressDlg["MULTISTEPOPERATION"],
                        currentProgressStage.ToString(), maxProgressStage.ToString());
                    stage = stageTempl;
                }
                if (String.IsNullOrEmpty(pbar.title))
                    pbar.title = Strings.Progress_["PROCESS"];
                pbar.ShowTitle(pbar.title + stage);
				pbar.ShowProgress( 0, String.Empty );
			}
		}

		/// <summary>
		/// Runs only when a previous dump path is given. SCAudit compares the two dumps, the server
		/// name is taken from the result, and the list is sorted with SCChangeElemComparer. The
		/// bar's remaining range is split into three steps of size d: max 100 and current 40 give d
		/// = 20, moving the bar to 60, 80 and 100. Errors are recorded as SRVERROR and rethrown to
		/// CreateReport.
		/// </summary>
		private void CalcChanges()
		{
            try
            {
                fsito = null;
                SCAudit   in1 = new SCAudit(); 
                ///// FIND DIFFRENCE
                if( !String.IsNullOrEmpty( pathDumpPrev ) )
                {
                    if( pbar != null )
                        in1.pbar = pbar;
                    fsChanges = in1.CompareDBs( pathDumpPrev, pathDump );
                    // Cancellation is checked between stages so that a long comparison can stop
                    // before sorting.
                    ThrowException();
                    fsito = fsChanges.changes;
                    ///////// Comparer
                    SCChangeElemComparer tDet = new SCChangeElemComparer();
                    serverName = fsChanges.strServerName;
                    int d = 1;
                    if( pbar != null)
                    {
                        // A full bar left over from the compare is rewound to 0 so the three steps
                        // have room.
                        if (pbar.current >= pbar.max)
                            pbar.current = 0;
                        d = (pbar.max - pbar.current) / 3; // comparer, implement query, try catch
                        // d is clamped to 1 when fewer than three units remain; for example, max
                        // 100 and current 99 give 0, raised to 1.
                        if (d < 1)
                            d = 1;
                        Trace.TraceInformation("SCMLIB: Progressbar state=, " + pbar.max + ", " + pbar.current + ", " + d);
                        pbar.ShowProgress(pbar.current, string.Format(Strings.Progress["READCHANGES"], string.Empty));
                    }
                    System.IO.Directory.GetParent( pathDumpPrev ).ToString();
                    
                    ThrowException();

                    if( pbar != null)
                    {
                        ThrowException();
                        pbar.ShowProgress( pbar.current + d );
                    }
                    fsito.Sort( tDet );
                    
                    if( pbar != null)
                    {
                        ThrowException();
                        pbar.ShowProgress ( pbar.current + d );
                    }
                    if( pbar != null)
                    {
                        ThrowException();
                        pbar.ShowProgress( pbar.current + d );
                    }
                }
            }
            catch( Exception e )
            {
                reportErrors.Add(string.Format(Strings.FScript["SRVERROR"], serverName, e.Message) );
                throw;
            }
		}

		/// <summary>
		/// Closes the table opened by BuildBodyColumnName; this is appended on every run, even when
		/// no table was opened.
		/// </summary>
		private void BodyFooter()
		{
			bodyFooter.Append( "</TABLE>" );
		}

		private void ReportFooter()
		{
			footer.Append( Strings.Report["COPYRIGHT"] );
			footer.Append( Strings.Report["FOOTER"] );
		}

		/// <summary>
		/// Both first-run methods set firstRunResult to Warnings for an attached server and to
		/// Success otherwise. The head text goes to bodyHeader and the tail text to
		/// bodyHeaderAlternate.
		/// </summary>
		private void ReportFirstRunHeadError()
		{
			if( this.attached )
			{
				firstRunResult = ReportFirstRunResult.Warnings;
				bodyHeader.Append( Strings.Report["FIRSTRUNATTACH"] );
			}
			else
			{
				firstRunResult = ReportFirstRunResult.Success;
				bodyHeader.Append( Strings.Report["FIRSTRUN"] );
			}

			bodyHeader.Append( " - " + Strings.Report["FSSERVER"] );
		}

		private void ReportFirstRunTailError()
		{
			if( this.attached )
			{
				firstRunResult = ReportFirstRunResult.Warnings;
				bodyHeaderAlternate.Append( Strings.Report["FIRSTRUNATTACH2"] );
			}
			else
			{
				firstRunResult = ReportFirstRunResult.Success;
				bodyHeaderAlternate.Append( Strings.Report["FIRSTRUN2"] );
			}
			bodyHeaderAlternate.Append( " - " + Strings.Report["FSSERVERTAIL"] );
		}

		/// <summary>
		/// Only a normal run, with firstRunResult None, gets a status line. An audit problem takes
		/// precedence over attached, and attached takes precedence over the success-or-errors
		/// choice, which depends on whether reportErrors is empty.
		/// </summary>
		private void ReportHeader()
		{
			header.Append( Strings.Report["SUMMARYREPORT"] );
			ReportPolicy();
			if( firstRunResult == ReportFirstRunResult.None )
			{
				if( isAuditProblem )
				{
					header.Append( Strings.Report["AUDITPROBLEM"] + "<P>" );
					return;
				}
				if( isAttach )
				{
					header.Append( Strings.Report["ATTACHED"] + "<P>" );
					return;
				}
				if( reportErrors.Count == 0 )
					header.Append( Strings.Report["SUCCESS"] );
				else
					header.Append( Strings.Report["ERRORS"] + "<P>" );
			}
		}

		/// <summary>
		/// Builds the policy text. In the full version under evaluation, the days-left notice also
		/// goes into the header. The policy copies are skipped while flgReportDlg is set, and the
		/// server group line appears only when modernGroup is non-empty.
		/// </summary>
		private void ReportPolicy()
		{
			string evalNotice = "<P>This is an evaluation version. {0} day(s) left.<P>";
			int daysLeft = 0;
			daysLeft = Program.m_lh.GetDaysLeft();
			evalNotice = string.Format( evalNotice, daysLeft );

			if( !flgReportDlg )
				policy.Append( Strings.Report["SUMMARYREPORT"] );
			if( Program.m_bFullVersion && Program.m_lh.IsEval() )
			{
				header.Append( evalNotice );
				if( !flgReportDlg )
					policy.Append( evalNotice );
			}
			if( !string.IsNullOrEmpty( modernGroup ) )
				policy.Append( string.Format( Strings.Report["SERVERGROUP"], serverName, modernGroup ) );
		}

		/// <summary>
		/// In accumulation mode, the counts go to the static totals and no summary is written for
		/// this report; AccumulatedSummary writes the totals later. Otherwise, the summary shows
		/// this report's own counts.
		/// </summary>
		private void AccumulateSummary()
		{
			if( isAccumulateSummary )
			{
				accumAdded += fschanges.added;
				accumRemoved += fschanges.removed;
				accumModified += fschanges.modified;
				return;
			}
			string added = fschanges.added.ToString();
			string removed = fschanges.removed.ToString();
			string modified = fschanges.modified.ToString();
			summary.Append( "<P>Added: " + added + ", removed: " + removed + ", modified: " + modified + "<P>" );
		}

		public static void InitAccumulateSummary()
		{
			accumAdded = 0;
			accumRemoved = 0;
			accumModified = 0;
		}

		/// <summary>
		/// Writes the shared totals into this instance's summary; it belongs after all accumulating
		/// reports are built.
		/// </summary>
		internal void AccumulatedSummary()
		{
			summary.Append( "<P>Added: " + accumAdded + ", removed: " + accumRemoved + ", modified: " + accumModified + "<P>" );
		}

		private void BuildBodyHeader()
		{
			if( Program.m_bFullVersion )
				bodyHeader.Append( string.Format( Strings.Report["CHANGES"] ) + "<P>" );
			else
				bodyHeader.Append( string.Format( Strings.Report["CHANGESLIGHT"] ) + "<P>" );
		}

		private void BuildBodyColumnName()
		{
			bodyColumnNames.Append( "<TABLE width=\"100%\" cellSpacing=\"0\" cellPadding=\"2\" border=\"0\"><TR><TH></TH><TH>Server</TH><TH>Path</TH><TH>Details</TH></TR>" );
		}

		/// <summary>
		/// Builds rows of report table which contains differences
		/// </summary>
		/// <param name="i"></param>
		/// <param name="ccount"></param>
		private void BodyProgressBar( EllaVanLib.DataBase.SC.SCChangeElem i, Int64 ccount )
		{

            // Renders one change as a table row: an icon cell for the change type, then the
            // server, path and details cells. ccount alternates the background, with even rows
            // light grey and odd rows white.
            string color = Strings.HTML["COLOR"];

           	////////////  COLOR
            string rowColor = ccount % 2 == 0 ? "#f5f5f5 " : "#ffffff ";
            bodyRows.Append( "<TR bgColor=" + rowColor + ">" );
			
			switch( i.ctChangeType )
			{
			case EllaVanLib.DataBase.ChangeType.Added:
				bodyRows.Append( "<TD align=middle valign=\"middle\"><IMG align=\"top\" hspace=\"0\" border=\"0\" alt=\"\" src=\"images/sm_Added.gif\"></TD>" );
				break;
			case EllaVanLib.DataBase.ChangeType.Deleted:
				bodyRows.Append( "<TD align=middle valign=\"middle\"><IMG align=\"top\" hspace=\"0\" border=\"0\" alt=\"\" src=\"images/sm_Del.gif\"></TD>" );
				break;
			case EllaVanLib.DataBase.ChangeType.Modified:
				bodyRows.Append( "<TD align=middle valign=\"middle\"><IMG align=\"top\" hspace=\"0\" border=\"0\" alt=\"\" src=\"images/sm_Modif.gif\"></TD>" );
				break;
			// Other change types get no icon cell, so their row has one cell fewer than the column
			// header.
			default:
				break;
			}
            ///////// Report of changed attributtes - BEGIN
			string when = color;
            if (Program.m_bFullVersion)
            {
                if (when == null || when.Length == 0)
                {
                    string modified = string.Empty;
                    if (i.ctChangeType == ChangeType.Modified && !IsItOwnerPropertyChanged(i))
                        modified = " (modified)";

                    when = "Date" + modified;
                }
                if (i.when != DateTime.MinValue)
                {
                    System.DateTime dt = i.when.ToLocalTime();
                    dt.ToString();
                }
                else if (!String.IsNullOrEmpty(i.WhenChanged))
                {
                    try
                    {
                        System.DateTime dt = Repository_Utils.ParseDateTime(i.WhenChanged);
                        dt.ToString();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            string objectType = i.strObjectType != null ? AD_Utils.UnescapeString(i.strObjectType) : null;
			if (objectType == null || objectType.Length == 0)
				objectType = "&nbsp;";

            string path = i.strObjectPath;
			// An empty path becomes a non-breaking space so the cell keeps its height; any other
			// path is HTML-encoded.
			if (path == null || path.Length == 0)
				path = "&nbsp;";
			else
				path = HttpUtility.HtmlEncode( path );
			
			bodyRows.Append( "<TD bgColor=" + rowColor + ">"
                                + HttpUtility.HtmlEncode( serverName ) + "</TD><TD bgColor=" + rowColor + ">"
                                + path + "</TD><TD bgColor=" + rowColor + ">" );
			// Each detail not marked deleted is shown by comparing the quoted old and new values.
			// Equal values print once, and two non-empty values print "from old to new". When one
			// side is empty, only the other side prints: an old value of null and a new value of
			// "x" give l = "''" and c = "'x'", so only 'x' appears.
			if( i.arrDetails.Count > 0 )
			{
				foreach( EllaVanLib.DataBase.SC.SCChangeDetails ii in i.arrDetails )
				{
					if( ii.bDeleted )
						continue;
					string l = "'" + AD_Utils.UnescapeString(( ii.strOldVal != null ? ii.strOldVal : string.Empty )) + "'";
					string c = "'" + AD_Utils.UnescapeString(( ii.strNewVal != null ? ii.strNewVal: string.Empty )) + "'";
					string propName = EncodeText( ii.strPropName );
					if( l == c )
					{
						bodyRows.Append( "<b>" + propName + "</b>: " + EncodeText( l ) + "<br>" );
					} else if ( l != "''" && c != "''" )
						bodyRows.Append ( "<b>" + propName + "</b>: " + "from " + EncodeText( l ) + " to " + EncodeText( c ) + "<br>" );
					else if ( l == "''" )
					{
						bodyRows.Append( "<b>" + propName + "</b>: " + EncodeText( c ) + "<br>" );
					} else if ( c == "''" )
					{
						bodyRows.Append( "<b>" + propName + "</b>: " + EncodeText( l ) + "<br>" );
					}
				}
			} else {
				// A row with no details shows a dash in the details cell.
				bodyRows.Append( "-" );
			}
			bodyRows.Append( "</TR>" );
		}

		////////////////////////////////////////////////
		private void ResultNoChange()
		{
			// Adds a line break before the notice when first-run text comes before it.
			nochanged = true;
			if( firstRunResult != ReportFirstRunResult.None )
				noChanges.Append( "<br>" );
			noChanges.Append( string.Format( Strings.Report["NOCHANGES"] ) + "<br>" );
		}

		/// <summary>
		/// Chooses between first-run output and the change table. In a first run, the no-change
		/// notice is added only when there is no previous dump path. Otherwise, nochanged reflects
		/// whether the list is empty, each change becomes a row, and the summary is added when a
		/// previous dump path exists. Errors are recorded as SCHANAL and rethrown.
		/// </summary>
		private void ChChangedSequence()
		{
            try
            {
                if (IsItFirstRun(pathDump))
                {
                    ReportFirstRunHeadError();
                    ReportFirstRunTailError();
                    if (pathDumpPrev.Length == 0)
                        ResultNoChange();
                }
                else
                {
                    nochanged = fsito == null || fsito.Count == 0;

                    if (fsito != null && fsito.Count != 0)
                    {
                        BuildBodyHeader();
				
                        BuildBodyColumnName();
			
                        //// one of reports 
                        Int64 ccount = 0; 
                        int seql = 0;
                        int div = 1;
                        if (pbar != null)
                        {
                            pbar.min = 0;
                            // The bar is rescaled to the number of changes, with a minimum of 1,
                            // so each rendered row counts as one unit.
                            pbar.max = fsito.Count;
                            if (pbar.max < 1)
                                pbar.max = 1;
                            seql = pbar.current;
                            // Progress is shown once every div items, about a hundred updates in
                            // all. For example, 2500 changes give div 25; the last item always
                            // updates because seql equals max there.
                            div = pbar.max / 100;
                            if (div < 1)
                                div = 1;
                        }
                        foreach( EllaVanLib.DataBase.SC.SCChangeElem change in fsito )
                        {
                            ThrowException();
                            if (pbar != null)
                            {
                                seql++;
                                if (seql % div == 0 | seql == pbar.max)
                                    pbar.ShowProgress(seql, string.Format(Strings.Progress["BUILDREPORT1"], pbar.current.ToString()));
                            }
                            // Show Body
                            BodyProgressBar(change, ccount);

                            ccount++;
                        }
                    }
                    else
                    {
                        ResultNoChange();
                    }
				
                    // Added, Deteied, Modified stories
                    if (!String.IsNullOrEmpty(pathDumpPrev))
                        AccumulateSummary();
                }
            }
            catch( Exception e )
            {
                this.reportErrors.Add(string.Format(Strings.FScript["SCHANAL"], serverName, e.Message));
                throw;
            }
		}


		/// <summary>
		/// Turns a cancel request into an ApplicationException carrying sTaskCanceled. Without a
		/// progress bar, no cancellation is ever raised.
		/// </summary>
		private void ThrowException()
		{
			if(pbar != null)
			{
				if(isCanceled || pbar.doCancel == true)
				{
					Trace.TraceInformation("SCMLIB: Throw exception for reporter");
				    throw new System.ApplicationException(sTaskCanceled);
				}
			}
		}
        private bool IsItOwnerPropertyChanged(EllaVanLib.DataBase.SC.SCChangeElem val)
        {
            return true;
        }

        /// <summary>
        /// Underscores become spaces before HTML encoding; for example, "last_name" is shown as
        /// "last name".
        /// </summary>
        private static string EncodeText(string value)
        {
            return HttpUtility.HtmlEncode( value.Replace( '_', ' ' ) );
        }

		/// <summary>
		/// Assembles the full page in a fixed order: the header, then each error followed by a
		/// break, then the body header. The no-changes text follows only when nothing changed, then
		/// the column names, rows and table close. Last come the summary for a change report, or a
		/// break when nothing changed, and the footer. bodyHeaderAlternate and policy are not
		/// included.
		/// </summary>
		public string StandartBuilding()
		{
			StringBuilder result = new StringBuilder();
			result.Append( reportHeader );
			if( reportErrors.Count > 0 )
			{
				foreach( string error in reportErrors )
					result.Append( error + "<br>" );
			}
			result.Append( reportBodyHeader );
			if( isNoChanges )
				result.Append( reportNoChanges );
			result.Append( reportBodyColumnNames );
			result.Append( reportBodyRows );
			result.Append( reportBodyFooter );
			if( isNoChanges )
				result.Append( "<br>" );
			else
				result.Append( reportSummary );
			result.Append( reportFooter );
			return result.ToString();
		}
	}
}
