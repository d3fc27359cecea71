/*
 * Carries the input of an event collection: the current server session, the configuration, the
 * managed object name, DC mode, the last-event list, whether audit policies are checked, and two
 * backup-log settings. It is marked Serializable so it can travel as a whole.
 * ReadBackupLogSettings and WriteBackupLogSettings move the two backup-log values between the
 * object and the agent's registry subkey under HKEY_LOCAL_MACHINE, stored as DWORDs.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    [Serializable]
    public class EventTask
    {
        private SCMLib.ServerSessions.Version0.ServerSession currentSession; 
        private SCMLib.TaskInfo.Version2.Configuration conf; 
        private string managedObjectName; 
        private bool dcMode;
        private List<LastEventInfo> lastEventList; 
        private bool checkAuditPolicies;
        /// <summary>
        /// Defaults to true until set or read from the registry.
        /// </summary>
        private bool processBackupLogs = true;
        int cleanAutoBackupLogs;
        
        public EventTask()
        {
            
        }

        public SCMLib.ServerSessions.Version0.ServerSession CurrentSession
        {
           get
           {
               return this.currentSession;
           }

           set
           {
               currentSession = value; 
           }
        }

        public SCMLib.TaskInfo.Version2.Configuration Conf
        {
            get
            {
                return this.conf;
            }

            set
            {
                this.conf = value;
            }
         
        }

        public string ManagedObjectName
        {
             get
             {
                return this.managedObjectName; 
             }

             set
             {
                 this.managedObjectName = value;
             }
        }

        public bool DcMode
        {
            get
            {
                return this.dcMode;
            }

            set
            {
                this.dcMode = value;
            }
        }

        /// <summary>
        /// Never returns null: a missing list is replaced by a new empty one, and that list is kept
        /// so that items added through this getter persist.
        /// </summary>
        public List<LastEventInfo> LastEventList
        {
            get
            {
                if(this.lastEventList != null)
                {
                    return this.lastEventList;
                }

                this.lastEventList = new List<LastEventInfo>();       
                return this.lastEventList;
            }

            set 
            {
                this.lastEventList = value;
            }
        }

        public bool CheckAuditPolicies
        {
            get
            {
                return this.checkAuditPolicies;  
            }

            set
            {
                this.checkAuditPolicies = value; 
            }
        }

        public bool ProcessBackupLogs
        {
            get
            {
                return processBackupLogs;
            }
            set
            {
                this.processBackupLogs = value;
            }
        }


        public int CleanAutoBackupLogs
        {
            get
            {
                return cleanAutoBackupLogs;
            }
            set
            {
                this.cleanAutoBackupLogs = value;
            }
        }
        
        /// <summary>
        /// Opens the agent key read-only. If the key is missing, both fields keep their current
        /// values. Missing values default to 0 and 1.
        /// </summary>
        public void ReadBackupLogSettings()
        {
            string pathToKey = EllaVanLib.Updater.GetKey(Globals.AgentRegistrySubKey);
            using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pathToKey, false))
            {

                if (regKey != null)
                {
                    this.cleanAutoBackupLogs = (int)regKey.GetValue(Globals.AgentRegistryCleanAutoBackupLogsValue, (int)0);
                    // Only a stored value of exactly 1 means true; for example, 0 or 2 both give
                    // false. A stored value that is not a DWORD makes the int cast throw.
                    this.processBackupLogs = ((int)regKey.GetValue(Globals.AgentRegistryProcessBackuplogsValue, (int) 1) == 1); 
                }
            }
        }

        /// <summary>
        /// Writes both settings as DWORDs, with the boolean as 1 or 0, which is the form
        /// ReadBackupLogSettings reads back. Every failure, including a missing key, is caught and
        /// traced, so the caller never sees an exception from this method.
        /// </summary>
        public void WriteBackupLogSettings()
        {
            try
            {
                string pathToKey = EllaVanLib.Updater.GetKey(Globals.AgentRegistrySubKey);
                using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pathToKey, true))
                {
                    if (regKey != null)
                    {
                        regKey.SetValue(Globals.AgentRegistryCleanAutoBackupLogsValue, cleanAutoBackupLogs, Microsoft.Win32.RegistryValueKind.DWord);
                        regKey.SetValue(Globals.AgentRegistryProcessBackuplogsValue, processBackupLogs ? 1 : 0, Microsoft.Win32.RegistryValueKind.DWord);
                    }
                    else
                    {
                        // The missing key path is thrown only so that it reaches the trace through
                        // the catch below.
                        throw new ArgumentException(pathToKey); 
                    } 
                }
            }
            catch(Exception ex)
            {
                Tracer.TraceFormatInfo(Localization.Messages.CanNotWriteLogBackupSettingsOnAgentSideError, ex); 
            }
        }

    }
}
