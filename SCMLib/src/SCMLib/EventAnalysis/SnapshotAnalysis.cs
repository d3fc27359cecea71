/*
 * Compares the latest system snapshot of the previous session with the latest of the current one,
 * filters the differences and stores the surviving changes in a compressed changes file in the
 * session directory. WMIChangeBuilder produces the change list, SecurityEventAnalyzer then
 * receives it, and an AuditFilter2 conveyer passes the kept entries to an Accumulator. Failures
 * are added to the caller's error list instead of being thrown, so a changes file is still
 * written, possibly empty.
 */
using System;
using System.Collections.Generic;

using EllaVanLib.DataBase.Common;
using EllaVanLib.DataBase.SC;

using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;
using SCMLib.Impl;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;

using Error = SCMLib.ServerSessions.Error;
using SeverityLevel = SCMLib.ServerSessions.SeverityLevel;

namespace SCMLib.EventAnalysis
{
	public class SnapshotAnalysis {
		#region Class variables
		private string serverName;
		private EditionType edition;
		private string tempPath;
		private Configuration snapConf;
		private SidTranslator st;
		#endregion
		#region Constructors
		public SnapshotAnalysis(string serverName, string tempPath, Configuration conf, EditionType edition, SidTranslator st)
		{
			this.serverName = serverName;
			this.edition = edition;
			this.tempPath = tempPath;
			this.snapConf = conf;
			this.st = st;
		}
		#endregion

		/// <summary>
		/// Returns the closed accumulator, whose file name comes from currentSession for the given
		/// edition and lies in sessionDir.
		/// </summary>
		public Accumulator<SCChangeElem> AnalyseData(ServerSession previousSession, ServerSession currentSession, string sessionDir, List<Error> errorList) {
			Accumulator<SCChangeElem> acc = new Accumulator<SCChangeElem>(Funcs.Combine(sessionDir, currentSession.GenerateChangesFileName(edition)));
			
			// Stays null for a first session and is passed to the change builder as the previous
			// version.
			Version previousVersion = null;
			
			if (previousSession != null) {
				previousVersion = previousSession.Version;
			}
            WMIChangeBuilder wmiChangeBuilder = new WMIChangeBuilder(snapConf, previousVersion, st);
            
			SystemSnapshotFile prvSystemSnapshotFile = null;
            
			// Only the last snapshot of each session is compared; a session with no snapshots
			// leaves its side null.
			if (previousSession != null && previousSession.SystemSnapshots.Count > 0) {
                prvSystemSnapshotFile = previousSession.SystemSnapshots[previousSession.SystemSnapshots.Count - 1];
            }

			SystemSnapshotFile currSystemSnapshotFile = null;
            if (currentSession != null && currentSession.SystemSnapshots.Count > 0) {
                currSystemSnapshotFile = currentSession.SystemSnapshots[currentSession.SystemSnapshots.Count - 1];
            }
			
			List<ExtChange> wmiChangeList = new List<ExtChange>();
			try {
                // With either snapshot missing, the list stays empty and the written file holds no
                // entries.
                if (prvSystemSnapshotFile != null && currSystemSnapshotFile != null) {
					wmiChangeList = wmiChangeBuilder.Compare(sessionDir, prvSystemSnapshotFile, currSystemSnapshotFile, serverName);
					wmiChangeBuilder = null;
				}
            }
			catch (Exception ex) {
                Tracer.TraceFormatInfo("Failed to get differences from WMI snapshots for {0}. ({1})", serverName, ex);
				errorList.Add(new Error(SeverityLevel.Error, serverName, String.Format(Properties.Resources.DataAnalysisErrors, serverName, ex.Message)));
            }

			// Prepare audit analyzer data
			if (previousSession != null) {
				SecurityEventAnalyzer seAnalyser = new SecurityEventAnalyzer(currentSession, sessionDir);
				List<Error> seaErrorList = new List<Error>();
				try {
					seAnalyser.Analyze(wmiChangeList, st.Resolver, seaErrorList);
				}
				catch (Exception e) {
					Tracer.TraceFormatInfo(Properties.Resources.DataAnalysisErrors, currentSession.ServerName, e);
					errorList.Add(new Error(SeverityLevel.Error, currentSession.ServerName, String.Format(Properties.Resources.DataAnalysisErrors, currentSession.ServerName, e.Message)));
				}
				finally {
					// Errors the analyzer collected are kept even when it throws partway through.
					errorList.AddRange(seaErrorList);
				}
			}

			List<ExtChange> changes = new List<ExtChange>();
			AuditFilter2 auditFilter = new SCMLib.EventAnalysis.Filters.AuditFilter2(snapConf);
			OutputConveyer<ExtChange> oc = auditFilter.CreateOutputConveyer(new CollectionOutput<ExtChange>(changes));
			
			foreach(var elem in wmiChangeList)
				oc.Write(elem);
			
			// Flushing before reading the changes list lets the conveyer deliver everything
			// written; only each entry's inner Change is stored.
			oc.Flush();

			foreach(var elem in changes) {
				acc.Write(elem.Change);
			}
			
			acc.Close();
			return acc;
		}
	}
}
