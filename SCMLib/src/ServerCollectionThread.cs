/*
 * Runs the collection for one server on a worker thread. It first validates the server by
 * collecting its node info and registering it in the node set shared with other threads. It then
 * opens or resumes a session folder through a DataSaver and collects server info. When reporting
 * is enabled, it also analyzes the data (unless agents are used), closes the session and, in the
 * full edition with AR enabled, filters the changes and saves them to the database. After that it
 * prunes old sessions, event log files and snapshots and deletes the temp directory. Validation
 * and analysis run inside sections of one BlokingSectionTracker, which ApplyTimeLimits and
 * RegisterConcurrency feed with trackers.
 */
using System;
using System.Collections.Generic;
using EllaVanLib;
using SCMLib;
using SCMLib.ServerSessions.Version0;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;
using SCMLib.EventAnalysis.Filters;
using System.Threading;
using System.Management;
using System.Data.OleDb;
using SCMLib.ServerAnalysis;
using System.IO;
using SCMLib.Impl;
using SCMLib.ServerSessions;
using SCMLib.Properties;
using SCMLib.TaskInfo.Version2;

/// <summary>
/// Analyzes server asynchroniously
/// </summary>
sealed class ServerCollectionThread : ThreadWrapper
{
    private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
    private SidTranslator translator;
    /// <summary>
    /// Shared with other collection threads and locked around the check-and-put, so a node equal to
    /// one already registered is processed only once.
    /// </summary>
    private SCMLib.EventAnalysis.Streams.HashSet<BaseNode> nodes;
    /// <summary>
    /// Shared error list that gets failures before a DataSaver exists; once the saver is created,
    /// errors go to saver.AddError instead.
    /// </summary>
    private List<Error> errors;
    private String serverName;
    private DataSaver saver;
    private bool makeReport;
    private TimeLimitTracker timeLimitTracker;
    private ServerHelper serverHelper = new ServerHelper();
    private DateTime startTime = DateTime.UtcNow;
    /// <summary>
    /// Shared by the validation and analysis sections here and passed to ServerInfoCollector, so
    /// the trackers added to it apply to the whole run.
    /// </summary>
    private BlokingSectionTracker conqRunner = new BlokingSectionTracker();
    /// <summary>
    /// Stays at the defaults unless ApplyTimeLimits is called; it is also passed to
    /// ServerInfoCollector.
    /// </summary>
    private TimeLimits limits = TimeLimits.DefaultTimeLimits;

    internal ServerCollectionThread(String serverName, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo, 
        SCMLib.EventAnalysis.Streams.HashSet<BaseNode> nodes, List<Error> errors)
    {            
        this.serverName = serverName;
        this.taskInfo = taskInfo;
        this.IsBackground = true;
        this.nodes = nodes;
        this.errors = errors;          
    }

    public String GetServerName()
    {
        return serverName;
    }

    public DataSaver GetDataSaver()
    {
        return saver;
    }         

    /// <summary>
    /// makeReport is false unless set, and ThreadImpl reads it at several points, so it should be
    /// set before the thread runs; when false, no translator is built, nothing is analyzed or saved
    /// to the database and no cleanup runs.
    /// </summary>
    public bool IsCollectionEnabled()
    {
        return makeReport;
    }

    public void SetCollectionEnabled(bool value)
    {
        makeReport = value;
    }

    public DateTime GetStartedUtc()
    {
        return startTime;
    }

    internal TimeLimitTracker GetTimeLimitTracker()
    {
        return timeLimitTracker;
    }

    internal void SetTimeLimitTracker(TimeLimitTracker value)
    {
        timeLimitTracker = value;
    }

    /// <summary>
    /// Builds a fresh tracker from limits.Settings and adds it with flag false, whereas
    /// RegisterConcurrency adds with true.
    /// </summary>
    public void ApplyTimeLimits(TimeLimits limits)
    {
        this.limits = limits;
        this.timeLimitTracker = new TimeLimitTracker(limits.Settings);
        conqRunner.AddTracker(this.timeLimitTracker, false);
    }

    
    public void RegisterConcurrency(Concurrency proc)
    {
        conqRunner.AddTracker(proc, true);
    }

