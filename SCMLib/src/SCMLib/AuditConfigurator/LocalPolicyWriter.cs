/*
 * A Handler that writes the desired state whenever a policy differs. A failed write or a failed
 * check is added to the shared errList as a Warning and traced. Nothing is rethrown, so the
 * remaining settings are still processed.
 */
namespace SCMLib.AuditConfigurator
{
	using System;
	using System.Collections.Generic;

	public class LocalPolicyWriter : LocalPolicyConfigurator.Handler
	{
		IList<ServerSessions.Error> errList;
		string serverName;
		LocalPolicyConfigurator lpc;
		
		public LocalPolicyWriter( LocalPolicyConfigurator lpc, string serverName, IList<ServerSessions.Error> errList )
		{
			this.serverName = serverName;
			this.lpc = lpc;
			this.errList = errList;
		}

        #region Overrides of Handler

        public override void OnInvalidPolicy(AuditState state)
		{
			try
			{
				lpc.SetLocalPolicy( state );
			}
			catch( Exception ex )
			{
				// The policy name is generated only when the write fails, and only for the
				// message.
				string policyName = lpc.GeneratePolicyName( state );
				string errMsg = Properties.Resources.PolicyAutoconfigurationFailDueToError;
				errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, serverName, string.Format( errMsg, policyName, ex.Message ) ) );
				Tracer.TraceFormatInfo(errMsg, policyName, ex );
			}
		}

		public override void OnCheckPolicyError(string policyName, Exception ex)
		{
			string errMsg = Properties.Resources.CheckFailedDueToTheFollowingError; 
			errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, serverName, string.Format( errMsg, policyName, ex.Message ) ) );
			Tracer.TraceFormatInfo(errMsg, policyName, ex);
		}

		#endregion
	}
}
