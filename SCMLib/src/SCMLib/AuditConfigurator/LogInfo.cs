/*
 * Serializable settings for one event log: its type, which chooses the registry root; its name;
 * and the minimum size in bytes.
 */
namespace SCMLib.AuditConfigurator
{
	using System;

    [Serializable]
	public class LogInfo
	{
		public LogType LogType
		{
			get { return logType; }
			set { logType = value; }
		}
		private LogType logType;

		public string LogName
		{
			get { return logName; }
			set { logName = value; }
		}
		private string logName;

		public UInt64 Size
		{
			get { return size;}
			set { size = value;}
		}

		UInt64 size;
	}
}
