/*
 * Creates a new, uniquely named folder under the agent's persistent data path and returns its
 * Guid. Later operations combine that Guid with the same path to find the folder again, as
 * CurrentSession.AgentPersistentStorage or StorageId.
 */
using System;
using System.IO; 

namespace SCMLib.Agent.Operations
{
    public class CreateStorage : QuickOperation<NotRequired,Guid>
    {
        public CreateStorage(System.Guid sessionId)
            : base(sessionId)
        {
        }

        protected override OperationResult<Guid> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(NotRequired param)
        {
            AgentConfigurator agentConfigurator = AgentConfigurator.GetInstance();
            Guid newPersistentStorageId = Guid.NewGuid();
            string pathToNewPersistentStorage = Funcs.Combine(agentConfigurator.PersistentDataPath, newPersistentStorageId.ToString());
            try
            {
                // A fresh Guid makes an existing folder very unlikely; if one does exist, it is
                // reused and still reported as success.
                if (!Directory.Exists(pathToNewPersistentStorage))
                {
                    Funcs.CreateDirectory(pathToNewPersistentStorage);  
                }					
                this.operationResult.ResultStatus = ResultType.Success;
                this.operationResult.ReturnedValueInternal = newPersistentStorageId; 
            }
            catch(Exception ex)
            {
                   // Any failure to create the folder records Failure with the exception text, and
                   // callers should not use the returned id.
                   this.operationResult.ResultStatus = ResultType.Failure;
                   this.operationResult.ResultExceptionString = ex.ToString(); 
            }
        }
    }
}
