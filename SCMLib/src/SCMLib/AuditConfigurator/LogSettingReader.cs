/*
 * A Handler that reports event log mismatches without changing anything. Mismatches add a
 * localized warning naming the log to the shared warnings list, and the actual value is traced.
 * Check failures add a Warning Error to errList. The caller combines the collected warnings into
 * one message.
 */
namespace SCMLib.AuditConfigurator
{
	using System;
	using System.Collections.Generic;
	
	public class LogSettingReader : EventLogSettingsConfigurator.Handler
	{
		IList<string> warnings;
		IList<ServerSessions.Error> errList;
		string computerName;
		
		public LogSettingReader( string serverName, IList<string> warnings, IList<ServerSessions.Error> errList )
		{
			this.warnings = warnings;
			this.computerName = serverName;
			this.errList = errList;
		}

        #region Overrides of Handler

        public override void OnInvalidRetention(LogInfo li, uint actualRetention, bool autoArchiving)
		{
			string retention = actualRetention.ToString();
			// 0xFFFFFFFF is shown as MaxRetention, and other nonzero values are converted from
			// seconds to days; for example, 604800 becomes 7.
			if ( 0xffffffff == actualRetention )
			{
				retention = Properties.Resources.MaxRetention;
			}
			else if ( actualRetention > 0 )
			{
				retention = string.Format( Properties.Resources.RetentionInDays, actualRetention/86400f );
			}

			string msgFmt = @"Event log {0}:Invalid retention policy: [{1}]";
			Tracer.TraceFormatInfo(msgFmt, li.LogName, retention );
			// The warning text carries only the log name; the actual retention appears only in the
			// trace.
			this.warnings.Add(string.Format(Properties.Resources.EventLogRetentionPolicy, li.LogName));
		}

		public override void OnInvalidSize(LogInfo li, UInt64 actualSize)
		{
			string msgFmt = @"Event log {0}:Invalid maximum size policy: [{1}]";
			// The actual size is traced in KB using integer division, so 1048575 bytes shows as
			// 1023.
			Tracer.TraceFormatInfo(msgFmt, li.LogName, actualSize/1024 );
			this.warnings.Add(string.Format(Properties.Resources.EventLogSizePolicy, li.LogName));
		}

		public override void OnInvalidState( LogInfo li )
		{
			// This is reached only for ETW logs, since the state check skips other log types.
			this.warnings.Add(string.Format(Properties.Resources.EventLogNotEnabled, li.LogName));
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
