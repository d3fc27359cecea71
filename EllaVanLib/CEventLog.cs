/*
 * Writes informational entries to the Application log under one source name, which every caller
 * shares through a single static instance and field.
 */
using System;
using System.Diagnostics;

namespace EllaVanLib
{
    /// <summary>
    /// Writes the program's messages into the Application event log under its source name.
    /// </summary>
    public class CEventLog
    {
        private static readonly CEventLog instance = new CEventLog();
        private static string sourceId = "EllaVan";

        public static void SetSourceId(string source)
        {
            sourceId = source;
        }

        public static CEventLog GetInstance()
        {
            return instance;
        }

        public void LogEvent(string category, string message)
        {
            try
            {
                // Registers the source on first use; a failure here or in writing is only traced,
                // so logging never throws into the caller.
                if (!EventLog.SourceExists(sourceId))
                    EventLog.CreateEventSource(sourceId, "Application");
                EventLog.WriteEntry(sourceId, category + ": " + message, EventLogEntryType.Information);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Cannot write to the event log: " + ex.Message);
            }
        }
    }
}
