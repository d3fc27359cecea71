/*
 * Collects security event logs on a background worker thread and returns the server session filled
 * with what was collected. PerformInternal stores the EventTask and starts the worker, and the
 * caller polls GetOperationStatus until Finished before reading the result. The worker first saves
 * the task's backup-log settings to the registry. It then builds a DataSaver over the session's
 * storage folder and a SecurityLogCollector over it. Optionally it checks audit policies and event
 * log settings, and finally it collects events. Problems in the check and collect steps are stored
 * as errors inside the session rather than failing the operation.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.Agent.Operations
{
    public class EventCollection : LongOperation<EventTask,SCMLib.ServerSessions.Version0.ServerSession>
    {
        public EventCollection(System.Guid sessionId)
            : base(sessionId)
        {
        }

        private EventCollectionWorker myThread;

        /// <summary>
        /// The parameter is stored before Start because the worker thread reads it through Param.
        /// </summary>
        protected override void PerformInternal(EventTask param)
        {
            this.param = param; 
            this.myThread = new EventCollectionWorker(this);
            this.myThread.Start();
        }
      
        public override void Abort()
        {
            this.myThread.Abort();
        }

        /// <summary>
        /// Relies on PerformInternal having created the worker; a worker that has not started yet
        /// counts as Running.
        /// </summary>
        public override OperationStatusType GetOperationStatus()
        {
            if (this.myThread.IsUnstarted || this.myThread.IsAlive)
            {
                return OperationStatusType.Running;
            }
            else
            {
                return OperationStatusType.Finished; 
            }
        }

        public override ReturnedValueType GetReturnedValueType()
        {
            return ReturnedValueType.XmlSerializable; 
        }

         /// <summary>
         /// Reading the result before the worker finishes throws InvalidOperationException.
         /// </summary>
         protected override OperationResult<SCMLib.ServerSessions.Version0.ServerSession> GetOperationResultInternal()
         {
             if (this.GetOperationStatus() != OperationStatusType.Finished)
             {
                 throw new InvalidOperationException(Localization.Messages.EventCollectionIsNotFinished);                 
             }
             else
             {
                 return this.myThread.GetResult();
             }
         }
    
        private sealed class EventCollectionWorker : SCMLib.Impl.ThreadWrapper
        {
            private OperationResult<SCMLib.ServerSessions.Version0.ServerSession> operationResult; 
            private Operation<EventTask,SCMLib.ServerSessions.Version0.ServerSession> outerCLass; 

            public EventCollectionWorker(Operation<EventTask,SCMLib.ServerSessions.Version0.ServerSession> outerCLass)
            {
                this.outerCLass = outerCLass; 
                // The result is created with the outer operation's id so it can be matched to that
                // operation.
                this.operationResult = new OperationResult<SCMLib.ServerSessions.Version0.ServerSession>(outerCLass.OperationId); 
            }

            public OperationResult<SCMLib.ServerSessions.Version0.ServerSession> GetResult()
            {
                return this.operationResult; 
            }

            protected override void ThreadImpl()
            {
                EventTask eventTask;
                AgentConfigurator agentConfigurator = AgentConfigurator.GetInstance(); 
                try
                {
                    // Any failure reading the stored parameter ends the worker with Failure
                    // wrapped in a BadEventTask argument error.
                    eventTask = this.outerCLass.Param;
                }
                catch (Exception ex)
                {
                    this.operationResult.ResultStatus = ResultType.Failure;
                    this.operationResult.ResultExceptionString = (new ArgumentException(Localization.Messages.BadEventTask, ex)).ToString();
                    return; 
                }
                    
                TaskInfo.Version2.CTaskInfo taskInfo = null;
                DataSaver dataSaver = null;
                SecurityLogCollector eventCollector = null;
                // This list is shared by the check steps and the collection step.
                List<Error> resultErrors = new List<Error>();
                // Receives event log files reported by the collector; they are later recorded in
                // the session through AddExistingEventLogFile.
                List<EventLogFile> errEventLogFiles = new List<EventLogFile>();

                // A failure to write the backup-log settings is only traced, and collection goes
                // on.
                try
                {
                    //write backup log settings

                    eventTask.WriteBackupLogSettings();
                    
                }catch(Exception ex)
                {
                    Tracer.TraceFormatInfo(Localization.Messages.CanNotWriteLogBackupSettingsOnAgentSideError, ex);
                }
                // Only setup failures, such as a missing session or configuration, or a failure to
                // build the DataSaver or collector, fail the whole operation.
                try
                {
                    taskInfo = new TaskInfo.Version2.CTaskInfo();
                    taskInfo.Configuration = eventTask.Conf;
                    taskInfo.profileName = eventTask.ManagedObjectName;
                    string pathToStorage = AgentConfigurator.GetInstance().PersistentDataPath; 
                    // The data folder is PersistentDataPath combined with the session's storage
                    // Guid, the folder CreateStorage made.
                    string pathToDirWithData = Funcs.Combine(pathToStorage, 
                        eventTask.CurrentSession.AgentPersistentStorage.ToString());                    
                    dataSaver = new DataSaver(pathToDirWithData, taskInfo.UnescapedProfileName, eventTask.CurrentSession);
                    eventCollector = new SecurityLogCollector(dataSaver, taskInfo, Globals.AgentRegistrySubKey, true);
                }
                catch (Exception ex)
                {
                    this.operationResult.ResultStatus = ResultType.Failure; 
                    this.operationResult.ResultExceptionString = (new Exception(Localization.Messages.FailedToInitializeTaskState, ex)).ToString();
                    return; 
                }
                
                // Check auditing policies.
                if (eventTask.CheckAuditPolicies)
                {
                    try
                    {                        
                        // Runs with the DcMode flag from the task; the returned errors are stored
                        // in the session and traced.
                        resultErrors = eventCollector.CheckAuditPolicies(dataSaver.ServerName, taskInfo.Configuration, true, eventTask.DcMode);
                        dataSaver.AddError(resultErrors);
                        Tracer.TraceErrors(resultErrors);
                        // Clearing after each check matters because resultErrors is later passed
                        // to EventCollect and then added again; without Clear, errors already
                        // stored by a check would be added a second time.
                        resultErrors.Clear();  
                    }
                    catch (Exception ex)
                    {
                        string errMsg = SCMLib.Properties.Resources.AuditDetectionFailed;
                        Tracer.TraceFormatInfo(errMsg, dataSaver.ServerName, ex);
                        // The resource message is formatted with the server name and the exception
                        // message, and a failed check is stored only as a Warning.
                        dataSaver.AddError(ServerSessions.SeverityLevel.Warning, string.Format(errMsg, dataSaver.ServerName, ex.Message)); 
                    }

                    try
                    {
                        resultErrors = eventCollector.CheckEventLogSettings(dataSaver.ServerName, taskInfo.Configuration, true);
                        dataSaver.AddError(resultErrors);
                        Tracer.TraceErrors(resultErrors);
                        resultErrors.Clear();  
                    }
                    catch (Exception ex)
                    {
                        string errMsg = SCMLib.Properties.Resources.EventLogSettingsDetectionFailed;
                        Tracer.TraceFormatInfo(errMsg, dataSaver.ServerName, ex);
                        dataSaver.AddError(ServerSessions.SeverityLevel.Warning, string.Format(errMsg, dataSaver.ServerName, ex.Message)); 
                    }
                }

                // Collect data from eventlogs.
                try
                {         
                    // The collector is given the last-event list from the task and appends its own
                    // errors to resultErrors.
                    eventCollector.EventCollect(errEventLogFiles, eventTask.LastEventList, resultErrors);
                    dataSaver.AddError(resultErrors);
                    dataSaver.AddExistingEventLogFile(errEventLogFiles);
                }
                catch (Exception ex)
                {
                    string errMsg = SCMLib.Properties.Resources.EventlogCollectionError;
                    Tracer.TraceFormatInfo(errMsg, dataSaver.ServerName, ex);                    
                    // A collection failure is stored as an Error in the session, yet the operation
                    // below still reports Success.
                    dataSaver.AddError(ServerSessions.SeverityLevel.Error, string.Format(errMsg, dataSaver.ServerName, ex.Message));
                }

                // Success means the worker ran to the end; the session's stored errors tell
                // whether checks or collection had problems.
                this.operationResult.ResultStatus = ResultType.Success;
                this.operationResult.ReturnedValueInternal = dataSaver.Session; 
            }
         }
    }
}
