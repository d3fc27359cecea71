/*
 * Records which event log of which server a file holds. The three strings come from the
 * constructor or the properties, with no checks, so any of them may be null.
 */
using System;

namespace SCMLib.ServerSessions
{
    [Serializable]
    public class EventLogFile
    {
        private string serverName;
        private string logName;
        private string fileName;

        public EventLogFile()
        {
        }

        /// <summary>
        /// The arguments come in the order file, server, log, which differs from the order of the
        /// properties.
        /// </summary>
        public EventLogFile(string fileName, string serverName, string logName)
        {
            this.fileName = fileName;
            this.serverName = serverName;
            this.logName = logName;
        }

        public string ServerName
        {
            get { return serverName; }
            set { serverName = value; }
        }

        public string LogName
        {
            get { return logName; }
            set { logName = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }
    }
}
