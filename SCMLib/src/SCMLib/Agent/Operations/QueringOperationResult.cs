/*
 * Takes another operation's id and looks that operation up through the MessageHandler. If it has
 * finished, its result becomes this operation's returned value. An unknown id or an unfinished
 * operation gives a Failure with exception text instead. MessageHandler must be assigned before
 * PerformInternal runs.
 */
using System;
namespace SCMLib.Agent.Operations
{
	public class QueringOperationResult : QuickOperation<Guid, OperationResult>, IOpManagement
	{
	    public QueringOperationResult(System.Guid sessionId)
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

		protected override OperationResult<OperationResult> GetOperationResultInternal()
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

			ILongOperation op = MessageHandler.GetOperation(operationId);
			if (op != null)
			{
				// A result is only fetched from finished operations, since long operations such as
				// SystemSnapshot throw InvalidOperationException when asked early.
				if (op.GetOperationStatus() != OperationStatusType.Finished)
				{
					operationResult.ResultStatus = ResultType.Failure;
					operationResult.ResultExceptionString = 
							(new InvalidOperationException("The operation " + operationId + " hasn't finished yet")).ToString();
				}
				else
				{
					operationResult.ResultStatus = ResultType.Success;
					operationResult.ReturnedValueInternal = op.GetOperationResult();
				}
			}
			else
			{
				operationResult.ResultStatus = ResultType.Failure;
				operationResult.ResultExceptionString = 
					(new ArgumentOutOfRangeException("There's no operation with the id " + operationId)).ToString();
			}
		}
	}
}
