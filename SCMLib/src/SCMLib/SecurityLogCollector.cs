/*
 * Builds event-collection tasks from a task configuration, runs them in a collect-engine session
 * against one server, and checks that server's audit policy and event log settings. EventCollect
 * runs DoWork on a separate STA thread. DoWork turns the configuration and the stored last-read
 * positions into task configs through GenerateTaskConfigList, then hands them to CollectEventLogs.
 * Collected files are appended to the caller's list, and warnings and errors go to the caller's
 * error list. CheckAuditPolicies and CheckEventLogSettings do not depend on collection and return
 * their own error lists. The OS major version, read through NetServerGetInfo, decides between the
 * version 6+ path (subcategories, registry, the Analytic log) and the older path (LSA categories).
 */
using System;
using CollectEngineLib;
using EventCollectorLib;
using static EllaVanLib.Audit.Policy;
using EllaVanLib.Audit;
using SCMLib.AuditConfigurator;
using SCMLib.ServerAnalysis;
using SCMLib.TaskInfo.Version2;
using System.Collections.Generic;
using System.Threading;
using SCMLib.ServerSessions;
using SCMLib.Agent.Operations;
using ServerSession = SCMLib.ServerSessions.Version0.ServerSession;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using RepositoryLib;
using System.Management;
using SCMLib.Properties;

namespace SCMLib
{
	/// <summary>
	/// Collects events from the event logs of protected machines and checks their audit settings.
	/// </summary>
	public class SecurityLogCollector
	{
		/// <summary>Names of the event logs collected and checked.</summary>
		public const string LogSecurity = "Security";
		public const string LogSystem = "System";
		public const string LogApplication = "Application";
		public const string Log_Microsoft_Windows_Security_Auditing_Operational = "Microsoft-Windows-Security-Auditing/Operational";

		/// <summary>Name of the collect-engine session that collects the servers' logs.</summary>
		public const string ComputersSubDir = "Computers";

		/// <summary>
		/// Only stores the saver, task info and product name for later calls; no server is
		/// contacted until a method runs.
		/// </summary>
		public SecurityLogCollector(DataSaver dataSaver, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo, string productName, bool isLocal)
		{
			this.dataSaver = dataSaver;
			this.taskInfo = taskInfo;
			this.isLocal = isLocal;
			this.productName = productName;
		}

	    /// <summary>
	    /// Supplies ServerName, the machine collected from, and SaveToDir, where every task config
	    /// writes its event files.
	    /// </summary>
	    private DataSaver dataSaver;
	    private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
        private bool isLocal;
        /// <summary>
        /// Passed to session.Run when the collect-engine session executes its tasks.
        /// </summary>
        private string productName;
		
