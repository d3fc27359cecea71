/*
 * Takes a system snapshot on a background worker and returns the updated server session.
 * PerformInternal stores the SnapshotTask and starts a SnapshotWorker. The worker builds a
 * DataSaver rooted at the session's folder under the persistent data path and passes it, with the
 * task, to SnapshotRunner.RunSnapshot. It then returns the DataSaver's session. Status follows the
 * worker thread, and the result can only be read once that thread has ended.
 */
using System;
using SCMLib.Agent.Impl;
using SCMLib.Impl;

namespace SCMLib.Agent.Operations
{
	public class SystemSnapshot : LongOperation<SnapshotTask, ServerSessions.Version0.ServerSession>
	{
	    public SystemSnapshot(System.Guid sessionId)
	        : base(sessionId)
	    {
	    }

		private SnapshotWorker wt;

		protected override void PerformInternal(SnapshotTask param)
		{
			this.param = param;
			// Abort and GetOperationStatus use wt, so they require PerformInternal to have been
			// called first.
			wt = new SnapshotWorker(this);
			wt.Start();
		}

		public override void Abort()
		{
			wt.Abort();
		}

		public override OperationStatusType GetOperationStatus()
		{
			if (wt.IsUnstarted || wt.IsAlive)
				return OperationStatusType.Running;

			return OperationStatusType.Finished;
		}


		public override ReturnedValueType GetReturnedValueType()
		{
			return ReturnedValueType.XmlSerializable;
		}

		protected override OperationResult<ServerSessions.Version0.ServerSession> GetOperationResultInternal()
		{
			if (this.GetOperationStatus() != OperationStatusType.Finished)
				throw new InvalidOperationException("Opration has not finished yet");
			return wt.GetResult();
		}

		#region SnapshotWorker
		private sealed class SnapshotWorker : ThreadWrapper
		{
			private OperationResult<ServerSessions.Version0.ServerSession> result;
			private Operation<SnapshotTask, ServerSessions.Version0.ServerSession> parent;

			public SnapshotWorker(Operation<SnapshotTask, ServerSessions.Version0.ServerSession> parent)
			{
				this.parent = parent;
				this.result = new OperationResult<ServerSessions.Version0.ServerSession>(parent.OperationId);
			}

			public OperationResult<ServerSessions.Version0.ServerSession> GetResult()
			{
				return result;
			}


			protected override void ThreadImpl()
			{
				SnapshotTask st;
				AgentConfigurator ac = AgentConfigurator.GetInstance();

				try
				{
					st = (SnapshotTask)parent.Param;
				}
				catch (Exception e)
				{
					result.ResultStatus = ResultType.Failure;
					result.ResultExceptionString = (new ArgumentException("Input argument not of valid type", e)).ToString();
					
					return;
				}

				try
				{
                    // Snapshot data goes to a folder named by the session's AgentPersistentStorage
                    // under the configured persistent data path; a null session or task field
                    // throws here and is reported as a Failure.
                    String persistentPath = Funcs.Combine(ac.PersistentDataPath, st.CurrentSession.AgentPersistentStorage.ToString());

                    SnapshotRunner runner = new SnapshotRunner();
                    DataSaver ds = new DataSaver(persistentPath, TaskInfo.Version2.CTaskInfo.UnenscapeProfileName(st.ManagedObjectName), st.CurrentSession);
                    runner.RunSnapshot(ds, st);

					result.ResultStatus = ResultType.Success;
					// Read only after RunSnapshot returns, so an exception inside the run leaves
					// no returned value, only the wrapped Failure text.
					result.ReturnedValueInternal = ds.Session;
            }
				catch (Exception e)
				{
					result.ResultStatus = ResultType.Failure;
					result.ResultExceptionString = (new Exception("Failed to take snapshot.", e)).ToString();                    
				}
			}
		}
		#endregion
	}
}