    /// <summary>
    /// Exceptions raised inside serverHelper.CollectNodeInfo are gathered into collected rather
    /// than thrown here. Returns null both when the node is already in the shared set and when
    /// registering fails; ThreadImpl then stops without further work. A failure is logged to errors
    /// with the server name.
    /// </summary>
    BaseNode CollectNodeInfo(String node, List<Error> errors)
    {
        List<Exception> collected = new List<Exception>();
        BaseNode newNode = serverHelper.CollectNodeInfo(node
            , new ErrorsToList2(collected));
        
        BaseNode added = null;
        try
        {
            lock (nodes)
            {
                // Contains and Put run under one lock so two threads that resolve the same node
                // cannot both add it.
                if (!nodes.Contains(newNode))
                {
                    nodes.Put(newNode);
                    added = newNode;
                }
                else
                {
                    // For a duplicate, only the names of the new and the existing entry are
                    // traced, which shows which server name already covered this node.
                    BaseNode bnode = nodes.Get(newNode);
                    Tracer.TraceFormatInfo("{0} {1}", newNode.ServerData.ServerName
                         , bnode.ServerData.ServerName);
                }
            }
        }
        catch (Exception ae)
        {
            // The Message of the exception returned by MatchErrors is what appears in the
            // connection error.
            Exception x = serverHelper.MatchErrors(collected, ae);
            String error = Resources.STR_ERR_UNABLE_CONN_SERVER;
            errors.Add(new Error(SeverityLevel.Error, Environment.MachineName,
                String.Format(error, newNode.ServerData.ServerName, x.Message)));
            Tracer.TraceFormatInfo(error, newNode.ServerData.ServerName, x.Message);
            return null;
        }

        return added;
    }

    /// <summary>
    /// Derives the session directory from the save path, profile, server name and edition, then
    /// creates it. If the last session in the returned list is still open, it is resumed. If it is
    /// closed, only its agent use and agent storage carry over into the new session.
    /// </summary>
    DataSaver CreateObject(BaseNode node)
    {
        Tracer.TraceFormatInfo("Create sessionData: {0}, {1}", node.ServerData.ServerName
            , DateTime.Now.ToLongTimeString());                       

        Tracer.TraceFormatInfo("ServerName in analysing : {0}", node.ServerData.ServerName);            

        String path = ServerSessionHelper.GetServerSessionDir(taskInfo.strLocalSavePath,
            taskInfo.profileName, node.ServerData.ServerName,
            Globals.Edition);

        Funcs.CreateDirectory(path);
        DataSaver sessionData = new DataSaver(path, node,
            taskInfo.UnescapedProfileName, Globals.Edition);

        List<ServerSession> sessions = ServerSessionHelper.GetServerSessions(path, Globals.Edition);
        if (sessions.Count > 0)
        {
            if (!sessions[sessions.Count - 1].IsClosed)
                sessionData.LoadSession(sessions[sessions.Count - 1], true);
            else
            {
                sessionData.LastAgentUse = sessions[sessions.Count - 1].LastAgentUse;
                sessionData.AgentPersistentStorage = sessions[sessions.Count - 1].AgentPersistentStorage;
            }

        }                     
        // Stores a deep copy so the saver does not share the object held in the shared node set,
        // then saves the session with false.
        sessionData.Node = Funcs.DeepCopy(node);                        
        sessionData.SaveSession(false);
        return sessionData;
    }

