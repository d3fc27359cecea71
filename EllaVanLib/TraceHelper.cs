/*
 * Adds a listener that writes trace output to a file named after the running executable, on the
 * first call only; later calls return at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace EllaVanLib
{
    /// <summary>
    /// Sends the program's trace output to a log file beside its executable.
    /// </summary>
    public static class TraceHelper
    {
        private static bool initialized;

        public static void InitTracing()
        {
            if (initialized)
                return;
            string exe = Assembly.GetEntryAssembly() != null ? Assembly.GetEntryAssembly().Location : Assembly.GetExecutingAssembly().Location;
            try
            {
                // Path.ChangeExtension turns C:\x\app.exe into C:\x\app.trace.log.
                Trace.Listeners.Add(new TextWriterTraceListener(Path.ChangeExtension(exe, ".trace.log")));
                Trace.AutoFlush = true;
            }
            catch (Exception ex)
            {
                // The warning goes only to the listeners already registered; the flag is still set
                // below, so no later call retries.
                Trace.TraceWarning("Tracing to file is off: " + ex.Message);
            }
            initialized = true;
        }
    }
}
