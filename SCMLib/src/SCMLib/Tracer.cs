/*
 * Sends library trace output to System.Diagnostics.Trace as information events, gated by one
 * static level. At 0 everything is suppressed, and any other value lets every message through.
 * Warning and Error are not written as separate trace event types; they are marked by a text
 * prefix on the format. Formatted calls fall back to printing the raw format and its arguments
 * when the format cannot be applied.
 */
using System;
using System.Diagnostics;

namespace SCMLib
{
    /// <summary>
    /// Trace output of the library and the agent, filtered by a level (0 = off).
    /// </summary>
    public static class Tracer
    {
        public const int AccessErrorLimit = 100;

        /// <summary>
        /// This is the level in force until Init runs. The methods here test only whether it is
        /// zero or nonzero.
        /// </summary>
        private static uint level = 4;

        /// <summary>
        /// Kind of a trace message.
        /// </summary>
        public enum Level
        {
            INFO,
            Warning,
            Error
        }

        /// <summary>
        /// The level trace output is filtered by.
        /// </summary>
        public static uint TraceLevel
        {
            get { return level; }
        }

        /// <summary>
        /// Traces the text of each error.
        /// </summary>
        public static void TraceErrors(System.Collections.Generic.IEnumerable<ServerSessions.Error> errors)
        {
            // Each error becomes one "severity: server: text" line through the formatted path, so
            // nothing is written while the level is 0.
            foreach (ServerSessions.Error e in errors)
                TraceFormatInfo("{0}: {1}: {2}", e.Severity, e.ServerName, e.Text);
        }

        public static void Init(uint traceLevel, int accessErrorLimit)
        {
            level = traceLevel;
        }

        /// <summary>
        /// The message is passed as a plain string, so braces in it are not read as placeholders.
        /// </summary>
        public static void TraceInfo(string message)
        {
            if (level > 0)
                Trace.TraceInformation(message);
        }

        public static void TraceInfo(Exception ex)
        {
            if (level > 0)
                Trace.TraceInformation(Convert.ToString(ex));
        }

        /// <summary>
        /// INFO takes the plain path. Warning and Error put their enum name in front of the format,
        /// so Error with "x {0}" becomes "Error: x {0}", still written as an information event.
        /// </summary>
        public static void TraceFormatInfo(Level kind, string format, params object[] args)
        {
            if (kind == Level.INFO)
                TraceFormatInfo(format, args);
            else if (level > 0)
                TraceFormatInfo(kind + ": " + format, args);
        }

        public static void TraceFormatInfo(string format, params object[] args)
        {
            if (level == 0)
                return;
            // If the placeholders don't fit the arguments, the raw format is written followed by
            // the arguments separated by spaces: "x {1}" with the single argument a gives "x {1}
            // a".
            try
            {
                Trace.TraceInformation(format, args);
            }
            catch (FormatException)
            {
                Trace.TraceInformation(format + " " + string.Join(" ", Array.ConvertAll(args, a => Convert.ToString(a))));
            }
        }
    }
}
