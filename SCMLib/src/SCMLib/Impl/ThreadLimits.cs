/*
 * Thread-count settings: an overall MaxThreads cap plus a per-section count, with defaults taken
 * from Concurrency.DefaultConcurrency.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.Impl
{
    [Serializable]
    public class ThreadLimits : SectionSettings<int>
    {
        public const int DefaultMaxThreads = 100;
        private int maxThreads = 100;

        public ThreadLimits()
        {
        }

	    public static ThreadLimits DefaultThreadLimits
        {
	      get
              {
		        // Each read builds a new instance, so callers may change it without affecting
		        // later defaults.
		        ThreadLimits ftl = new ThreadLimits();
                ftl.Settings = new List<SectionToValue<int>>();
		        foreach (KeyValuePair<Section, int> kvp in Concurrency.DefaultConcurrency)
		        {
			        ftl.Settings.Add(new SectionToValue<int>(kvp.Key, kvp.Value));
		        }
		        ftl.MaxThreads = DefaultMaxThreads;
                return ftl;
			}
	    }

        public int MaxThreads
        {
            get { return maxThreads; }
            set { maxThreads = value; }
        }

	    public override string ToString()
	    {
		    string s = string.Empty;
		    // Example output: "MaxThreads: 100" followed by one "Section: ..., Threads: N" line
		    // per setting, each ended by "\n".
		    s += string.Format("MaxThreads: {0}\n", maxThreads);
		    foreach (SectionToValue<int> stv in Settings)
		    {
			    s += string.Format("Section: {0}, Threads: {1}\n", stv.Section, stv.Value);
		    }
		    return s;
	    }
    }
}
