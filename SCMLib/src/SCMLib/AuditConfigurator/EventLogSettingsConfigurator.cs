/*
 * Reads and writes the registry values for each event log under HKLM on a remote or local machine:
 * maximum size, retention and enabled state. CheckEventLogPolicy runs the three checks for every
 * LogInfo and passes results to a Handler. A writer handler responds by calling the public Set
 * methods, while a reader handler only records warnings. Each check opens its own key, so the
 * checks for one log are independent.
 */
namespace SCMLib.AuditConfigurator
{
	using Microsoft.Win32;
	using System;
	using System.Data;
	using System.Collections.Generic;
    using SCMLib.DataCollecting;

    public class EventLogSettingsConfigurator
	{
		/// <summary>
		/// When this is null, OpenHklmSubkey opens the local HKLM instead of a remote one.
		/// </summary>
		string serverName;

		public EventLogSettingsConfigurator( string serverName )
		{
			this.serverName = serverName;
		}


		/// <summary>
		/// ETW logs and classic logs live under different roots; the log name is appended after a
		/// backslash.
		/// </summary>
		protected string GetLogRegistryKeyName( string logName, LogType type )
		{
			string policyKeyName = (LogType.Etw == type) ? EventLogAudit.REG_ETW_KEY_ROOT : EventLogAudit.REG_EVENTLOG_KEY_ROOT;
			return policyKeyName + @"\" + logName;
		}

		/// <summary>
		/// The base key is disposed by the using block, but the returned subkey belongs to the
		/// caller, which disposes it in its own using.
		/// </summary>
		protected WinAPIRegistryKey OpenHklmSubkey(string serverName,  string subKey, REGSAM mask)
		{
			using( WinAPIRegistryKey hklkm = serverName != null ?
				(WinAPIRegistryKey)WinAPIRegistryKey.OpenRemoteBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, serverName, false) : 
				new WinAPIRegistryKey(Microsoft.Win32.RegistryHive.LocalMachine, false)  )
			{
				return hklkm.OpenSubKey(subKey, mask);
			}
		}

		/// <summary>
		/// Classic event log paths (matched by a case-insensitive prefix) always get the 64-bit
		/// registry view added; other paths keep the mask unchanged.
		/// </summary>
		protected REGSAM Force64bitKey(string eventLogKeyPath, REGSAM mask)
		{
			if( eventLogKeyPath.StartsWith(EventLogAudit.REG_EVENTLOG_KEY_ROOT, StringComparison.OrdinalIgnoreCase) )
			{
				return mask | REGSAM.KEY_WOW64_64KEY;
			}
			return mask; 
		}


		public void SetEventLogSizeOK( LogInfo li, UInt64 desiredSizeBytes )
		{
			string keyPath = GetLogRegistryKeyName( li.LogName, li.LogType );
			SetEventLogSizeOK( keyPath, desiredSizeBytes );
		}

        private void SetEventLogSizeOK( string keyPath, UInt64 desiredSizeBytes )
        {
            REGSAM options = this.Force64bitKey(keyPath, REGSAM.MAXIMUM_ALLOWED);
            using ( WinAPIRegistryKey  policyRegKey = this.OpenHklmSubkey( this.serverName, keyPath, options) )
            {
                // The 64-bit size is split into two DWORDs. For example, 0x100002000 gives loWord
                // 0x2000 and hiWord 1. Low values above 0x7FFFFFFF keep their bits but appear as
                // negative ints.
                int loWord = (int)((desiredSizeBytes << 32) >> 32);
                int hiWord = (int)(desiredSizeBytes >> 32);

                policyRegKey.SetValue(EventLogAudit.REG_VALUE_MAXSIZE, loWord, RegistryValueKind.DWord);
                // The high DWORD is written only when it is nonzero or already exists, so an
                // existing high part gets overwritten with 0 when no longer needed.
                if (hiWord != 0 || policyRegKey.ValueExists(EventLogAudit.REG_VALUE_MAXSIZE_HIGHDWORD) )
                {
                    policyRegKey.SetValue(EventLogAudit.REG_VALUE_MAXSIZE_HIGHDWORD, hiWord, RegistryValueKind.DWord);
                }
            }
        }

