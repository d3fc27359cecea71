/*
 * Gathers one server's data for a run of the task, either through a remote agent or directly over
 * WMI and the event logs. CollectInfo sets the order: get a client session (checking the framework
 * and connecting the agent when agents are used), save the session, sync agent storage and files,
 * then optionally configure audit policy and logs, collect a snapshot, collect events in the full
 * edition, and, with agents, run the analysis and pull its output. The DataSaver holds the shared
 * state: server name, node, session, persistent storage id and errors. The section tracker
 * brackets each phase so its time limit applies. Most failures are traced and added as errors
 * rather than thrown, so later phases still run.
 */
using EllaVanLib;
using SCMLib.Agent;
using SCMLib.Agent.Operations;
using SCMLib.AuditConfigurator;
using SCMLib.DataCollecting;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;
using System;
using System.Collections.Generic;

namespace SCMLib
{
    public class ServerInfoCollector
    {
        private string m_serverName = "";
        private DataSaver m_ds;
        private SCMLib.TaskInfo.Version2.CTaskInfo m_taskInfo;
        /// <summary>
        /// Built in the constructor from the same server name, saver and task; it connects to the
        /// agent.
        /// </summary>
        private AgentDeployer m_agentCreator;
        private ISectionTracker m_sectionTracker;
        /// <summary>
        /// Built from the settings of the given TimeLimits; only the agent-mode minutes are read
        /// here, to size transfer timeouts.
        /// </summary>
        private TimeLimitTracker m_timeLimits;

        /// <summary>
        /// The server name is copied once from the saver, so every phase works on that name.
        /// </summary>
        public ServerInfoCollector( DataSaver dataSaver, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo, ISectionTracker ist, TimeLimits tl )
        {
            this.m_serverName = dataSaver.ServerName;
            this.m_ds = dataSaver;
            this.m_taskInfo = taskInfo;
            this.m_sectionTracker = ist;
            this.m_agentCreator = new AgentDeployer( this.m_serverName, dataSaver, taskInfo );
            this.m_timeLimits = new TimeLimitTracker( tl.Settings );
        }