    protected override void ThreadImpl()
    {           
        BaseNode node = null;
        
        try
        {
            conqRunner.EnterSection(Section.Validation);
            node = CollectNodeInfo(serverName, errors);
            // Null means a duplicate or a failed registration; the finally block still leaves the
            // validation section.
            if (node == null) return;
        }
        
        catch (Exception e)
        {
            Tracer.TraceFormatInfo("Error while collecting node info: {0}, {1}", serverName, e);
            errors.Add(new Error(SeverityLevel.Error, Environment.MachineName, e.Message));
            return;
        }
        finally
        {
            conqRunner.ExitSection(Section.Validation);
        }

        try
        {
            // A failure here is only traced; nothing is added to errors, and the thread ends.
            saver = CreateObject(node);
        }
        catch (Exception e)
        {
            Tracer.TraceFormatInfo("Failed to create DataSaver for {0}, {1}", serverName, e);
            return;
        }

        try
        {               
            // The translator is built only when reporting; otherwise CollectInfo gets a null
            // translator.
            if (makeReport)
            {
                List<String> dnsNames = null;

                List<String> validDnsNames = new List<string>();
                // The resolver's list holds the server name and, if the domain's global catalog
                // can be found, that catalog's name; a failed lookup leaves just the server name.
                validDnsNames.Add(saver.ServerName);                                   
                if (saver.Node.ServerData.DomainDnsName != null)
                {
                    try
                    {
                        validDnsNames.Add(SidTranslator.GetGcByDomain(saver.Node.ServerData.DomainDnsName).Name);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo("Unable to get GC for {0}, {1}", saver.ServerName, ex);
                    }
                }
                dnsNames = validDnsNames;
                SidResolver sidResolver = new SidResolver(dnsNames);

                translator = new SidTranslator(sidResolver);            
            }

            try
            {
                ServerInfoCollector collector = new ServerInfoCollector(saver, taskInfo, conqRunner, limits);
                collector.CollectInfo(makeReport, translator);
            }
            catch (ThreadAbortException e1)
            {
                Tracer.TraceFormatInfo("Error while collecting server info {0}, {1}",
                    saver.ServerName, e1);
            }
            catch (Exception e)
            {
                String error = String.Format(Resources.DataAnalysisErrors
                    , saver.ServerName, e.Message);
                saver.AddError(new Error(SeverityLevel.Error, saver.ServerName, error));
                Tracer.TraceFormatInfo("Error while collecting server info {0}, {1}",
                    saver.ServerName, e);
            }

            // Local analysis runs only for reporting runs that do not use agents.
            if (makeReport && !taskInfo.bUseAgents)
            {
                DataAnalyzer analyzer = new DataAnalyzer(taskInfo.Configuration, translator);

                try
                {
                    conqRunner.EnterSection(Section.DataAnalysis);                    

                    Tracer.TraceFormatInfo("Data analysis started: {0}", saver.ServerName);

                    analyzer.AnalyzeCollectedData(saver);

                    Tracer.TraceFormatInfo("Data analysis completed: {0}", saver.ServerName);
                }
                catch (ThreadAbortException e2)
                {
                    Tracer.TraceFormatInfo("Data analysis error: {0}, {1}",
                        saver.ServerName, e2);                       
                }
                catch (Exception e)
                {
                    String error = String.Format(Resources.DataAnalysisErrors
                        , saver.ServerName, e.Message);
                    saver.AddError(new Error(SeverityLevel.Error, saver.ServerName, error));
                    Tracer.TraceFormatInfo("Data analysis error: {0}, {1}", saver.ServerName, e);                        
                }
                finally
                {
                    conqRunner.ExitSection(Section.DataAnalysis);                        
                }                    
            }
        }
        finally
        {
            // Runs even if collection or analysis throws, so a reporting session is always closed
            // and saved with true before the import starts.
            if (makeReport)
            {
                saver.CloseSession();
                saver.SaveSession(true);
            }
        }

        if (!makeReport) return;     

        // starting import to db

        try                
        {
            // Counting changes only feeds the trace; a failure here does not stop the import.
            ChangesFileReader reader = new ChangesFileReader(saver.Session.Changes, saver.SaveToDir);
            ScObjCounter counter = new ScObjCounter(reader);
            counter.RefreshCount();
            
            Tracer.TraceFormatInfo("Server : {0}. Number of modification : {1}", saver.ServerName, counter.GetNumOf());                            
        }
        catch (Exception e)
        {
            Tracer.TraceFormatInfo("Error getting number of changes: {0}, {1}", e, saver.ServerName);
        }

        bool isAr = false;

        try
        {
            // If the AR flag cannot be read, isAr stays false and the database save is skipped.
            isAr = DB_Utils.GetAREnabled(LocalizedStrings.GetConnectionString(), 
                Funcs.Combine(Resources.STR_PROFILE, taskInfo.profileName));
        }
        catch (Exception e)
        {

            Tracer.TraceFormatInfo("Error getting GetAREnabled: {0}, {1}", saver.ServerName, e);
        }
        // no analysis for express edition     

        if (Globals.Edition == EditionType.FullEdition)
        {
            if (isAr)
            {
                // filter changes and save to db
                try
                {
                    String error;
                    ChangesFileReader freader = new ChangesFileReader(saver.Session.Changes, saver.SaveToDir);
                    List<Filter<SCChangeElem>> list = new List<Filter<SCChangeElem>>();                        
                    // Filters are passed to FilterChain in the order added: the two 6000-parameter
                    // combiners, UserStub with the session start time, then UserSplitter.
                    list.Add(new ModifyCombiner(6000));
                    list.Add(new AddOrRemoveCombiner(6000));
                    list.Add(new UserStub(saver.Session.StartTime));
                    list.Add(new UserSplitter());

                    try
                    {
                        // The omit filter is appended last and only if its file can be read;
                        // otherwise changes are saved unfiltered by it.
                        OmitReportFilter omitFilter = new OmitReportFilter(
                            OmitReportFilter.ReadFile(OmitReportFilter.OmitReportFile), 
                            taskInfo.UnescapedProfileName, saver.Session.ServerName);
                        list.Add(omitFilter);
                    }
                    catch (System.Exception e1)
                    {
                        Tracer.TraceFormatInfo("Error reading file {0}, {1}",
                            OmitReportFilter.OmitReportFile, e1);
                    }

                    FilterChain<SCChangeElem> filterChain = new FilterChain<SCChangeElem>(list);
                    InputConveyer<SCChangeElem> conveyer = filterChain.CreateInputConveyer(new ReaderToConveyer<SCChangeElem>(freader));
                    try
                    {
                        // Filtered changes reach the database by wrapping the conveyer back into a
                        // reader, together with the session errors filtered for this profile; a
                        // failure is recorded as a DatabaseError.
                        DataAnalyzer.SaveChangesToDb(saver.ServerName, taskInfo.profileName, saver.Session.StartTime,
                                new ConveyerToReader<SCChangeElem>(conveyer), saver.Session.FilterErrors(taskInfo.UnescapedProfileName));
                    }
                    catch (System.Exception e2)
                    {
                        Tracer.TraceFormatInfo("Error while saving changes to db {0}, {1}",
                            saver.ServerName, e2);
                        error = String.Format("{0}. {1}", Resources.STR_DB_ERROR, e2.Message);
                        saver.AddError(new DatabaseError(SeverityLevel.Error, saver.ServerName, error));
                    }
                }
                catch (ThreadAbortException e3)
                {
                    Tracer.TraceFormatInfo("Thread wrapper aborted {0}, {1}",
                        this.saver.ServerName, e3);                       
                }
                catch (System.Exception e)
                {
                    Tracer.TraceFormatInfo("Thread wrapper aborted {0}, {1}",
                        this.saver.ServerName, e);
                    String error = String.Format("{0}. {1}", Resources.STR_DB_ERROR, e.Message);
                    saver.AddError(new Error(SeverityLevel.Error, saver.ServerName, error));                        
                }
            }
        }

        // cleaning up
        try
        {
            // Retention is months from the task when history is kept, otherwise 0, plus 2 days in
            // the Express edition. For example, Express without history gives a cutoff of now
            // minus 2 days. Full edition without history gives a cutoff of now, so every session
            // except the last two is removed.
            int monthsToSave = this.taskInfo.bSaveHistory ? this.taskInfo.iMonthsToSave : 0;
            int daysToSave = 0;
            
            if (Globals.Edition == EditionType.ExpressEdition)
                daysToSave = 2;

            RemoveExpiredSessions(saver.SaveToDir, monthsToSave, daysToSave);
            RemoveOldEventLogFiles(saver.SaveToDir);                                
            RemoveOldSnapshots(saver.SaveToDir);

        }
        catch (ThreadAbortException e)
        {
            Tracer.TraceFormatInfo("Thread wrapper aborted {0}, {1}",
             this.saver.ServerName, e);                             
        }
        catch (System.Exception e)
        {
            saver.AddError(new Error(SeverityLevel.Error, saver.ServerName, e.Message));
            Tracer.TraceFormatInfo("Thread wrapper aborted {0}, {1}",
             this.saver.ServerName, e);                               
        }

        try
        {
            // Deletes the saver's temp directory recursively; a failure is only traced.
            Directory.Delete(saver.TempPath, true);
        }
        catch (System.Exception e)
        {
            Tracer.TraceFormatInfo("Unable to remove temp directory {0}, {1}"
              , saver.TempPath, e);                               
        }
    }

