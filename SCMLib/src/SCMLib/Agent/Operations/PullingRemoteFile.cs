/*
 * Sends the files stored in an agent storage folder back through the agent session on a background
 * worker thread. PerformInternal stores the StorageData and starts the worker, and the caller
 * polls GetOperationStatus until Finished before reading the result. The worker finds the agent
 * session for this operation's session id through MessageHandler. It builds the local folder path
 * from the storage id and has the session store the listed relative paths under this operation's
 * id. The result carries only success or failure.
 */
using System;



namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// MessageHandler must be assigned before Perform, because the worker uses it to find the
    /// session.
    /// </summary>
    public class PullingRemoteFile : LongOperation<StorageData,NotRequired>, IOpManagement
    {
        public PullingRemoteFile(System.Guid sessionId)
            : base(sessionId)
        {
        }

        private RemoteFileWorker myThread;
        private Agent.Impl.MessageHandler messageHandler; 

        public Agent.Impl.MessageHandler MessageHandler
        {
            get
            {
                return this.messageHandler; 
            }
            set
            {
                this.messageHandler = value; 
            }
        }

        /// <summary>
        /// The parameter is stored before Start because the worker thread reads it through Param.
        /// </summary>
        protected override void PerformInternal(StorageData param)
        {
            this.param = param; 
            this.myThread = new RemoteFileWorker(this);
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
 

        /// <summary>
        /// Reading the result while the worker is still running throws InvalidOperationException.
        /// </summary>
        protected override OperationResult<NotRequired> GetOperationResultInternal()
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
        /// The returned value type is GFD, unlike the XmlSerializable type the collection and
        /// analysis operations report.
        /// </summary>
        public override ReturnedValueType GetReturnedValueType()
        {
            return ReturnedValueType.GFD; 
        }

        private sealed class RemoteFileWorker : SCMLib.Impl.ThreadWrapper
        {
            private OperationResult<NotRequired> operationResult;
            private PullingRemoteFile outerCLass; 

            public RemoteFileWorker(PullingRemoteFile outerCLass)
            {
                this.outerCLass = outerCLass; 
                // The result is created with the outer operation's id so the session can match it
                // to this operation.
                this.operationResult = new OperationResult<NotRequired>(outerCLass.OperationId); 
            }

            public OperationResult<NotRequired> GetResult()
            {
                return this.operationResult; 
            }

            protected override void ThreadImpl()
            {
                StorageData storageInfoImpl;
                AgentConfigurator agentConfigurator = AgentConfigurator.GetInstance(); 
                try
                {
                    // Any failure reading the stored parameter ends the worker with Failure
                    // wrapped in a BadStorageData argument error.
                    storageInfoImpl = this.outerCLass.Param;
                }
                catch (Exception ex)
                {
                    this.operationResult.ResultStatus = ResultType.Failure;
                    this.operationResult.ResultExceptionString = (new ArgumentException(Localization.Messages.BadStorageData, ex)).ToString();
                    return; 
                }

                try
                {
                    // When no session matches, or no handler is set, the calls below throw, and
                    // the catch records Failure wrapped in a CanNotProcessStorageData exception.
                    AgentSession agentSession = this.outerCLass.MessageHandler.GetAgentSessionById(this.outerCLass.SessionId);
                    // The folder is PersistentDataPath combined with StorageId, the same layout
                    // CreateStorage uses, so StorageId is expected to be a Guid that CreateStorage
                    // returned.
                    string localPath = Funcs.Combine(agentConfigurator.PersistentDataPath, storageInfoImpl.StorageId.ToString()); 
                    // The operation id is passed so the stored data can be tied to this operation.
                    agentSession.StoreOperationData(this.outerCLass.OperationId, localPath, storageInfoImpl.RelativeDataPaths);
                    this.operationResult.ResultStatus = ResultType.Success; 
                }
                catch (Exception ex)
                {
                    this.operationResult.ResultStatus = ResultType.Failure;
                    this.operationResult.ResultExceptionString = (new Exception(Localization.Messages.CanNotProcessStorageData, ex)).ToString();
                }
            }
        }


    }
}