        /// <summary>
        /// Exceptions from getting the agent session, or from UpdateAgentOptions (storage creation
        /// failing or a missing storage id), propagate and end the run before any collection; the
        /// later phases catch their own errors.
        /// </summary>
        public void CollectInfo( bool withAnalysis, SidTranslator st )
        {
            ServerHelper sh = new ServerHelper();
            ClientSession cs = null;

            //get agent if needed
            if ( this.m_taskInfo.bUseAgents )
                try
                {
                    // Connecting to the agent counts against the agent-mode time limit.
                    this.m_sectionTracker.EnterSection( Section.AgentMode );
                    cs = GetAgentClientSession();
                }
                finally
                {
                    this.m_sectionTracker.ExitSection( Section.AgentMode );
                }
            else
                cs = new ClientSession( this.m_serverName );

            // The session is saved here and again at the end of the method, so its state is
            // persisted before and after the collection phases.
            this.m_ds.SaveSession( true );

            // Runs in both modes: when the agent-use setting changed since the last session, it
            // creates or removes agent storage and moves files.
            UpdateAgentOptions( cs );

            // Example: an agent-mode limit of 10 minutes gives (10 - 1) * 60 = 540 seconds, which
            // leaves a minute of the section outside the transfer.
            int transferTimeoutSeconds = (this.m_timeLimits.GetMinutes( Section.AgentMode ) - 1) * 60;

            // Without analysis, only events are collected, and only in the full edition.
            if ( withAnalysis )
            {
                if ( this.m_taskInfo.ConfigureAuditOnServers )
                {
                    // A configuration failure is only traced; snapshot collection still runs.
                    try
                    {
                        Tracer.TraceFormatInfo( "applying server configuration to {0}", this.m_ds.ServerName );
                        try
                        {
                            this.m_sectionTracker.EnterSection( Section.AgentMode );
                            ConfigureServer( cs, this.m_ds, transferTimeoutSeconds );
                        }
                        finally
                        {
                            this.m_sectionTracker.ExitSection( Section.AgentMode );
                        }                     
                        Tracer.TraceFormatInfo( "end of applying server configuration to {0}", this.m_ds.ServerName );
                    }
                    catch ( Exception e )
                    {
                        Tracer.TraceFormatInfo( "applying server configuration to {0} exception {1}", this.m_ds.ServerName, e );
                    }
                }

                Tracer.TraceFormatInfo( "start collecting snapshot for [{0}]", this.m_ds.ServerName );
                try
                {
                    if ( this.m_taskInfo.bUseAgents )
                    {
                        try
                        {
                            this.m_sectionTracker.EnterSection( Section.AgentMode );
                            CollectAgentSnapshot( cs, st, transferTimeoutSeconds );
                        }
                        finally
                        {
                            this.m_sectionTracker.ExitSection( Section.AgentMode );
                        }
                    }
                    else
                    {
                        // The WMI path builds the snapshot from the omit list read from misc.xml.
                        OmitReader opOmitReader = new OmitReader( "misc.xml" );
                        WMISnapShot ws = new WMISnapShot( this.m_ds, this.m_taskInfo, opOmitReader.ReadOmitFile() );

                        // The local check goes by name or by resolved DNS name and decides how the
                        // snapshot reaches the server.
                        if ( sh.CheckLocalHost( this.m_ds.Node ) )
                            ws.Options.IsLocal = true;
                        else
                            ws.Options.IsLocal = false;

                        ws.Options.IdentityTranslator = st;

                        try
                        {
                            // Passes null for the local machine and the server name otherwise.
                            // When the check succeeds, the snapshot requests SeBackupPrivilege; a
                            // failing check is traced and leaves the privilege list unset.
                            if ( AuditProspector.TestBackupPrivilege2( ws.Options.IsLocal ? null : this.m_serverName ) )
                            {
                                ws.Options.Privileges = new List<string>( new string[] { WellKnownPrivileges.SeBackupPrivilege } );
                            }
                        }
                        catch ( Exception e )
                        {
                            Tracer.TraceFormatInfo( "TestBackupPrivilege failed for [{0}]: {1}", this.m_serverName, e );
                        }

                        try
                        {
                            this.m_sectionTracker.EnterSection( Section.ShapshotCollection );
                            ws.SaveSnapshot();
                        }
                        finally
                        {
                            this.m_sectionTracker.ExitSection( Section.ShapshotCollection );
                        }                                  
                    }
                    Tracer.TraceFormatInfo( "end of collecting snapshot for [{0}]", this.m_ds.ServerName );
                }
                catch ( Exception e )
                {
                    Tracer.TraceFormatInfo( "End of collecting snapshot for [{0}] with exception: {1}", this.m_ds.ServerName, e );
                }
            }

            // Events are collected only in the full edition, with or without analysis.
            if ( Globals.Edition == EditionType.FullEdition )
            {
                try
                {
                    Tracer.TraceFormatInfo( "start collecting events for [{0}]", this.m_ds.ServerName );
                    if ( this.m_taskInfo.bUseAgents )
                    {
                        try
                        {
                            this.m_sectionTracker.EnterSection( Section.AgentMode );
                            CollectAgentEvents( cs, this.m_ds, this.m_taskInfo, transferTimeoutSeconds );
                        }
                        finally
                        {
                            this.m_sectionTracker.ExitSection( Section.AgentMode );
                        }                        
                    }
                    else
                    {
                        try
                        {
                            this.m_sectionTracker.EnterSection( Section.EventCollection );
                            CollectWMIEvents( this.m_ds, this.m_taskInfo );
                        }
                        finally
                        {
                            this.m_sectionTracker.ExitSection( Section.EventCollection );
                        }                        
                    }
                    Tracer.TraceFormatInfo( "end of collecting events for [{0}]", this.m_ds.ServerName );
                }
                catch ( Exception e )
                {
                    Tracer.TraceFormatInfo( "CollectEvents for [{0}] failed {1}", this.m_ds.ServerName, e );
                }
            }

            // Analysis runs only through the agent; the WMI path has no analysis step here.
            if ( withAnalysis && this.m_taskInfo.bUseAgents )
            {
                try
                {
                    this.m_sectionTracker.EnterSection( Section.AgentMode );
                    PerformAnalisis( cs, st, transferTimeoutSeconds );
                }
                finally
                {
                    this.m_sectionTracker.ExitSection( Section.AgentMode );
                }                                
            }

            this.m_ds.SaveSession( true );
        }

