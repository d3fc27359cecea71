namespace SCMLib.AuditConfigurator
{
	using System;
	using System.Collections.Generic;


	public class LogSettingWriter : EventLogSettingsConfigurator.Handler
	{
		IList<ServerSessions.Error> errList;
		string computerName;
		EventLogSettingsConfigurator elsc;

		public LogSettingWriter( EventLogSettingsConfigurator elsc, string serverName, IList<ServerSessions.Error> errList )
		{
			this.computerName = serverName;
			this.elsc = elsc;
			this.errList = errList;
		}

        #region Overrides of Handler

        public override void OnInvalidRetention(LogInfo li, uint actualRetention, bool autoArchiving)
		{
			// need to write retetntion policy
			elsc.SetEventLogRetentionOK(li);
		}

		public override void OnInvalidSize(LogInfo li, UInt64 actualSize)
		{
			elsc.SetEventLogSizeOK( li, li.Size );
		}

		public override void OnInvalidState(LogInfo li)
		{
			elsc.SetEventLogStateOK( li );
		}

		public override void OnCheckSizeError(LogInfo li, Exception ex)
		{
			string errMsg = Properties.Resources.EventLogSizePolicyCheckFailed;
			errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, computerName, string.Format( errMsg, li.LogName, ex.Message ) ) );
			Tracer.TraceFormatInfo(errMsg, li.LogName, ex );
		}

		public override void OnCheckRetentionError(LogInfo li, Exception ex)
		{
			string errMsg = Properties.Resources.EventLogRetentionPolicyCheckFailed;
			errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, computerName, string.Format( errMsg, li.LogName, ex.Message ) ) );
			Tracer.TraceFormatInfo(errMsg, li.LogName, ex );
		}

		public override void OnCheckStateError(LogInfo li, Exception ex)
		{
			string errMsg = Properties.Resources.EventLogStateCheckFailed;
			errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, computerName, string.Format( errMsg, li.LogName, ex.Message ) ) );
			Tracer.TraceFormatInfo(errMsg, li.LogName, ex );
		}
		#endregion
	}
}
