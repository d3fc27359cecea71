/*
 * Serializable parameter set that SystemSnapshot reads on its worker thread. The session names the
 * persistent data folder and is returned as the result, and the managed object name is unescaped
 * and passed to the DataSaver.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    [Serializable]
    public class SnapshotTask
    {
        /// <summary>
        /// Must be non-null when the snapshot runs, since its AgentPersistentStorage builds the
        /// data path; a null value makes the snapshot report Failure.
        /// </summary>
        private ServerSessions.Version0.ServerSession currentSession;
        private TaskInfo.Version2.Configuration conf;
        private String managedObjectName;
        private Boolean configureAuditOnServers;
        private List<String> omitStoreList = new List<string>();
		private ICollection<String> accountServers = new List<String>();

		public SnapshotTask()
		{
		}

		public ServerSessions.Version0.ServerSession CurrentSession
		{
			get
			{
				return currentSession;
			}
			set
			{
				currentSession = value;
			}
		}

		public TaskInfo.Version2.Configuration Conf
		{
			get
			{
				return conf;
			}
			set
			{
				conf = value;
			}
		}

		public String ManagedObjectName
		{
			get
			{
				return managedObjectName;
			}
			set
			{
				managedObjectName = value;
			}
		}

		public Boolean ConfigureAuditOnServers
		{
			get
			{
				return configureAuditOnServers;
			}
			set
			{
				configureAuditOnServers = value;
			}
		}

		public List<String> OmitStoreList
		{
			get
			{
                if (this.omitStoreList == null)
                {
                    omitStoreList = new List<String>();
                }
				return omitStoreList;
			}
			set
			{
				omitStoreList = value;
			}
		}

		/// <summary>
		/// Unlike OmitStoreList, this getter does not recreate a null list, so assigning null
		/// leaves it null.
		/// </summary>
		public ICollection<String> AccountServers
		{
			get
			{
				return accountServers;
			}
			set
			{
				accountServers = value;
			}
		}
	}
}
