using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using SCMLib.ConfigVersion;
using SCMLib.ServerAnalysis;

namespace SCMLib.ServerSessions.Version0
{
	/// <summary>
	/// This class encapsulates information about one snapshot stored in repository and some
	/// garbage like agent persistent storage and whether MO was agent's last use.
	/// </summary>
	[Serializable]
	public class ServerSession : IComparable<ServerSession>, IConverter
	{
		/// <summary>
		/// Version of the session format this code writes.
		/// </summary>
		public const string VerString = "1.0.0.0";

		#region fields

		private EditionType edition;
		private Version version;

		private BaseNode node;

		private bool isClosed;
		private Guid agentPersistentStorage;
		private bool lastAgentUse;
		#endregion

		#region ctors

		public ServerSession()
		{ }

		#endregion

		#region properties

		public EditionType Edition
		{
			get { return edition; }
			set { edition = value; }
		}

		[XmlIgnore]
		public Version Version
		{
			get { return version; }
			set { version = value; }
		}
		public string VersionString
		{
			get { return version == null ? null : version.ToString(); }
			set
			{
				if (value != null)
					version = new Version(value);
				else
					version = new Version();
			}
		}

		public string ServerName
		{
			get { return node != null && node.ServerData != null ? node.ServerData.ServerName : null; }
		}

		public SCMLib.ServerAnalysis.BaseNode Node
		{
			get { return node; }
			set { node = value; }
		}

		private List<SystemSnapshotFile> systemSnapshots = new List<SystemSnapshotFile>();

		public List<SystemSnapshotFile> SystemSnapshots
		{
			get { return systemSnapshots; }
			set
			{
				if (value != null)
					systemSnapshots = value;
				else
					systemSnapshots = new List<SystemSnapshotFile>();
			}
		}

		/// <summary>
		/// list of change files.
		/// </summary>
		private List<ChangesFile> changes = new List<ChangesFile>();

		public List<ChangesFile> Changes
		{
			get { return changes; }
			set
			{
				if (value != null)
					changes = value;
				else
					changes = new List<ChangesFile>();
			}
		}

		/// <summary>
		/// list of event logs.
		/// </summary>
		private List<EventLogFile> eventLogs = new List<EventLogFile>();

		public List<EventLogFile> EventLogs
		{
			get { return eventLogs; }
			set
			{
				if (value != null)
					eventLogs = value;
				else
					eventLogs = new List<EventLogFile>();
			}
		}

		private List<string> errorFiles = new List<string>();

		public List<string> ErrorFiles
		{
			get { return errorFiles; }
			set
			{
				if (value != null)
					errorFiles = value;
				else
					errorFiles = new List<string>();
			}
		}

		private List<Error> errors = new List<Error>();

		public List<Error> Errors
		{
			get { return errors; }
			set
			{
				if (value != null)
					errors = value;
				else
					errors = new List<Error>();
			}
		}

		public ICollection<Error> FilterErrors(string moName)
		{
			return Error.FilterErrors(Errors, moName);
		}

		DateTime startTime = DateTime.UtcNow;
		DateTime endTime = DateTime.UtcNow;


		/// <summary>
		/// Start time of snapshot - = time of file creation .$SCSNAP. At end of collection - = calculated as Time property
		/// </summary>
		public DateTime StartTime
		{
			get { return startTime; }
			set { startTime = value; }
		}

		/// <summary>
		/// End time of snapshot - = time of file creation - time of second snapshot. If second does not exist - = calculated as Time property
		/// </summary>
		public DateTime EndTime
		{
			get { return endTime; }
			set { endTime = value; }
		}


		/// <summary>
		/// Whether session has is in transaction. Unused.
		/// </summary>
		public bool IsClosed
		{
			get { return isClosed; }
			set { isClosed = value; }
		}

		/// <summary>
		/// Persistent data for Agent run during the last snapshotting
		/// </summary>
		public Guid AgentPersistentStorage
		{
			get { return agentPersistentStorage; }
			set { agentPersistentStorage = value; }
		}

		/// <summary>
		/// true if this snapshot was created using the agent-based snapshotting
		/// </summary>
		public bool LastAgentUse
		{
			get { return lastAgentUse; }
			set { lastAgentUse = value; }
		}

		/// <summary>
		/// Full filename of session.
		/// </summary>
		public string FileName
		{
			get { return SCSnapFunctions.GetSnapshotFileNameWoExt(startTime) + Globals.SessionFileExtension; }
		}

		private List<BaseNode> nodeList = new List<BaseNode>();

		[XmlIgnore]
		public List<BaseNode> NodeList
		{
			get
			{
				if (nodeList != null)
					return nodeList;
				nodeList = new List<BaseNode>();
				
				return nodeList;
			}
			set
			{
				nodeList = value;
			}
		}

		#endregion

		#region methods


		public string GenerateChangesFileName(EditionType edition)
		{
			return GenerateChangesFileName(StartTime, edition);
		}

		public string GenerateChangesFileName(DateTime date, EditionType edition)
		{
			return SCSnapFunctions.GetSnapshotFileNameWoExt(date) + Globals.ChangesFileExtension(edition);
		}

		public string GetWarningText(ICollection<Error> errList)
		{
			var filteredList = new List<Error>(errList);
			filteredList.Sort(new ErrorComparer());

			var stb = new StringBuilder();
			foreach (var error in filteredList)
			{
				stb.AppendLine(error.ToString());
			}

			return stb.ToString();
		}

		public string GetSessionErrorText(ICollection<Error> errList)
		{
			var filteredList = new List<Error>(errList);
			filteredList.Sort(new ErrorComparer());
			var stb = new StringBuilder();

			foreach (Error error in filteredList)
				stb.AppendLine(error.ToString());

			return stb.ToString();
		}

		public ICollection<Error> GetErrorsForWarningAttachment(ICollection<Error> errList)
		{
			return errList;
		}

		#endregion

		public int CompareTo(ServerSession other)
		{
			return this.startTime.CompareTo(other.startTime);
		}


		public List<EventLogFile> FindEventLogsByServerName(string serverName)
		{
			List<EventLogFile> eventLogFiles = new List<EventLogFile>();
			foreach (var evl in EventLogs)
			{
				if (String.Equals(evl.ServerName, serverName, StringComparison.OrdinalIgnoreCase))
				{
					eventLogFiles.Add(evl);
				}
			}

			return eventLogFiles;
		}




		#region IConverter Members

		/// <summary>
		/// Returns list of types converted by this converter
		/// </summary>
		/// <returns>List of types</returns>
		public ICollection<Type> CanConvertFrom()
		{
			return new List<Type>();
		}

		/// <summary>
		/// Conversion function.
		/// </summary>
		public object ConvertFrom(object config)
		{
			throw new NotImplementedException();
		}

		#endregion

	}
}
