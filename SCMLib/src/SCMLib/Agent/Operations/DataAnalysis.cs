/*
 * Runs analysis of collected event data on a background worker thread and returns the updated
 * server session. PerformInternal stores the task and starts the worker. The caller then polls
 * GetOperationStatus until it reports Finished, and only after that reads the result. The worker
 * finds the session's storage folder, analyses the data into a DataSaver, writes the previous and
 * current sessions into that folder, prunes old sessions and returns the DataSaver's session.
 */
using System;

namespace SCMLib.Agent.Operations
{
    
    public class DataAnalysis : LongOperation<AnalysisTask,SCMLib.ServerSessions.Version0.ServerSession>
    {
        public DataAnalysis(System.Guid sessionId)
            : base(sessionId)
        {
        }

        private AnalysisWorker myThread;

        /// <summary>
        /// The parameter must be stored before Start, because the worker thread reads it through
        /// Param.
        /// </summary>
        protected override void PerformInternal(AnalysisTask param)
        {
            this.param = param; 
            this.myThread = new AnalysisWorker(this);
            this.myThread.Start();
        }
      
        public override void Abort()
        {
            this.myThread.Abort();
        }

        /// <summary>
        /// Relies on PerformInternal having created the worker. A worker that has not started yet
        /// still counts as Running, so a caller polling right after Perform never sees Finished too
        /// early.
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
        /// Reading the result while the worker is still running throws InvalidOperationException,
        /// so the caller must wait for Finished first.
        /// </summary>
        protected override OperationResult<SCMLib.ServerSessions.Version0.ServerSession> GetOperationResultInternal()
        {
            if (this.GetOperationStatus() != OperationStatusType.Finished)
            {
                throw new InvalidOperationException(Localization.Messages.EventCollectionIsNotFinished);
            }
            else
            {
                return myThread.GetResult(); 
            }
        }
    
        
        /// <summary>
        /// The worker owns its own result object, created with the outer operation's id so the
        /// result can be matched to the operation that produced it.
        /// </summary>
        private sealed class AnalysisWorker : SCMLib.Impl.ThreadWrapper
        {
            private OperationResult<SCMLib.ServerSessions.Version0.ServerSession> operationResult;
            private Operation<AnalysisTask,SCMLib.ServerSessions.Version0.ServerSession> outerCLass; 

            public AnalysisWorker(Operation<AnalysisTask,SCMLib.ServerSessions.Version0.ServerSession> outerCLass)
            {
                this.outerCLass = outerCLass; 
                this.operationResult = new OperationResult<SCMLib.ServerSessions.Version0.ServerSession>(outerCLass.OperationId); 
            }

            public OperationResult<SCMLib.ServerSessions.Version0.ServerSession> GetResult()
            {
                return this.operationResult; 
            }

            protected override  void ThreadImpl()
            {
                AnalysisTask analysisTaskImpl;
                AgentConfigurator agentConfigurator = AgentConfigurator.GetInstance();
                try
                {
                    // Any failure reading the stored parameter ends the worker with Failure
                    // wrapped in a BadAnalysisTask argument error.
                    analysisTaskImpl = this.outerCLass.Param;
                }
                catch (Exception ex)
                {
                    this.operationResult.ResultStatus = ResultType.Failure;
                    this.operationResult.ResultExceptionString = (new ArgumentException(Localization.Messages.BadAnalysisTask, ex)).ToString();
                    return;
                }

                try
                {
                    string path = agentConfigurator.PersistentDataPath;                    
                    // The storage folder is PersistentDataPath combined with the session's storage
                    // Guid, which is the same layout CreateStorage uses when it creates the
                    // folder.
                    Guid dirPath = analysisTaskImpl.CurrentSession.AgentPersistentStorage;
                    string storagePath =  Funcs.Combine(path, dirPath.ToString());
                    
                    // CTaskInfo carries the configuration and profile name; its
                    // UnescapedProfileName feeds the DataSaver below.
                    SCMLib.TaskInfo.Version2.CTaskInfo taskInfo = new SCMLib.TaskInfo.Version2.CTaskInfo();
                    taskInfo.Configuration = analysisTaskImpl.Conf;
                    taskInfo.profileName = analysisTaskImpl.ManagedObjectName;
                    // Account SIDs are translated through the task's AccountServers while the
                    // collected data is analysed.
                    SCMLib.Impl.DataAnalyzer analyzer = new SCMLib.Impl.DataAnalyzer(taskInfo.Configuration, new SCMLib.Impl.SidTranslator(analysisTaskImpl.AccountServers));
                    DataSaver dataSaver = new DataSaver(storagePath, taskInfo.UnescapedProfileName, analysisTaskImpl.CurrentSession);
                    // The analyzer writes its output through dataSaver and is given the previous
                    // session for comparison.
                    analyzer.AnalyzeCollectedData(dataSaver, analysisTaskImpl.PreviousSession);
         
                    // Both sessions are written only after analysis, so the files hold the
                    // sessions as analysis left them; each file is named by the session's own
                    // FileName.
                    if (analysisTaskImpl.PreviousSession != null)
                    {
                        SCMLib.ServerSessions.ServerSessionLoader.SaveToFile(analysisTaskImpl.PreviousSession, Funcs.Combine(storagePath, analysisTaskImpl.PreviousSession.FileName));  
                    }
                    
                    if (analysisTaskImpl.CurrentSession != null)
                    {
                        SCMLib.ServerSessions.ServerSessionLoader.SaveToFile(analysisTaskImpl.CurrentSession, Funcs.Combine(storagePath, analysisTaskImpl.CurrentSession.FileName)); 
                    }
                    
                    try
                    {
                       // A pruning failure does not fail the analysis: it is added to the session
                       // as an Error and traced.
                       ServerCollectionThread.RemoveOldSessions(dataSaver.SaveToDir, 2); 
                    }
                    catch (Exception ex)
                    {
                        dataSaver.AddError( new SCMLib.ServerSessions.Error(SCMLib.ServerSessions.SeverityLevel.Error, dataSaver.ServerName, ex.Message));
                        Tracer.TraceFormatInfo(Localization.Messages.ErrorDeleteOldDataInStorage, dataSaver.ServerName, ex);
                    }

                    // Success returns the DataSaver's session, which is built on CurrentSession.
                    this.operationResult.ResultStatus = ResultType.Success;
                    this.operationResult.ReturnedValueInternal = dataSaver.Session; 
                }
                catch(Exception ex)
                {
                    // Any other exception in the analysis or saving steps makes the whole
                    // operation fail, with the cause wrapped in an AnalysisFailed exception.
                    this.operationResult.ResultStatus = ResultType.Failure;
                    this.operationResult.ResultExceptionString = (new Exception(Localization.Messages.AnalysisFailed, ex)).ToString();
                }
            }
        }

    }
}
