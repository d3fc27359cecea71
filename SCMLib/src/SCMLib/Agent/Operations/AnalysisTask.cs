using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Parameters of the data analysis the agent runs: the sessions to compare, the configuration,
    /// the managed object and the servers that resolve account names.
    /// </summary>
    [Serializable]
    public class AnalysisTask
    {
        public ServerSessions.Version0.ServerSession CurrentSession;
        public ServerSessions.Version0.ServerSession PreviousSession;
        public TaskInfo.Version2.Configuration Conf;
        public string ManagedObjectName;
        private ICollection<string> accountServers = new List<string>();

        public ICollection<string> AccountServers
        {
            get { return accountServers; }
            set { accountServers = value; }
        }
    }
}
