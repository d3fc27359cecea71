/*
 * Base class that marks every derived operation's returned value as XmlSerializable.
 */
namespace SCMLib.Agent.Operations
{
	public abstract class QuickOperation<TParam, TResult> : Operation<TParam, TResult>
	{
	    protected QuickOperation(System.Guid sessionId)
	        : base(sessionId)
	    {
	    }

		public override ReturnedValueType GetReturnedValueType()
		{
			return ReturnedValueType.XmlSerializable;
		}
	}
}
