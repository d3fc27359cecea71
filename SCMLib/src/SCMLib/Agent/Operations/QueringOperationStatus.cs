/*
 * Reports the current status of another operation, found by its Guid through the MessageHandler,
 * which must be assigned before PerformInternal runs.
 */
using System;

namespace SCMLib.Agent.Operations
{
	public class QueringOperationStatus : QuickOperation<Guid, OperationStatusType>, IOpManagement
	{
	    public QueringOperationStatus(System.Guid sessionId)
	        : base(sessionId)
	    {
	    }

		
		private SCMLib.Agent.Impl.MessageHandler msgHandler;

		public SCMLib.Agent.Impl.MessageHandler MessageHandler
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


		protected override OperationResult<OperationStatusType> GetOperationResultInternal()
		{
			return operationResult;
		}

		protected override void PerformInternal(Guid param)
		{
			Guid operationId;
			try
			{
				operationId = (Guid)param;
			}
			catch (Exception e)
			{

				operationResult.ResultStatus = ResultType.Failure;
				operationResult.ResultExceptionString = (new ArgumentException("Input argument not of valid type", e)).ToString();
				return;
			}

			// A null from GetOperation means an unknown id and is reported as a Failure carrying
			// ArgumentOutOfRangeException text.
			ILongOperation op = MessageHandler.GetOperation(operationId);
			if (op != null)
			{
				// Success only means the operation was found; the returned status may still be
				// Running.
				operationResult.ResultStatus = ResultType.Success;
				operationResult.ReturnedValueInternal = op.GetOperationStatus();
			}
			else
			{
				operationResult.ResultStatus = ResultType.Failure;
				operationResult.ResultExceptionString = (new ArgumentOutOfRangeException("There's no operation with the id " + operationId)).ToString();
			}
		}
	}
}
