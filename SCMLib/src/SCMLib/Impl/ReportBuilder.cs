/*
 * Builds the HTML email report for a task from the sessions collected on each server. For each
 * DataSaver it finds the server's session folder and previous session. It reads the session's
 * change file through a chain of combining and omitting filters. It then adds the filtered
 * changes, with the session's errors, to one HtmlReport2. The result is a list holding a single
 * EmailReport.
 */
using System;
using System.Collections.Generic;
using System.IO;

using EllaVanLib.DataBase.SC;

using SCMLib.Reporting;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.DataCollecting;
using SCMLib.EventAnalysis.Streams;
using SCMLib.EventAnalysis.Filters;

namespace SCMLib.Impl
{
    public class ReportBuilder
    {
        SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
        string tempPath;
        EditionType edition;
        public ReportBuilder(SCMLib.TaskInfo.Version2.CTaskInfo taskInfo, string tempPath, EditionType edition)
		{
            this.taskInfo = taskInfo;
            this.tempPath = tempPath;
            this.edition = edition;
        }

        public List<EmailReport> BuildReport2(List<DataSaver> dsList, List<Error> commonErrors)
        {
            List<EmailReport> res = new List<EmailReport>();
            HtmlReport2 hr2 = null;
            // Path.GetRandomFileName gives a new folder name under the temp path on each call.
            string tempSubDir = Funcs.Combine(tempPath, Path.GetRandomFileName());
            Funcs.CreateDirectory(tempSubDir);
            hr2 = new HtmlReport2(commonErrors, Globals.Edition, taskInfo.profileName);
            
            foreach (DataSaver ds in dsList)
            {
                string serverName = ds.ServerName;
                string serverDir = ServerSessionHelper.GetServerSessionDir(taskInfo.strLocalSavePath, taskInfo.profileName, serverName, Globals.Edition);
                ServerSession session = ds.Session;
                ServerSession previousSession = ServerSessionHelper.GetPreviousSession(serverDir, ds.Session);
                Tracer.TraceFormatInfo("Build report for session {0}", Funcs.Combine(serverDir, session.FileName));
                Tracer.TraceFormatInfo("and session {0}", previousSession != null ? Funcs.Combine(serverDir, previousSession.FileName) : "without previous session");

                try
                {
                    // Without a previous session, the server's data is reported as initial.
                    bool initial = previousSession == null;
                    // since we filter changes, we need to apply filters at getting a report
                    IReader<SCChangeElem> report = getReportFilter(session, serverDir);
                    // Session errors are filtered by the unescaped profile name before they reach
                    // the report.
                    hr2.AddReportData(report, ds.Session.FilterErrors(taskInfo.UnescapedProfileName), serverName, initial);
                }
                catch (Exception ex)
                {
                    // A failure for one server is traced and recorded as an error on its
                    // DataSaver, and the loop goes on with the next server.
                    Tracer.TraceFormatInfo("Exception at ReportBuilder.BuildReport2: serverName = {0}, ex = {1}", ds.ServerName, ex);
                    ds.AddError(new SCMLib.ServerSessions.Error(SeverityLevel.Error, ds.ServerName, ex.Message));
                }
            }
            // A report is built even when every server failed, from the common errors given at
            // construction.
            EmailReport er = new EmailReport();
            er.ReportBody = hr2.BuildEmailReport();
            res.Add(er);
            return res;
        }

        private IReader<SCChangeElem> getReportFilter(ServerSession session, string serverDir)
        {
            SCMLib.EventAnalysis.Streams.ChangesFileReader cfr = new ChangesFileReader(session.Changes, serverDir);

            // Filters are listed in the order they are handed to FilterChain: the two combiners,
            // UserStub with the session start time, then the omit filter if its list loads.
            List<SCMLib.EventAnalysis.Streams.Filter<SCChangeElem>> filters = new List<SCMLib.EventAnalysis.Streams.Filter<SCChangeElem>>();
            filters.Add(new ModifyCombiner(6000));
            filters.Add(new AddOrRemoveCombiner(6000));
            filters.Add(new UserStub(session.StartTime));
            try
            {
                OmitReportFilter orf = new OmitReportFilter(OmitReportFilter.ReadFile(OmitReportFilter.OmitReportListName), taskInfo.UnescapedProfileName, session.ServerName);
                filters.Add(orf);
            }
            catch (Exception ex)
            {
                // If the omit list cannot be read, the error is traced and the report is built
                // without omit rules.
                Tracer.TraceFormatInfo("Exception at ReportBuilder.getReportFilter: filter {0} error {1}", OmitReportFilter.OmitReportListName, ex);
            }
            FilterChain<SCChangeElem> fc = new FilterChain<SCChangeElem>(filters);
            // Wraps the file reader as a conveyer, feeds it into the chain, and turns the chain's
            // output back into a reader, so the report pulls changes that have passed the filters.
            ConveyerToReader<SCChangeElem> res = new ConveyerToReader<SCChangeElem>(fc.CreateInputConveyer(new ReaderToConveyer<SCChangeElem>(cfr)));
            return res;
        }
    }
}
