/*
 * Serializable record with one entry per event log name, held in EventTask.LastEventList and
 * handed to the collector during event collection. It stores the values as given, with no checks.
 */
using System;

namespace SCMLib.Agent.Operations
{
    [Serializable]   
    public class LastEventInfo
    {
        private string logName;
        private uint lastTw;        
        private uint lastRn;

        public string LogName
        {
            get
            {
                return this.logName;
            }

            set
            {
                this.logName = value;
            }
        }

        public uint LastTw
        {
            get
            {
                return this.lastTw; 
            }

            set
            {
                this.lastTw = value;
            }
        }


        public uint LastRn
        {
            get
            {
                return this.lastRn; 
            }

            set
            {
                this.lastRn = value;
            }
        }
    }
}