        private void ConfigureServer( ClientSession agent, DataSaver ds, int timeout )
        {
            // If the agent cannot report the operating system, an error is added and the method
            // returns before anything is configured.
            AgentHelper helper = new AgentHelper( agent );
            OperatingSystem os;
            try
            {
                os = helper.GetOs();
            }
            catch ( Exception e )
            {
                this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                Tracer.TraceFormatInfo( "Server configuration for [{0}] fail: {1}", this.m_serverName, e );
                return;
            }

            // A server whose account domain SID equals its primary domain SID is treated as a
            // domain controller; both values come from the LSA query in
            // ServerHelper.CollectNodeInfo.
            bool isPrimaryController = ds.Session.Node.ServerData.AccountDomainSid == ds.Session.Node.ServerData.PrimaryDomainSid;

            AuditCategoryMap category = null;
            ICollection<LogInfo> logs = new List<LogInfo>();
            List<string> classicLogs = new List<string>( new string[] { 
                SecurityLogCollector.LogSecurity, 
                SecurityLogCollector.LogSystem, 
                SecurityLogCollector.LogApplication } );
            ulong logSize; //bytes
            bool useVistaPolicies = false;

            // Major version 6 and later gets the newer policy categories plus the
            // Security-Auditing operational ETW log; older systems get the legacy categories.
            // Every system also gets the Security, System and Application classic logs, all at the
            // same size.
            if ( os.Version.Major >= 6 )
            {
                category = SecurityLogCollector.GenerateVistaPolicyList( isPrimaryController );
                logSize = 1073741824;//1 Gb
                useVistaPolicies = true;

                LogInfo li = new LogInfo();
                li.LogName = SecurityLogCollector.Log_Microsoft_Windows_Security_Auditing_Operational;
                li.LogType = LogType.Etw;
                li.Size = logSize;
                logs.Add( li );
            }
            else
            {
                category = SecurityLogCollector.GenerateLegacyPolicyList( isPrimaryController );
                logSize = 307167232;
                useVistaPolicies = false;
            }

            foreach ( string s in classicLogs )
            {
                LogInfo li = new LogInfo();
                li.LogName = s;
                li.LogType = LogType.Classic;
                li.Size = logSize;
                logs.Add( li );
            }

            try
            {
                // A failure here is added as an error and traced; it does not reach CollectInfo.
                helper.ConfigureAuditPoliciesAndLogs( ds, category.Map, logs, useVistaPolicies, isPrimaryController, timeout );
            }
            catch ( Exception e )
            {
                this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                Tracer.TraceFormatInfo( "Server configuration for [{0}] fail: {1}", this.m_serverName, e );
            }

        }

