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

        private static uint level = 4;

        public static uint Level
        {
            get { return level; }
            set { level = value; }
        }

        public static void Init(uint traceLevel, int accessErrorLimit)
        {
            level = traceLevel;
        }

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

        public static void TraceFormatInfo(string format, params object[] args)
        {
            if (level == 0)
                return;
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
