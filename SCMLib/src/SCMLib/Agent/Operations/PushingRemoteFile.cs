/*
 * Runs a long transfer on a background worker and reports success once the session accepts it.
 * PerformInternal stores the StorageData parameter and starts a TransferWorker. Every five seconds
 * the worker calls the caller's session's TryCopyOperationResult with this operation's id and the
 * folder named by the storage id under the agent's persistent data path. Status follows the worker
 * thread's state, and the result lives in the worker and can be read only after the thread has
 * ended. MessageHandler must be assigned before PerformInternal, because the worker uses it to
 * look up the session.
 */
using System;
using System.Threading;
using SCMLib.Agent.Impl;
using SCMLib.Impl;

namespace SCMLib.Agent.Operations
{
	public class PushingRemoteFile : LongOperation<StorageData, NotRequired>, IOpManagement
	{
	    public PushingRemoteFile(System.Guid sessionId)
	        : base(sessionId)
	    {
	    }


		private MessageHandler msgHandler;
		private TransferWorker wt;

		public MessageHandler MessageHandler
		{
			get
			{
				return msgHandler;
			}
			set
			{
				msgHandler = value;
			}
		}

		protected override void PerformInternal(StorageData param)
		{            
			this.param = param;

			// A new worker is made per call; Abort and GetOperationStatus dereference wt, so they
			// require PerformInternal to have run first.
			wt = new TransferWorker(this);
			wt.Start();
		}


		public override void Abort()
		{
			wt.Abort();
		}


		public override OperationStatusType GetOperationStatus()
		{
			// An unstarted worker counts as Running, so a query between construction and Start
			// never sees Finished with an unset result.
			if (wt.IsUnstarted || wt.IsAlive)
				return OperationStatusType.Running;

			return OperationStatusType.Finished;
		}

		public override ReturnedValueType GetReturnedValueType()
		{
			return ReturnedValueType.XmlSerializable;
		}

		protected override OperationResult<NotRequired> GetOperationResultInternal()
		{
			if (this.GetOperationStatus() != OperationStatusType.Finished)
				throw new InvalidOperationException("Opration has not finished yet");
			return wt.GetResult();
		}

		#region TransferWorker
		private sealed class TransferWorker : ThreadWrapper
		{
			private OperationResult<NotRequired> result;
			private PushingRemoteFile parent;
			public TransferWorker(PushingRemoteFile parent)
			{
				this.parent = parent;
				// The result is tagged with the parent's operation id up front and keeps its
				// default status until ThreadImpl sets it.
				this.result = new OperationResult<NotRequired>(parent.OperationId);
			}

			public OperationResult<NotRequired> GetResult()
			{
				return result;
			}

			protected override void ThreadImpl()
			{
				StorageData sd;
                AgentConfigurator ac = AgentConfigurator.GetInstance();

				try
				{
					sd = (StorageData)parent.Param;
				}
				catch (Exception e)
				{
					result.ResultStatus = ResultType.Failure;
					result.ResultExceptionString = (new ArgumentException("Input argument not of valid type", e)).ToString();
					return;
				}
				AgentSession session = parent.MessageHandler.GetSession(parent.SessionId);
				String dataPath = Funcs.Combine(ac.PersistentDataPath, sd.StorageId.ToString());

        
				// Loops until the copy succeeds, a stop is requested or the copy throws; a false
				// return just waits five seconds and retries, so without a stop request the loop
				// has no upper bound.
				while (true)
				{       
					if (IsStopRequested)
					{                        
						result.ResultStatus = ResultType.Failure;
						result.ResultExceptionString = (new Exception("Operation was ordered to stop")).ToString();
						return;
					}
					try
					{                        
                        if (session.TryCopyOperationResult(parent.OperationId, dataPath))
						{                            
							result.ResultStatus = ResultType.Success; 
							break;
						}
					}
					catch (Exception e)
					{                        
						result.ResultStatus = ResultType.Failure;
						result.ResultExceptionString = (new Exception("Operation was favored to stop", e)).ToString();						
						break;
					}
					Thread.Sleep(5000);
				}
			}
		}
		#endregion
	}

}