    /// <summary>
    /// Sorts the sessions and always keeps the last two in sorted order; with two or fewer, nothing
    /// is removed. Of the others, those started before now minus the given months and days are
    /// removed. For example, with 5 sessions and months=1, the first 3 are checked against a cutoff
    /// one month back.
    /// </summary>
    public static void RemoveExpiredSessions(String path, int months, int days)
    {
        List<ServerSession> sessions = ServerSessionHelper.GetServerSessions(path, Globals.Edition);
        sessions.Sort();

        if (sessions.Count <= 2) return;

        // deleting old logs  
        sessions.RemoveRange(sessions.Count - 2, 2);

        DateTime time = DateTime.UtcNow;
        DateTime monthAgo = time.AddMonths(-months).AddDays(-days);

        foreach (ServerSession session in sessions)
        {
            if (session.StartTime < monthAgo)
            {
                ServerSessionHelper.RemoveSessionData(path, session);
                Tracer.TraceFormatInfo("Removed: {0} {1}", session.ServerName, session.StartTime);                    

            }
        }
    }

    /// <summary>
    /// Keeps the last count sessions after sorting and removes every other one regardless of age.
    /// For example, 5 sessions with count=3 removes the first 2. With count=0 and at least one
    /// session, RemoveRange removes nothing from the list, so all sessions are deleted.
    /// </summary>
    public static void RemoveOldSessions(String path, int count)
    {
        List<ServerSession> sessions = ServerSessionHelper.GetServerSessions(path, Globals.Edition);
        sessions.Sort();

        if (sessions.Count <= count) return;

        // deleting old logs  
        sessions.RemoveRange(sessions.Count - count, count);

        foreach (ServerSession session in sessions)
        {
            ServerSessionHelper.RemoveSessionData(path, session);
            Tracer.TraceFormatInfo("Removed: {0} {1}", session.ServerName, session.StartTime);
        }
    }

