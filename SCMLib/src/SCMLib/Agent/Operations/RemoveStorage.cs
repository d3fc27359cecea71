/*
 * Deletes the storage folder named by a Guid under the agent's persistent data path, recursively
 * with all its contents. It reports Success when the folder is gone or never existed.
 */
using System;
using System.IO;

namespace SCMLib.Agent.Operations
{
	public class RemoveStorage : QuickOperation<Guid, NotRequired>
	{   
	    public RemoveStorage(System.Guid sessionId)
	        : base(sessionId)
	    {
	    }


		protected override OperationResult<NotRequired> GetOperationResultInternal()
		{
			return operationResult;
		}

		protected override void PerformInternal(Guid param)
		{
            AgentConfigurator ac = AgentConfigurator.GetInstance();
			Guid storageId;
			try
			{
				storageId = param;
			}
			catch (Exception e)
			{
				operationResult.ResultStatus = ResultType.Failure;
				operationResult.ResultExceptionString = (new ArgumentException("Input argument not of valid type", e)).ToString();
				return;
			}

            String path = Funcs.Combine(ac.PersistentDataPath, storageId.ToString());
			try
			{
                // A missing folder is not an error, so removing the same storage twice succeeds
                // both times; IO or access failures become a Failure with the exception text.
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
                operationResult.ResultStatus = ResultType.Success; 
			}
			catch(Exception e)
			{                
				operationResult.ResultStatus = ResultType.Failure;
				operationResult.ResultExceptionString = e.ToString();
			}
		}
	}
}
