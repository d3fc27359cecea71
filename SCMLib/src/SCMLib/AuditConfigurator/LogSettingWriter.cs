/*
 * A Handler that writes the desired event log values whenever a check reports a mismatch. Each
 * write failure is turned into a Warning Error in the shared errList and traced, so one failing
 * log does not stop the others. Check failures are reported the same way LogSettingReader reports
 * them.
 */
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
			// need to write retetntion policy; a failed write is reported and the run goes on
			try { elsc.SetEventLogRetentionOK(li); }
			catch( Exception ex ) { OnWriteError( Properties.Resources.EventLogRetentionPolicyConfigurationFailed, li, ex ); }
		}

		public override void OnInvalidSize(LogInfo li, UInt64 actualSize)
		{
			// The desired size from the LogInfo is written, not the actual size that was passed
			// in.
			try { elsc.SetEventLogSizeOK( li, li.Size ); }
			catch( Exception ex ) { OnWriteError( Properties.Resources.EventLogSizePolicyConfigurationFailed, li, ex ); }
		}

		public override void OnInvalidState(LogInfo li)
		{
			try { elsc.SetEventLogStateOK( li ); }
			catch( Exception ex ) { OnWriteError( Properties.Resources.EventLogStateConfigurationFailed, li, ex ); }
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

		/// <summary>
		/// Shared by the three write callbacks; errMsg is a format string that takes the log name
		/// and the exception message.
		/// </summary>
		private void OnWriteError( string errMsg, LogInfo li, Exception ex )
		{
			errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, computerName, string.Format( errMsg, li.LogName, ex.Message ) ) );
			Tracer.TraceFormatInfo(errMsg, li.LogName, ex );
		}
	}
}