    /// <summary>
    /// Uses the list order as returned, without sorting. Snapshot files of every session except the
    /// last one in that order are deleted if present; a failed delete is traced and the loop
    /// continues.
    /// </summary>
    private static void RemoveOldSnapshots(String path)
    {
        List<ServerSession> sessions = ServerSessionHelper.GetServerSessions(path, Globals.Edition);

        foreach (ServerSession session in sessions)
        {
            // IndexOf finds the first equal entry, so only the entry at the last position is
            // spared.
            if (sessions.IndexOf(session) != sessions.Count - 1)
            {
                foreach (SystemSnapshotFile file in session.SystemSnapshots)
                {
                    String snap = Funcs.Combine(path, file.FileName);
                    try
                    {
                        if (File.Exists(snap))
                        {
                            File.Delete(snap);
                        }
                    }
                    catch (System.Exception e)
                    {
                        Tracer.TraceFormatInfo("Error while deleting old snapshot {0}, {1}", snap, e);                       
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only sessions that list event log files are considered. The last of those keeps its files
    /// even when later sessions have none, and the files of all earlier ones are deleted.
    /// </summary>
    private static void RemoveOldEventLogFiles(String path)
    {
        List<ServerSession> sessions = ServerSessionHelper.GetServerSessions(path, Globals.Edition);

        List<ServerSession> emailSess = sessions.FindAll(
                delegate(ServerSession session)
                {
                    return (session.EventLogs.Count != 0);
                }
                );

        foreach (ServerSession session in emailSess)
        {
            if (emailSess.IndexOf(session) != emailSess.Count - 1)
            {
                foreach (EventLogFile file in session.EventLogs)
                {
                    String email = Funcs.Combine(path, file.FileName);
                    try
                    {
                        if (File.Exists(email))
                        {
                            File.Delete(email);
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
    }
  
}
