/*
 * Parameters of the audit configuration the agent runs on its own computer: the server session the
 * problems are written into, the audit categories and logs to set, and how to set them.
 */
using System;
using System.Collections.Generic;
using SCMLib.AuditConfigurator;

namespace SCMLib.Agent.Operations
{
    [Serializable]
    public class AuditSettingsTask
    {
        private ServerSessions.Version0.ServerSession currentSession;
        private AuditCategoryMap auditSettings = new AuditCategoryMap();
        private List<LogInfo> logs = new List<LogInfo>();
        private bool useGranularPolicies;
        private bool dcMode;

        public ServerSessions.Version0.ServerSession CurrentSession
        {
            get { return currentSession; }
            set { currentSession = value; }
        }

        public AuditCategoryMap AuditSettings
        {
            get { return auditSettings; }
            set { auditSettings = value; }
        }

        public List<LogInfo> Logs
        {
            get { return logs; }
            set { logs = value; }
        }

        public bool UseGranularPolicies
        {
            get { return useGranularPolicies; }
            set { useGranularPolicies = value; }
        }

        public bool DcMode
        {
            get { return dcMode; }
            set { dcMode = value; }
        }
    }
}
