/*
 * A Handler that only records results. A mismatched policy adds its generated name to the caller's
 * warnings list, and a failed check adds a Warning Error to errList and traces it. Both lists are
 * shared with the caller, which reads them after the check.
 */
namespace SCMLib.AuditConfigurator
{
	using System;
	using System.Collections.Generic;

    public class LocalPolicyReader : LocalPolicyConfigurator.Handler
	{
		IList<string> warnings;
		IList<ServerSessions.Error> errList;
		string computerName;
		LocalPolicyConfigurator lpc;
		
		public LocalPolicyReader( LocalPolicyConfigurator lpc, string serverName, IList<string> warnings, IList<ServerSessions.Error> errList )
		{
			this.warnings = warnings;
			this.computerName = serverName;
			this.lpc = lpc;
			this.errList = errList;
		}

        #region Overrides of Handler

        public override void OnInvalidPolicy(AuditState state)
		{
			warnings.Add(lpc.GeneratePolicyName( state ));
		}

		public override void OnCheckPolicyError(string policyName, Exception ex)
		{
			string errMsg = Properties.Resources.CheckFailedDueToTheFollowingError; 
			errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, computerName, string.Format( errMsg, policyName, ex.Message ) ) );
			Tracer.TraceFormatInfo(errMsg, policyName, ex);
		}

		#endregion
	}

}