		public void SetEventLogRetentionOK( LogInfo li )
		{
			string keyPath = GetLogRegistryKeyName( li.LogName, li.LogType );
			SetEventLogRetentionOK( keyPath );
		}
        private void SetEventLogRetentionOK( string keyName )
        {
            REGSAM options = this.Force64bitKey(keyName, REGSAM.MAXIMUM_ALLOWED);
            using ( WinAPIRegistryKey policyRegKey = this.OpenHklmSubkey( this.serverName, keyName, options ) )
            {
                // A retention of 0 is one of the values IsEventLogRetentionOK accepts.
                policyRegKey.SetValue(EventLogAudit.REG_VALUE_RETENTION, 0, RegistryValueKind.DWord);
            }
        }

        public void SetEventLogStateOK( LogInfo li )
        {
            string keyName = GetLogRegistryKeyName( li.LogName, li.LogType );
			SetEventLogStateOK( keyName );
        }
        private void SetEventLogStateOK( string keyName )
        {
            REGSAM options = this.Force64bitKey(keyName, REGSAM.MAXIMUM_ALLOWED);
            using ( WinAPIRegistryKey  policyRegKey = this.OpenHklmSubkey( this.serverName, keyName, options))
            {
                policyRegKey.SetValue(EventLogAudit.REG_VALUE_ENABLED, (int)1, RegistryValueKind.DWord);
            }
        }

		/// <summary>
		/// Checks max size. 
		/// </summary>
		/// <param name="desiredSizeBytes">The desired size in bytes.</param>
		/// <returns>True, if the maximum size is at least the desired size.</returns>
        private bool IsEventLogSizeOK( string keyName, UInt64 desiredSizeBytes, out UInt64 actualSizeBytes )
        {
			// A missing value, or one that is not a DWORD, counts as 0, so a log with no MaxSize
			// value fails any nonzero desired size.
			UInt64 sizeLimit = 0;
			REGSAM options = this.Force64bitKey(keyName, REGSAM.MAXIMUM_ALLOWED);
            using ( WinAPIRegistryKey  policyRegKey = this.OpenHklmSubkey( this.serverName, keyName, options))
            {
                // Check the low dword
				if ( policyRegKey.ValueExists(EventLogAudit.REG_VALUE_MAXSIZE) )
                {
					RegistryValueKind kind;
					object valueFromRegistry = policyRegKey.GetValue(EventLogAudit.REG_VALUE_MAXSIZE, out kind, null );
                    if ( RegistryValueKind.DWord == kind )
					{
                        // Casting through int to UInt32 keeps the stored bits, so -1 read from the
                        // registry becomes 0xFFFFFFFF.
                        sizeLimit = (UInt32) ((int) valueFromRegistry);
					}
				}

                // Check the high dword
                if ( policyRegKey.ValueExists(EventLogAudit.REG_VALUE_MAXSIZE_HIGHDWORD) )
                {
					RegistryValueKind kind;
					object valueFromRegistry = policyRegKey.GetValue(EventLogAudit.REG_VALUE_MAXSIZE_HIGHDWORD, out kind, null );
                    if ( RegistryValueKind.DWord == kind )
					{
						// The high DWORD is shifted into the upper 32 bits. For example, hi 1 with
						// low 0x2000 gives 4294975488 bytes.
						long hi = ((long) ((int)valueFromRegistry)) << 32;
						sizeLimit += (UInt64) hi;
					}
                }
            }

			actualSizeBytes = (ulong) sizeLimit;
			bool retVal = sizeLimit >= desiredSizeBytes;
			return retVal; 
        }

