/*
 * Returns the file version string from Funcs.GetFileVersion; a non-null parameter is only traced
 * together with the session id and otherwise ignored.
 */
using System;
using SCMLib.Impl;

namespace SCMLib.Agent.Operations
{
	public class VersionChecker : QuickOperation<Object, String>
	{
	    public VersionChecker(System.Guid sessionId)
	        : base(sessionId)
	    {
	    }

		protected override OperationResult<String> GetOperationResultInternal()
		{
			return operationResult;
		}   

		protected override void PerformInternal(Object param)
		{
			if (param != null)
            {
				Tracer.TraceFormatInfo("", new Object[] { sessionId, param });
            }
			try 
			{            
				// Any exception while reading the version becomes a Failure carrying its text.
				operationResult.ReturnedValueInternal = Funcs.GetFileVersion().FileVersion;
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