        /// <summary>
        /// When the task does not configure audit itself, the server's current audit policy and
        /// event log settings are checked first, and what they report goes into the saver's errors.
        /// Then events are collected, given the last saved event of each log, and the found log
        /// files are recorded.
        /// </summary>
        private void CollectWMIEvents( DataSaver ds, SCMLib.TaskInfo.Version2.CTaskInfo ti )
        {
            ServerHelper sh = new ServerHelper();
            bool isLocalMachine = sh.CheckLocalHost( ds.Node );

            bool isPrimaryController = ds.Session.Node.ServerData.AccountDomainSid == ds.Session.Node.ServerData.PrimaryDomainSid;

            SecurityLogCollector slc = new SecurityLogCollector( ds, ti, SecurityLogCollector.ComputersSubDir, isLocalMachine );

            List<EventLogFile> el = new List<EventLogFile>();
            List<Error> elDetectionErrors = new List<Error>();

            //get audit settings for server
            if ( !ti.ConfigureAuditOnServers )
            {
                try
                {
                    // If the check throws, elDetectionErrors stays the empty list it already was,
                    // so only the warning is added.
                    elDetectionErrors = slc.CheckAuditPolicies( ds.ServerName, ti.Configuration, isLocalMachine, isPrimaryController );
                }
                catch ( Exception e )
                {
                    Tracer.TraceFormatInfo( Properties.Resources.AuditDetectionFailed, this.m_serverName, e );
                    ds.AddError( new Error( SeverityLevel.Warning, this.m_serverName, string.Format( Properties.Resources.AuditDetectionFailed, this.m_serverName, e.Message ) ) );
                }

                ds.AddError( elDetectionErrors );
                Tracer.TraceErrors( elDetectionErrors );
                // Cleared so that if the next check throws, the errors just added are not added a
                // second time.
                elDetectionErrors.Clear();

                try
                {
                    elDetectionErrors = slc.CheckEventLogSettings( ds.ServerName, ti.Configuration, isLocalMachine );
                }
                catch ( Exception e )
                {
                    Tracer.TraceFormatInfo( Properties.Resources.EventLogSettingsDetectionFailed, this.m_serverName, e );
                    ds.AddError( new Error( SeverityLevel.Warning, this.m_serverName, string.Format( Properties.Resources.EventLogSettingsDetectionFailed, this.m_serverName, e.Message ) ) );
                }

                ds.AddError( elDetectionErrors );
                Tracer.TraceErrors( elDetectionErrors );
                elDetectionErrors.Clear();
            }

            // Receives the last events read from earlier saved log files, and the errors list,
            // which is empty at this point.
            slc.EventCollect( el, GetLastEventsForSecurityLogs( ds ), elDetectionErrors );

            ds.AddError( elDetectionErrors );

            ds.AddExistingEventLogFile( el );
        }

        /// <summary>
        /// Failures are added as errors and traced; the method always returns normally.
        /// </summary>
        private void CollectAgentEvents( ClientSession agent, DataSaver ds, SCMLib.TaskInfo.Version2.CTaskInfo ti, int timeout )
        {
            AgentHelper helper = new AgentHelper( agent );

            try
            {
                Tracer.TraceFormatInfo( "start event collection for [{0}]", this.m_ds.ServerName );
                helper.CollectEvents( ds, GetLastEventsForSecurityLogs( this.m_ds ), ti, timeout );
                Tracer.TraceFormatInfo( "end of event collection for [{0}]", this.m_ds.ServerName );
            }
            catch ( Exception e )
            {
                this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                Tracer.TraceFormatInfo( "CollectAgentEvents for [{0}] failed {1}", this.m_serverName, e );
            }

            return;
        }
        /// <summary>
        /// Checks four logs in turn; a log with no earlier saved file is left out, so a first run
        /// gives an empty list.
        /// </summary>
        private List<LastEventInfo> GetLastEventsForSecurityLogs( DataSaver ds )
        {
            List<LastEventInfo> list = new List<LastEventInfo>();
            string[] logTypes = new string[] { 
                    SecurityLogCollector.LogSystem, 
                    SecurityLogCollector.LogSecurity,  
                    SecurityLogCollector.LogApplication, 
                    SecurityLogCollector.Log_Microsoft_Windows_Security_Auditing_Operational };
            foreach ( string log in logTypes )
            {
                EventLogFile previousEventLog = SecurityLogCollector.GetLastEventLog( ds.SaveToDir, ds.Session.Edition, ds.ServerName, log );
                if ( previousEventLog != null )
                {
                    list.Add( SecurityLogCollector.GetLastEvent( previousEventLog ) );
                }
            }
            return list;
        }