        private bool IsEventLogRetentionOK( string keyName, out uint actualRetention, out bool autoArchive )
        {
			uint retention = 0;
			bool saveLogsOnOverflow = false;
			REGSAM options = this.Force64bitKey(keyName, REGSAM.MAXIMUM_ALLOWED);
			using ( WinAPIRegistryKey  policyRegKey = this.OpenHklmSubkey( this.serverName, keyName, options ) )
			{
				if ( policyRegKey.ValueExists(EventLogAudit.REG_VALUE_AUTOBACKUP) )
				{
					RegistryValueKind kind;
					object valueFromRegistry = policyRegKey.GetValue(EventLogAudit.REG_VALUE_AUTOBACKUP, out kind, null );
					if ( RegistryValueKind.DWord == kind )
					{
                        saveLogsOnOverflow = ( 0 != (int) valueFromRegistry );
					}
				}

				if ( policyRegKey.ValueExists(EventLogAudit.REG_VALUE_RETENTION) )
				{
					RegistryValueKind kind;
					object valueFromRegistry = policyRegKey.GetValue(EventLogAudit.REG_VALUE_RETENTION, out kind, null );
					if ( RegistryValueKind.DWord == kind )
					{
                        retention = (UInt32) ((int) valueFromRegistry);
					}
				}
			}

			autoArchive = saveLogsOnOverflow;
			actualRetention = retention;
			// Passes when retention is 0, or when it is 0xFFFFFFFF and auto-backup is nonzero. Any
			// other value, such as 604800, fails, and a missing value reads as 0 and passes.
			bool retVal =  ( retention == 0 ) || ( retention == 0xffffffff && autoArchive );
			return retVal; 
        }

        /// <summary>
        /// Passes only if the enabled value exists as a nonzero DWORD; a missing value fails.
        /// </summary>
        private bool IsEventLogStateOK( string keyPath )
        {
            bool retVal = false;

			REGSAM options = this.Force64bitKey(keyPath, REGSAM.MAXIMUM_ALLOWED);
            using ( WinAPIRegistryKey  regPolicyKey = this.OpenHklmSubkey( this.serverName, keyPath, options) )
            {
                if (regPolicyKey.ValueExists(EventLogAudit.REG_VALUE_ENABLED))
                {
					RegistryValueKind kind;
					object valueFromRegistry = regPolicyKey.GetValue(EventLogAudit.REG_VALUE_ENABLED, out kind, null );
					if ( RegistryValueKind.DWord == kind )
					{
						retVal = 0 != (int) valueFromRegistry;
					}
                }
            }
            return retVal;
        }

		/// <summary>
		/// For each log, size, retention and state are checked in turn. If a check throws, its
		/// result stays true, so only the error callback fires for that check and not the
		/// invalid-setting one.
		/// </summary>
		public void CheckEventLogPolicy( ICollection<LogInfo> logSettings, Handler handler )
		{
			foreach( LogInfo li in logSettings )
			{
				string keyPath = GetLogRegistryKeyName( li.LogName, li.LogType );
				
				bool result = true;
				UInt64 actualSizeBytes = 0;
				try
				{
					result = IsEventLogSizeOK( keyPath, li.Size, out actualSizeBytes);
				}
				catch( Exception ex )
				{
					handler.OnCheckSizeError( li, ex );
				}

				if ( ! result )
				{
					handler.OnInvalidSize( li, actualSizeBytes );
				}

				result = true;
				uint actualRetention = 0;
				bool autoArchiving = false;
				try
				{
					result = IsEventLogRetentionOK(keyPath, out actualRetention, out autoArchiving);
				}
				catch ( Exception ex )
				{
					handler.OnCheckRetentionError( li, ex );
				}
				if ( ! result )
				{
					handler.OnInvalidRetention( li, actualRetention, autoArchiving );
				}

				result = true;
				try
				{
					// Only ETW logs have their enabled state checked; other log types always pass
					// this step.
					if( li.LogType == LogType.Etw )
					{
						result = IsEventLogStateOK( keyPath );
					}
				}
				catch( Exception ex )
				{
					handler.OnCheckStateError( li, ex );
				}
				if ( ! result )
				{
					handler.OnInvalidState( li );
				}

			}

		}
		
        #region Nested type: Handler

        /// <summary>
        /// Callbacks for CheckEventLogPolicy: the OnInvalid methods receive the actual values
        /// found, and the OnCheck methods receive the exception thrown while reading.
        /// </summary>
        public abstract class Handler
		{
			public abstract void OnInvalidRetention( LogInfo li, uint actualRetention, bool autoArchiving );
			public abstract void OnInvalidSize( LogInfo li, UInt64 actualSize );
			public abstract void OnInvalidState( LogInfo li );
			public abstract void OnCheckSizeError( LogInfo li, Exception ex );
			public abstract void OnCheckRetentionError( LogInfo li, Exception ex );
			public abstract void OnCheckStateError( LogInfo li, Exception ex );
		}

		#endregion
	}
}
