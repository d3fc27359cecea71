/*
 * Runs audit auto-configuration for one server. It refreshes group policy, then lets writer
 * handlers correct local audit policy and event log settings, and refreshes again. It then
 * rechecks everything with reader handlers that only collect warnings. Every problem goes into the
 * caller's errList, and the run counts as successful only if that list ends up empty.
 */
namespace SCMLib.AuditConfigurator
{
	using Microsoft.Win32;
	using System;
	using System.Collections.Generic;

	public class AuditPolicyAutoConfigurator
	{
		private ICollection<AuditState> auditSettings ;
		private ICollection<LogInfo> logSettings;
		private EventLogSettingsConfigurator eventLogPolicy;
		protected string serverName;

		public AuditPolicyAutoConfigurator( string serverName, ICollection<AuditState> auditSettings, ICollection<LogInfo> logSettings )
		{
			// The settings are copied into new lists, so later changes to the caller's collections
			// do not affect this instance.
			this.auditSettings = new List<AuditState>( auditSettings );
			this.logSettings = new List<LogInfo>( logSettings );
			this.serverName = serverName;
			this.eventLogPolicy = new EventLogSettingsConfigurator( serverName );
		}

		public bool DoAutoConfiguration( bool dcMode, bool useGranularPolicies, IList<ServerSessions.Error> errList )
		{
			LocalPolicyConfigurator localPolicy;
			// Granular policies use AuditPolicyConfigurator; otherwise the legacy category-based
			// configurator is used.
			if( useGranularPolicies )
			{
				localPolicy = new AuditPolicyConfigurator();
			}
			else
			{
				localPolicy = new LegacyAuditPolicyAutoConfigurator(); 
			} 

			try
			{
				UpdateGroupPolicy();
			}
			catch( Exception ex )
			{
				string msg = Properties.Resources.GroupPolicyUdateFailed;
				errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, serverName, string.Format( msg, ex.Message ) ) );
				Tracer.TraceFormatInfo(msg, ex);
				// If the first refresh fails, the run stops before any setting is written and
				// returns false.
				return false;
			}
			
			// In DC mode the local audit policy is not written. The final check still reads it and
			// reports any mismatches.
			if ( ! dcMode )
			{
				localPolicy.CheckLocalPolicy( auditSettings, new LocalPolicyWriter( localPolicy, serverName, errList ) );
			}

			eventLogPolicy.CheckEventLogPolicy(logSettings, new LogSettingWriter( eventLogPolicy, serverName, errList ) );
			try
			{
				UpdateGroupPolicy();
			}
			catch( Exception ex )
			{
				// A failed second refresh is recorded, but the final check still runs.
				string msg = Properties.Resources.GroupPolicyUdateFailed;
				errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, serverName, string.Format( msg, ex.Message ) ) );
				Tracer.TraceFormatInfo(msg, ex);
			}


			DoFinalAuditConfigurationCheck( dcMode, localPolicy, errList );

			// Entries already in errList before the call also make this false.
			return errList.Count == 0;
		}

		private bool DoFinalAuditConfigurationCheck( bool dcMode, LocalPolicyConfigurator localPolicy, IList<ServerSessions.Error> errList  )
		{
			List<string> warningList = new List<string>();
			localPolicy.CheckLocalPolicy( auditSettings, new LocalPolicyReader( localPolicy, serverName, warningList, errList ) );
			if( warningList.Count > 0 )
			{
				// In DC mode, audit mismatches get their own DC-specific warning and are cleared.
				// Otherwise they stay in warningList and are joined with the event log mismatches
				// into one PolicyAutoconfigurationFail entry.
				if ( dcMode )
				{
					errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, serverName, string.Format( Properties.Resources.UnableToAutoconfigureAuditOnDC, string.Join( ";", warningList.ToArray() ) ) ) );
					warningList.Clear();
				}
			}

			eventLogPolicy.CheckEventLogPolicy(logSettings, new LogSettingReader(serverName, warningList, errList ) );

			if( warningList.Count > 0 )
			{
				errList.Add(new ServerSessions.Error( ServerSessions.SeverityLevel.Warning, serverName, string.Format( Properties.Resources.PolicyAutoconfigurationFail, string.Join(";", warningList.ToArray() ) ) ) );
			}
			return errList.Count == 0;
		}


		private void UpdateGroupPolicy()
		{
			// before and after setting the audit state
			// call this.
			LocalPolicyEditor.Policy.LocalMachineGPUpdate( true );
		}
	}
}