        /// <summary>
        /// Returns false, with exactly one error added, both when the WMI check throws and when it
        /// finds no framework.
        /// </summary>
        private bool CheckFrameworkInstalled( List<Error> errors )
        {
            bool isInstalled = false;
            try
            {
                isInstalled = AgentHelper.DetectDotNetViaWMI( this.m_serverName );
            }
            catch ( Exception e )
            {
                Tracer.TraceFormatInfo( "CheckFrameworkInstalled for [{0}] fail: {1}", this.m_serverName, e );
                errors.Add( new Error( SeverityLevel.Error, this.m_serverName, string.Format( Properties.Resources.STR_ERR_AGENT_INSTALL, e.Message ) ) );
                return false;
            }

            if ( !isInstalled )
            {
                errors.Add( new Error( SeverityLevel.Error, this.m_serverName, string.Format( ResourceEx.STR_ERR_FRAMEWORK_NOT_INSTALLED, this.m_serverName ) ) );
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the framework, connects, then sets the trace level. The first two steps throw
        /// with a wrapped message; a trace level failure is only recorded.
        /// </summary>
        private ClientSession GetAgentClientSession()
        {
            ClientSession cs = null;
            List<Error> errors = new List<Error>();

            if ( !CheckFrameworkInstalled( errors ) )
            {
                this.m_ds.AddError( errors );
                Tracer.TraceFormatInfo( "install agent fail for [{0}]", this.m_serverName );
                // The framework errors are already in the saver before this exception stops the
                // run.
                throw new Exception( string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, 
                    string.Format( Properties.Resources.FailedToUpdateAgentOn, this.m_serverName) ) );
            }

            try
            {
                cs = this.m_agentCreator.ConnectAgent();
            }
            catch ( Exception e )
            {
                Tracer.TraceFormatInfo( "GetSession failed for [{0}]: {1}", this.m_serverName, e );
                throw new Exception( string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
            }

            AgentHelper ah = new AgentHelper( cs );

            // Makes the agent trace at the same level as this process.
            var traceLevel = Tracer.TraceLevel;
            try
            {
                ah.SetTraceLevel( traceLevel );
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo( "AgentHelper.SetTraceLevel(traceLevel: {0}) for [{1}] fail: {2}", traceLevel, this.m_serverName, e );
                this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
            }

            return cs;
        }

        private void UpdateAgentOptions( ClientSession cs )
        {

            AgentHelper ah = new AgentHelper( cs );
            // Acts only when the agent-use setting differs from the one saved with the last
            // session; otherwise nothing is created, transferred or removed.
            if ( this.m_ds.Session.LastAgentUse != this.m_taskInfo.bUseAgents )
            {
                Tracer.TraceFormatInfo(
                    "[{2}]: LastAgentUse = {0}, this.m_taskInfo.bUseAgents = {1}",
                    this.m_ds.Session.LastAgentUse,
                    this.m_taskInfo.bUseAgents,
                    this.m_ds.ServerName );
                if ( this.m_taskInfo.bUseAgents )
                {
                    try
                    {
                        this.m_ds.AgentPersistentStorage = ah.CreatePersistentStorage();
                        Tracer.TraceFormatInfo( "[{0}] persisten storage = {1}", this.m_ds.ServerName, this.m_ds.AgentPersistentStorage );
                        // Set only after the storage exists; if creation throws, LastAgentUse
                        // keeps its old value and the exception ends the run.
                        this.m_ds.LastAgentUse = true;
                    }
                    catch ( Exception e )
                    {
                        Tracer.TraceFormatInfo( "CreatePersistentStorage for [{0}] fail {1}", this.m_serverName, e );
                        throw new Exception( string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                    }
                }
                else
                {
                    this.m_ds.LastAgentUse = false;
                }
                //update agent
                try
                {
                    // If Nop throws, UpdateAgent does not run and the failure is only recorded.
                    ah.Nop();
                    UpdateAgent( cs, this.m_ds );
                }
                catch ( Exception e )
                {
                    this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                    Tracer.TraceFormatInfo( "UpdateAgentOptions for [{0}] fail {1}", this.m_ds.ServerName, e );
                }

                //remove persistent storage
                if ( !this.m_taskInfo.bUseAgents )
                {
                    // Removes the storage whose id was kept from earlier agent runs, after its
                    // files were pulled back.
                    try
                    {
                        Tracer.TraceFormatInfo( "remove persistent storage [{0}] from [{1}]", this.m_ds.AgentPersistentStorage, this.m_ds.ServerName );
                        ah.RemovePersistentStorage( this.m_ds.AgentPersistentStorage );
                        Tracer.TraceFormatInfo( "persistent storage [{0}] has been removed from [{1}]", this.m_ds.AgentPersistentStorage, this.m_ds.ServerName );
                    }
                    catch ( Exception e )
                    {
                        this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                        Tracer.TraceFormatInfo( "unable to remove persistent {0} storage from [{1}]: {2}", this.m_ds.AgentPersistentStorage, this.m_ds.ServerName, e );
                    }
                }
                else if ( this.m_ds.AgentPersistentStorage == Guid.Empty )
                {
                    throw new InvalidOperationException( string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, this.m_ds.AgentPersistentStorage ) );
                }
            }
        }

        private void CollectAgentSnapshot( ClientSession cs, SidTranslator st, int timeout)
        {
            AgentHelper ah = new AgentHelper( cs );
            try
            {
                Tracer.TraceFormatInfo( "start collecting snapshot for [{0}]", this.m_ds.ServerName );
                ah.CollectSnapshot( this.m_ds, this.m_taskInfo, st, timeout );
                Tracer.TraceFormatInfo( "end of collecting snapshot for [{0}]", this.m_ds.ServerName );
            }
            catch ( Exception e )
            {
                this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                Tracer.TraceFormatInfo( "CollectAgentSnapshot for [{0}] fail {1}", this.m_ds.ServerName, e );
            }
        }

        /// <summary>
        /// After the analysis, the file of the session's first change entry is pulled from agent
        /// storage into the save directory within 180 seconds. This step is tried even when the
        /// analysis failed.
        /// </summary>
        private void PerformAnalisis( ClientSession cs, SidTranslator st, int timeout )
        {
            AgentHelper ah = new AgentHelper( cs );
            try
            {
                Tracer.TraceFormatInfo( "start analisis for [{0}]", this.m_ds.ServerName );
                ah.PerformAnalysis( this.m_ds, this.m_taskInfo, st, timeout );
                Tracer.TraceFormatInfo( "end of analisis for [{0}]", this.m_ds.ServerName );
            }
            catch ( Exception e )
            {
                this.m_ds.AddError( SeverityLevel.Error, string.Format( Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message ) );
                Tracer.TraceFormatInfo( "PerformAnalisis for [{0}] fail {1}", this.m_ds.ServerName, e );
            }

            // Only Changes[0] is pulled; further entries stay in the storage.
            if (this.m_ds.Session.Changes.Count > 0 )
            {
                StorageData sd = new StorageData(this.m_ds.AgentPersistentStorage, this.m_ds.Session.Changes[0].FileName);
                try
                {
                    Tracer.TraceFormatInfo("start pulling snapshot from [{0}]", this.m_ds.ServerName);
                    ah.PullDataFromStorage(this.m_ds.SaveToDir, sd, 180);
                    Tracer.TraceFormatInfo("end of pulling snapshot from [{0}]", this.m_ds.ServerName);
                }
                catch (Exception e)
                {
                    this.m_ds.AddError(SeverityLevel.Error, string.Format(Properties.Resources.STR_ERR_AGENT_OPERATION, e.Message));
                    Tracer.TraceFormatInfo("PullDataFromStorage snapshots for [{0}] fail {1}", this.m_ds.ServerName, e);
                }
            }

        }

        /// <summary>
        /// Moves three batches of files: the current session's event logs, then the previous
        /// session's event logs, then its snapshots. Each batch's failure is traced, and the next
        /// batch is still tried. The direction follows bUseAgents: files are pushed to the agent
        /// when switching to agents and pulled back when switching away.
        /// </summary>
        private void UpdateAgent( ClientSession cs, DataSaver ds )
        {
            // Null when there is no earlier session; then only the current event log files are
            // moved.
            ServerSession previousSession = ServerSessionHelper.GetPreviousSession( ds.SaveToDir, ds.Session );

            Tracer.TraceFormatInfo( "[{0}]: update agent fils", ds.ServerName );

            ICollection<string> v = new List<string>();
            foreach ( EventLogFile el in ds.Session.EventLogs )
                v.Add( el.FileName );
            try
            {
                PushPullEventTransactionFilesAndRemote( cs, ds.SaveToDir, ds.AgentPersistentStorage, v, this.m_taskInfo.bUseAgents /* push */ );
            }
            catch ( Exception e )
            {
                Tracer.TraceFormatInfo( "PushPullEventTransactionFilesAndRemote error: {0}, continue", e );
            }
            Tracer.TraceFormatInfo( "[{0}]: finished update agent current event fils", ds.ServerName );

            if ( previousSession != null )
            {
                Tracer.TraceFormatInfo( "[{0}]: update agent previous event fils", ds.ServerName );
                v = new List<string>();
                foreach ( EventLogFile el in previousSession.EventLogs )
                    v.Add( el.FileName );
                try
                {
                    PushPullEventTransactionFilesAndRemote( cs, ds.SaveToDir, ds.AgentPersistentStorage, v, this.m_taskInfo.bUseAgents /* push */ );
                }
                catch ( Exception e )
                {
                    Tracer.TraceFormatInfo( "PushPullEventTransactionFilesAndRemote error: {0}, continue", e );
                }
                Tracer.TraceFormatInfo( "[{0}]: end of update agent previous event fils", ds.ServerName );

                Tracer.TraceFormatInfo( "[{0}]: update agent current snapshot file", ds.ServerName );
                v = new List<string>();
                foreach ( SystemSnapshotFile ssf in previousSession.SystemSnapshots )
                    v.Add( ssf.FileName );
                try
                {
                    PushPullEventTransactionFilesAndRemote( cs, ds.SaveToDir, ds.AgentPersistentStorage, v, this.m_taskInfo.bUseAgents /* push */ );
                }
                catch ( Exception e )
                {
                    Tracer.TraceFormatInfo( "PushPullEventTransactionFilesAndRemote error: {0}, continue", e );
                }
            }

            Tracer.TraceFormatInfo( "[{0}]: end of update agent files", ds.ServerName );
        }

        /// <summary>
        /// One transfer of the named files to or from the storage with the given id. The local
        /// directory is the source when pushing and the destination when pulling.
        /// </summary>
        private void PushPullEventTransactionFilesAndRemote( ClientSession cs, String localDirToPushFrom, Guid storageId, ICollection<string> fileList, bool push )
        {

            StorageData sd = new StorageData( storageId, fileList );
            AgentHelper ah = new AgentHelper( cs );
            if ( push )
            {
                ah.PushDataToStorage( localDirToPushFrom, sd, 180 ); //angepasst auf 3 Minuten
            }
            else
            {
                ah.PullDataFromStorage( localDirToPushFrom, sd, 180 ); //angepasst auf 3 Minuten
            }
        }
    }

}