		/// <summary>
		/// Blocks until collection finishes. DoWork runs on a new thread set to a single-threaded
		/// apartment, and this thread joins it. An exception caught on the worker is stored and
		/// rethrown here, so failures surface on the caller's thread. Collected files are appended
		/// to eventLogs, and warnings and errors to errorList.
		/// </summary>
		public void EventCollect(List<EventLogFile> eventLogs, List<Agent.Operations.LastEventInfo> leiList, List<SCMLib.ServerSessions.Error> errorList)
		{
			// Written only by the worker thread and read here only after Join has returned.
			Exception lastException = null;
			Thread thread = new Thread(delegate()
			{
				try
				{
					DoWork(eventLogs, leiList, errorList);
				}
				catch (Exception ex)
				{
					lastException = ex;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			try
			{

				thread.Start();
				thread.Join();
			}
			catch (ThreadAbortException)
			{
				// If this thread is aborted while waiting, the worker is aborted as well; the
				// abort of this thread keeps propagating after the catch block.
				thread.Abort();
			}
			if (lastException != null)
			{
				throw lastException;
			}
		}

		private void DoWork(List<EventLogFile> eventLogs, List<Agent.Operations.LastEventInfo> leiList, List<SCMLib.ServerSessions.Error> errorList)
		{
			List<ITaskConfig> configsList = GenerateTaskConfigList(dataSaver, leiList, taskInfo.Configuration);
			// AddRange appends, so entries already in eventLogs are kept.
			eventLogs.AddRange(CollectEventLogs(configsList, dataSaver.ServerName, errorList));
		}

		/// <summary>
		/// Blocks the calling thread forever, waking once a second; it never returns.
		/// </summary>
		public static void Wait()
		{
			while (true)
			{
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Runs every config as a task in one collect-engine session against server, then reads
		/// each task's result in the order the tasks were added.
		/// </summary>
		private List<EventLogFile> CollectEventLogs(List<ITaskConfig> configsList, string server, List<SCMLib.ServerSessions.Error> errorList)
		{
			string warning = String.Empty;
			string errorText = String.Empty;
			int errorCode;
			string eventFileName = String.Empty;
			List<EventLogFile> eventLogs = new List<EventLogFile>();
			ICollectEngine engine = new CollectEngineClass();
			CollectSession session = engine.CreateSession(server, false);
			List<string> tasksIds = new List<string>();
			for (int i = 0; i < configsList.Count; i++)
			{
				// Commit produces the task text the session accepts. The returned IDs are kept so
				// that each result can be fetched after Run.
				tasksIds.Add(session.AddTask(configsList[i].Commit()));
			}
			Tracer.TraceFormatInfo(Resources.TESCollectionStart, server);
			// Run returns after the added tasks have executed; the two trace lines mark its start
			// and stop for this server.
			session.Run(this.productName);
			Tracer.TraceFormatInfo(Resources.TESCollectionStop, server);

			foreach (string id in tasksIds)
			{
				// Init parses the result string into the warning, error code, error text, event
				// file name and log name read below.
				string res = session.GetTaskResult(id);
				ITaskResult ret = new TaskResultClass();
				ret.Init(res);
				warning = ret.Warning;
				errorCode = ret.ErrorCode;
				errorText = ret.ErrorText;
				eventFileName = ret.EventFileName;
				// A file is reported only when its name still has content after TrimEmptyChars, so
				// a task that produced no file adds no EventLogFile.
				if (!String.IsNullOrEmpty(Funcs.TrimEmptyChars(eventFileName)))
				{
					eventLogs.Add(new EventLogFile(eventFileName, server, ret.EventLog));
				}
				// Any non-blank warning becomes a Warning entry; the same task can also yield an
				// Error entry below.
				if (warning.Trim().Length != 0)
				{
					errorList.Add(new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Warning, server, warning));
					Tracer.TraceFormatInfo(Resources.EventreaderError, ret.EventLog, server, warning);
				}
				// A non-zero code with text becomes an Error entry. A non-zero code with blank
				// text is only traced and never reaches errorList.
				if (errorCode != 0 && !string.IsNullOrEmpty(errorText.Trim()))
				{
					errorList.Add(new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Error, server, String.Format(Resources.EventlogCollectionError, ret.EventLog, errorText)));
					// Text and code are joined with nothing between them: text "failed" with code
					// 5 traces "failed5".
					Tracer.TraceFormatInfo(Resources.EventreaderError, ret.EventLog, server, errorText + String.Empty + errorCode);
				}
				else if (errorCode != 0)
				{
					Tracer.TraceFormatInfo(Resources.EventreaderError, ret.EventLog, server, errorCode);
				}
			}
			return eventLogs;
		}

		/// <summary>
		/// Returns the first entry in leiList whose LogName matches logName ignoring case, as that
		/// same object. With no match or an empty list, it returns a new entry for logName with
		/// LastRn 0 and LastTw UInt32.MaxValue.
		/// </summary>
		private LastEventInfo GetLEIForordinary(List<LastEventInfo> leiList, string logName)
		{
            LastEventInfo lei = null;
            LastEventInfo foundlei = new LastEventInfo();
            foundlei.LogName = logName;
            foundlei.LastRn = 0;
            foundlei.LastTw = UInt32.MaxValue;
            foreach (LastEventInfo tempLei in leiList)
			{
				lei = tempLei;
                if (string.Equals(lei.LogName, logName, StringComparison.OrdinalIgnoreCase))
				{
                    foundlei = lei;
					break;
				}
			}
            return foundlei;
		}

        /// <summary>
        /// Turns the audit flags of conf into one task config per event log to read. Each config
        /// gets a filter built from CommandTemplates fragments, a start position from leiList, and
        /// ds.SaveToDir as its output folder. Example: with only LUG set, the result is one
        /// Security task whose filter holds the machine and not-machine fragments.
        /// </summary>
        public List<EventCollectorLib.ITaskConfig> GenerateTaskConfigList(DataSaver ds, List<LastEventInfo> leiList, SCMLib.TaskInfo.Version2.Configuration conf)
        {
            List<EventCollectorLib.ITaskConfig> configs = new List<EventCollectorLib.ITaskConfig>();
            bool isLUG = conf.Audit[ReportFlags.LUG];
            bool isSTS = conf.Audit[ReportFlags.ScheduledTasks];
            bool isEvts = conf.Audit[ReportFlags.Services];
            bool isGeneral = conf.Audit[ReportFlags.General];
            bool isSoft = conf.Audit[ReportFlags.Software];
            bool registryNeed = SCMLib.TaskInfo.Version2.CTaskInfo.IsRegistryNeed(conf);

            // Each fragment is appended on its own line, and the whole block is placed into the
            // SecurityEventFilter template with String.Format.
            StringBuilder sb = new StringBuilder();
            if (registryNeed)
            {
                sb.AppendLine(CommandTemplates.SecurityEventFilterRegistryOnly());
            }
            if (isLUG)
            {
                sb.AppendLine(CommandTemplates.SecurityEventFilterMachine());
                sb.AppendLine(CommandTemplates.SecurityEventFilterNotMachine());
            }
            if (isSTS)
            {
                sb.AppendLine(CommandTemplates.SecurityEventFilterProcessTracking());
            }
            // Built even when no Security task is created; with no matching flags the template
            // receives an empty string.
            string securitylogFilter = String.Format(CommandTemplates.SecurityEventFilter(), sb.ToString());
            string softwarelogFilter = String.Format(CommandTemplates.SecurityEventFilter(), CommandTemplates.SoftwareEventFilter());
            // Clears the builder so the System filter does not inherit the Security fragments.
            sb.Length = 0;
            if (isEvts)
            {
                sb.AppendLine(CommandTemplates.SystemEventFilterMS());
            }
            if (isGeneral)
            {
                sb.AppendLine(CommandTemplates.SystemEventFilterGeneral());
            }
            string systemlogFilter = String.Format(CommandTemplates.SecurityEventFilter(), sb.ToString());
            string appLogFilter = String.Format(CommandTemplates.SecurityEventFilter(), CommandTemplates.AppLogEventFilterGeneral());

            // Security is read when registry, LUG or scheduled-task data is wanted, the same flags
            // that added fragments to its filter.
            if (registryNeed || isLUG || isSTS)
            {
                ITaskConfig config = CreateITaskConfig(securitylogFilter, "Security");
                Agent.Operations.LastEventInfo lei = GetLEIForordinary(leiList, "Security");
                // Resumes from the stored record number and time for this log, or from
                // GetLEIForordinary's defaults when none is stored.
                config.SetLastPosition(lei.LastRn, lei.LastTw);
                config.SetSavePath(ds.SaveToDir);
                config.PreferredAPI = 2;
                configs.Add(config);
            }
            

            if (isSoft)
            {
                ITaskConfig config = CreateITaskConfig(softwarelogFilter, "Application");
                Agent.Operations.LastEventInfo lei = GetLEIForordinary(leiList, "Application");
                config.SetLastPosition(lei.LastRn, lei.LastTw);
                config.SetSavePath(ds.SaveToDir);
                config.PreferredAPI = 2;
                configs.Add(config);
            }

            if (isEvts || isGeneral)
            {
                ITaskConfig config = CreateITaskConfig(systemlogFilter, "System");
                Agent.Operations.LastEventInfo lei = GetLEIForordinary(leiList, "System");
                config.SetLastPosition(lei.LastRn, lei.LastTw);
                config.SetSavePath(ds.SaveToDir);
                config.PreferredAPI = 2;
                configs.Add(config);
            }

            // Because & does not short-circuit, IsServerWindowsVista queries the server even when
            // isSTS is false; a failed query only traces and returns false. The Analytic task is
            // added only when scheduled tasks are wanted and the major version is 6 or more.
            if (isSTS & IsServerWindowsVista(ds.ServerName))
            {
                ITaskConfig config = CreateITaskConfig(appLogFilter, "Microsoft-Windows-TaskScheduler/Analytic");

                Agent.Operations.LastEventInfo lei = GetLEIForordinary(leiList, "Microsoft-Windows-TaskScheduler/Analytic");
                config.SetLastPosition(lei.LastRn, lei.LastTw);
                config.SetSavePath(ds.SaveToDir);
                config.PreferredAPI = 3;
                configs.Add(config);
            }
            return configs;
        }

        private ITaskConfig CreateITaskConfig(string filter, string eventLog)
        {
            ITaskConfig config = new TaskConfigClass();
            config.SetEventLog(eventLog);
			config.SetFilter(filter);

            return config;
        }

        /// <summary>
        /// Reads the last record number and last write time from the event file's name, not its
        /// content, and packs the time with Repository.TimeToDWORD. Returns null for a null file.
        /// The result carries the LogName, LastRn and LastTw that GetLEIForordinary matches and
        /// returns.
        /// </summary>
        public static LastEventInfo GetLastEvent(EventLogFile elf)
        {
            string serverName, logName;
            uint firstRn, lastRn;
            DateTime creationTime, lastWrittenTime;

            LastEventInfo lei = null;
            if (elf != null)
            {
                lei = new LastEventInfo();
                Repository.ParseEventFileName(elf.FileName, out serverName, out logName, out firstRn, out creationTime, out lastRn, out lastWrittenTime);
                uint binLstWrTime = Repository.TimeToDWORD(lastWrittenTime);
                lei.LogName = logName;
                lei.LastRn = lastRn;
                lei.LastTw = binLstWrTime;
            }
            return lei;
        }

        /// <summary>
        /// Takes the position from the name's first record number and the time from its creation
        /// time.
        /// </summary>
        private void GetLastPosition(EventLogFile elf, out uint lastPos, out uint lastTimeWritten)
        {
            string serverName, logName; uint lastRn; DateTime creationTime, lastWrittenTime;
            Repository.ParseEventFileName(elf.FileName, out serverName, out logName, out lastPos, out creationTime, out lastRn, out lastWrittenTime);
            lastTimeWritten = Repository.TimeToDWORD(creationTime);
        }

        /// <summary>
        /// Scans every session found under logPath for the edition and keeps the last file whose
        /// server and log name match, both compared ignoring case. Later matches overwrite earlier
        /// ones, so the result follows the enumeration order of sessions and their logs. Returns
        /// null when nothing matches.
        /// </summary>
        public static EventLogFile GetLastEventLog(string logPath, EditionType edition, string server, string logName)
        {
            List<ServerSession> serverSessions = ServerSessionHelper.GetServerSessions(logPath, edition);
            EventLogFile lastEventLog = null;

            foreach (ServerSession session in serverSessions)
            {
                foreach (EventLogFile elf in session.EventLogs)
                {
                    if (StringComparer.OrdinalIgnoreCase.Equals(elf.ServerName, server) && StringComparer.OrdinalIgnoreCase.Equals(elf.LogName, logName))
                        lastEventLog = elf;
                }
            }
            return lastEventLog;
        }
        /// <summary>
        /// Compares the server's actual audit settings with those the configuration needs and
        /// returns one warning per missing flag. For each recommended entry, only the flags the
        /// actual entry lacks are kept: recommended flags A|B against an actual A leaves B.
        /// </summary>
        public List<SCMLib.ServerSessions.Error> CheckAuditPolicies(string serverName, SCMLib.TaskInfo.Version2.Configuration conf, bool isLocal, bool dcMode)
        {
            List<SCMLib.ServerSessions.Error> errorList = new List<SCMLib.ServerSessions.Error>();

            AuditProspector prospector = new AuditProspector();
            string getServerResult = serverName;
            // A null name makes NetServerGetInfo query the local computer, and the same null goes
            // to the registry read; the LSA read below still receives serverName.
            if (isLocal)
            {
                getServerResult = null;
            }

            AuditCategoryMap factMap, recommendedMap;
            AuditCategoryMap wrongStates = new AuditCategoryMap();
            // Keyed by category alone through AuditStateCategoryComparer, so Contains and Get find
            // the actual entry for a category whatever its state.
            SCMLib.EventAnalysis.Streams.HashSet<AuditState> fms = new SCMLib.EventAnalysis.Streams.HashSet<AuditState>(new AuditStateCategoryComparer());
            int majorVersion, minorVersion;
            this.GetServerOSVersion(getServerResult, out majorVersion, out minorVersion);
            // Version 6 and above are read from the registry, with the minor version cast to
            // AuditPolVersion, and compared with the subcategory list. Older versions are read
            // through LSA and compared with the category list.
            if (majorVersion >= 6)
            {
                factMap = prospector.GetAuditPolicyViaRegistry(getServerResult, (AuditPolVersion)minorVersion);
                recommendedMap = SecurityLogCollector.GenerateVistaPolicyList(conf, dcMode);
            }
            else
            {
                factMap = prospector.GetPolicyViaLsa(serverName);
                recommendedMap = SecurityLogCollector.GenerateLegacyPolicyList(conf, dcMode);
            }

            fms.Put(factMap.Map);

            foreach (AuditState eal in recommendedMap.Map)
            {
                if (fms.Contains(eal))
                {
                    AuditState fm = fms.Get(eal);

                    // Only flags the recommendation has and the actual state lacks count; extra
                    // flags in the actual state are ignored.
                    if ((fm.State & eal.State) != eal.State)
                    {
                        AuditState wrongState = new AuditState();
                        wrongState.Category = eal.Category;
                        wrongState.State = eal.State & ~fm.State;
                        wrongStates.Map.Add(wrongState);
                    }
                }
                else
                {
                    // A category missing from the actual settings is reported with its whole
                    // recommended state.
                    wrongStates.Map.Add(eal);
                }
            }

            errorList = GenerateAuditPolicyErrors(serverName, wrongStates);
            return errorList;
        }

        /// <summary>
        /// Checks the classic System, Security and Application logs through
        /// EventLogSettingsConfigurator, plus the TaskScheduler Analytic ETW log on version 6 and
        /// above. Returns whatever the LogSettingReader put into fixedEs, followed by one warning
        /// listing what it put into producedEs.
        /// </summary>
        public List<ServerSessions.Error> CheckEventLogSettings(string serverName, SCMLib.TaskInfo.Version2.Configuration conf, bool isLocal)
        {
            string getServerResult = serverName;
            if (isLocal)
            {
                getServerResult = null;
            }
            int majorVersion, minorVersion;
            GetServerOSVersion(getServerResult, out majorVersion, out minorVersion);

            ICollection<LogInfo> ec = new List<LogInfo>();
            IList<string> list = new List<string>(new string[] { "System", "Security", "Application" });
            // Every log entry is described with size 0.
            ulong expectedSize = (ulong)0;
            if (majorVersion >= 6)
            {
                LogInfo task = new LogInfo();
                task.LogName = "Microsoft-Windows-TaskScheduler/Analytic";
                task.LogType = LogType.Etw;
                task.Size = expectedSize;
                ec.Add(task);
            }
            foreach (string task1 in list)
            {
                LogInfo log = new LogInfo();
                log.LogName = task1;
                log.LogType = LogType.Classic;
                log.Size = 0;
                ec.Add(log);

            }

            List<string> producedEs = new List<string>();
            List<ServerSessions.Error> fixedEs = new List<ServerSessions.Error>();
            EventLogSettingsConfigurator plc = new EventLogSettingsConfigurator(getServerResult);
            // The reader holds both lists and fills them while CheckEventLogPolicy runs, so they
            // are read only after this call.
            plc.CheckEventLogPolicy(ec, new LogSettingReader(serverName, producedEs, fixedEs));

            if (producedEs.Count > 0)
            {
                // All produced entries go into a single warning, joined with ", ": entries a and b
                // give "a, b" in the WrongEventLogSettings text.
                fixedEs.Add(new SCMLib.ServerSessions.Error(ServerSessions.SeverityLevel.Warning, serverName, String.Format(SCMLib.Properties.Resources.WrongEventLogSettings, String.Join(", ", producedEs.ToArray()))));
            }

            return fixedEs;
        }

		/// <summary>
		/// Expands each wrong state into one warning per set flag, testing Success and Failure
		/// separately, so a state with both flags yields two warnings. A category gets the legacy
		/// text with its category name. Anything else is treated as a subcategory and named by its
		/// parent category and its own name.
		/// </summary>
		private List<ServerSessions.Error> GenerateAuditPolicyErrors(string serverName, AuditCategoryMap wrongStates)
		{
			List<SCMLib.ServerSessions.Error> errorList = new List<SCMLib.ServerSessions.Error>();
			AuditPolicyList apl = new AuditPolicyList();

			foreach (AuditState state in wrongStates.Map)
			{
				foreach (AuditEventOption aeo in new AuditEventOption[] { AuditEventOption.Success, AuditEventOption.Failure })
				{
					// HasAnyOfFlags takes an array, so each option is wrapped alone in one to be
					// tested by itself.
					AuditEventOption[] r = new AuditEventOption[1];
                    r[0] = aeo;


					if (Funcs.HasAnyOfFlags<AuditEventOption>(state.State, r))
					{
						string legacyAudit = SCMLib.Properties.Resources.AuditLegacyWarning;
						string granularAudit = SCMLib.Properties.Resources.AuditGranularWarning;

						string message;
						if (apl.IsCategory(state.Category))
						{
						    message = String.Format(legacyAudit, apl.GetCategoryNameByCategory(state.Category), aeo);
						}
						else
						{
						    message = String.Format(granularAudit, apl.GetCategoryNameByCategory(apl.GetCategoryBySubcategory(state.Category)),
						                            apl.GetSubcategoryNameBySubcategory(state.Category), aeo);
						}
						errorList.Add(new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Warning, serverName, message));
					}
				}
			}
			return errorList;
		}
		/// <summary>
		/// Uses a full-edition configuration with every audit setting on, so the result is the
		/// legacy list for all settings; dcMode still decides the logon entry.
		/// </summary>
		public static AuditCategoryMap GenerateLegacyPolicyList(bool dcMode)
		{
			SCMLib.TaskInfo.Version2.Configuration conf = new SCMLib.TaskInfo.Version2.Configuration(EditionType.FullEdition);
			conf.Audit = AuditType.AllSettings;

			return GenerateLegacyPolicyList(conf, dcMode);
		}

        /// <summary>
        /// Same as the legacy form above: all audit settings on, with dcMode still deciding the LUG
        /// entries.
        /// </summary>
        public static AuditCategoryMap GenerateVistaPolicyList(bool dcMode)
        {
            SCMLib.TaskInfo.Version2.Configuration conf = new SCMLib.TaskInfo.Version2.Configuration(EditionType.FullEdition);
            conf.Audit = AuditType.AllSettings;

            return GenerateVistaPolicyList(conf, dcMode);
        }
		/// <summary>
		/// Legacy recommendation, looked up by category name: success auditing of Process Tracking
		/// when registry or scheduled-task data is needed, and of Logon Events when LUG is on
		/// outside dcMode.
		/// </summary>
		private static AuditCategoryMap GenerateLegacyPolicyList(SCMLib.TaskInfo.Version2.Configuration conf, bool dcMode)
		{
			AuditPolicyList apl = new AuditPolicyList();
			AuditCategoryMap eal = new AuditCategoryMap();

			if (SCMLib.TaskInfo.Version2.CTaskInfo.IsRegistryNeed(conf) || conf.Audit[ReportFlags.ScheduledTasks])
			{
				AuditState prState = new AuditState();
				prState.Category = apl.GetCategoryByCategoryName("Process Tracking");
				prState.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(prState);
			}

			if (conf.Audit[ReportFlags.LUG] && !dcMode)
			{
				AuditState ls = new AuditState();
				ls.Category = apl.GetCategoryByCategoryName("Logon Events");
				ls.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(ls);
			}

			return eal;
		}
		/// <summary>
		/// Subcategory recommendation. Logon and User / Device Claims are included when registry
		/// data is needed, and Process Creation for scheduled tasks. Account Lockout and Logoff are
		/// added for LUG outside dcMode. Each entry asks for success auditing.
		/// </summary>
		private static AuditCategoryMap GenerateVistaPolicyList(SCMLib.TaskInfo.Version2.Configuration conf, bool dcMode)
		{
			AuditPolicyList apl = new AuditPolicyList();
			AuditCategoryMap eal = new AuditCategoryMap();

			if (SCMLib.TaskInfo.Version2.CTaskInfo.IsRegistryNeed(conf))
			{
				AuditState asl = new AuditState();
				asl.Category = apl.GetSubcategoryBySubcategoryName("Logon");
				asl.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(asl);
				asl = new AuditState();
				asl.Category = apl.GetSubcategoryBySubcategoryName("User / Device Claims");
				asl.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(asl);
			}

			if (conf.Audit[ReportFlags.ScheduledTasks])
			{
				AuditState asl = new AuditState();
				asl.Category = apl.GetSubcategoryBySubcategoryName("Process Creation");
				asl.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(asl);
			}

			if (conf.Audit[ReportFlags.LUG] && !dcMode)
			{
				AuditState asl = new AuditState();
				asl.Category = apl.GetSubcategoryBySubcategoryName("Account Lockout");
				asl.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(asl);
				asl = new AuditState();
				asl.Category = apl.GetSubcategoryBySubcategoryName("Logoff");
				asl.State = AuditEventOption.SuccessAudit;
				eal.Map.Add(asl);
			}

			return eal;
		}

		/// <summary>
		/// Adds audit event types to config under the same registry, scheduled-task and LUG
		/// conditions as the legacy list, but without the dcMode check.
		/// </summary>
		private void SetTaskInfoToEmptyCollectArguments(SCMLib.TaskInfo.Version2.Configuration conf, ITaskConfig config)
		{
			if (SCMLib.TaskInfo.Version2.CTaskInfo.IsRegistryNeed(conf) || conf.Audit[ReportFlags.ScheduledTasks])
			{
				config.AddPolicyAuditEventTypeEx(2, 1);
			}

			if (conf.Audit[ReportFlags.LUG])
			{
				config.AddPolicyAuditEventTypeEx(6, 1);
			}
		}

        /// <summary>
        /// Level 101 makes NetServerGetInfo return a SERVER_INFO_101 buffer, which is marshalled
        /// into ServerInfo101 to read the major and minor version. A null name queries the local
        /// computer.
        /// </summary>
        private void GetServerOSVersion(string serverName, out int majorVersion, out int minorVersion)
        {
            IntPtr bufPtr;
            const uint level = 101;
            int retval = NetApiWrapper.NetServerGetInfo(serverName, level, out bufPtr);

            // Any non-zero status is thrown as a Win32Exception carrying that code; callers that
            // need a default value catch it.
            if (retval != 0)
            {
                throw new Win32Exception(retval);
            }

            ServerInfo101 info = (ServerInfo101)Marshal.PtrToStructure(bufPtr, typeof(ServerInfo101));

            majorVersion = info.sv101_version_major;
            minorVersion = info.sv101_version_minor;
            // The buffer is allocated by the API and is released here, after its fields have been
            // copied out.
            NetApiWrapper.NetApiBufferFree(bufPtr);
        }

	    /// <summary>
	    /// Reads Manufacturer and Model from Win32_ComputerSystem on the named machine through WMI,
	    /// with packet-privacy authentication and privileges enabled. If several instances come
	    /// back, the last non-null value of each wins. Either output stays null when absent.
	    /// </summary>
	    private void GetComputerCSModel(string serverName, out string cmVendor, out string cmModel)
        {
            cmVendor = null;
            cmModel = null;
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\ROOT\CIMV2", serverName));
            scope.Options.Authentication = AuthenticationLevel.PacketPrivacy;
            scope.Options.EnablePrivileges = true;

            ObjectQuery query = new ObjectQuery("SELECT * FROM Win32_ComputerSystem");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            ManagementObjectCollection queryCollection = searcher.Get();
            foreach (ManagementObject m in queryCollection)
            {
                if (m["Manufacturer"] != null)
                    cmVendor = m["Manufacturer"].ToString();

                if (m["Model"] != null)
                    cmModel = m["Model"].ToString();
            }
        }

		/// <summary>
		/// Determines if the target machine is at least Windows Vista.
		/// </summary>
		/// <param name="serverName">The target name (NetBIOS or FQDN).</param>
		/// <returns>True if operating system is Windows Vista and greater.
		/// False is also returned when the version cannot be determined.</returns>
		private bool IsServerWindowsVista(string serverName)
		{
			try
			{
                int majorVersion, minorVersion;
                GetServerOSVersion(serverName, out majorVersion, out minorVersion);

                return (majorVersion >= 6);
			}
			catch (Exception ex)
			{
				// Only the exception message is traced, and the method then returns false.
				Tracer.TraceFormatInfo(Resources.ServerVersionException, serverName, ex.Message);
			}
			return false;
		}

        /// <summary>
        /// Determines if the target machine is AF system
        /// </summary>
        /// <param name="serverName">The target name (NetBIOS or FQDN).</param>
        /// <returns>True if system is AF.
        /// False is also returned when the model cannot be determined.</returns>
        private bool IsComputerCSModelAF(string serverName)
        {
            // The first space-separated word of the model is parsed as an integer, and 6 or more
            // gives true. Example: model "7 X" gives 7 and true; a model starting with text leaves
            // 0 and false. A failed query or a null model throws inside the try and gives false.
            bool isAF = false;
            try
            {
                string cmVendor, cmModel;
                GetComputerCSModel(serverName, out cmVendor, out cmModel);
                string[] vendorparts = cmModel.Split(" ".ToCharArray());
                int th = 0;
                Int32.TryParse(vendorparts[0], out th);
                if (th >= 6)
                {
                    isAF = true;
                }

            } catch(Exception ex)
            {
                Tracer.TraceFormatInfo(Resources.ServerVersionException, serverName, ex);
            }

            return isAF;
        }

        /// <summary>
        /// Determines if the operating system version of the target machine is 5.2.
        /// </summary>
        /// <param name="serverName">The target name (NetBIOS or FQDN).</param>
        /// <returns>True if operating system version is 5.2.
        /// False is also returned when the version cannot be determined.</returns>
	    private bool IsServerWindows2008(string serverName)
	    {
            // Both start at 0, so a failed query, which is traced and swallowed, does not compare
            // as 5.2.
            int majorVersion = 0, minorVersion = 0;
            try
            {
                GetServerOSVersion(serverName, out majorVersion, out minorVersion);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(Resources.ServerVersionException, serverName, ex.Message);
            }

            return (majorVersion == 5 && minorVersion == 2);
	    }

        /// <summary>
        /// Determines from the computer model string if the version of the target machine is 5.2.
        /// </summary>
        /// <param name="serverName">The target name (NetBIOS or FQDN).</param>
        /// <returns>True if the version read from the model string is 5.2.</returns>
	    private bool IsServerWindows2008AS(string serverName)
	    {
            // The model string lands in serverOS. Its first two space-separated words are parsed
            // as major and minor version. Example: "5 2 ..." gives true; words that do not parse
            // stay 0.
            string serverVers = string.Empty;
            string serverOS = string.Empty;
            try
            {
                GetComputerCSModel(serverName, out serverVers, out serverOS);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo(Resources.ServerVersionException, serverName, ex);
            }

            string[] serverParts = serverOS.Split(" ".ToCharArray());
            int majorVersion = 0, minorVersion = 0;
            Int32.TryParse(serverParts[0], out majorVersion);
            Int32.TryParse(serverParts[1], out minorVersion);
            return (majorVersion == 5 && minorVersion == 2);
        }

		/// <summary>
		/// Determines if the operating system version of the target machine is 5.2,
		/// returning false on any failure.
		/// </summary>
		/// <param name="serverName">The target name (NetBIOS or FQDN).</param>
		private bool SafeIsServerWindows2008(string serverName)
		{
			// IsServerWindows2008 already catches query failures; this wrapper also turns any
			// other exception into false, tracing it with a fixed message.
			try
			{
				return IsServerWindows2008(serverName);
			}
			catch (Exception ex)
			{
				Tracer.TraceFormatInfo("Server version check failed: {0}", ex);
			}
			return false;
		}

		/// <summary>
		/// Equality and hash both use Category alone, so the set in CheckAuditPolicies treats
		/// entries with the same category as the same key.
		/// </summary>
		private sealed class AuditStateCategoryComparer : IEqualityComparer<AuditState>
		{
			public bool Equals(AuditState x, AuditState y)
			{
				return x.Category == y.Category;
			}

			public int GetHashCode(AuditState obj)
			{
				return obj.Category.GetHashCode();
			}
		}
	}
}
