/*
 * Per-section time limits built on SectionSettings, with a fixed default set for five sections.
 */
using System;
using System.Collections.Generic;


namespace SCMLib.Impl
{
    [Serializable]
    public class TimeLimits : SectionSettings<int>
    {
		public static TimeLimits DefaultTimeLimits
        {
            get
            {
                // Each read builds a new instance, so changes to one do not reach later defaults.
                Dictionary<Section, int> tl = new Dictionary<Section, int>();
                tl[Section.AgentMode] = 180;
                tl[Section.Validation] = 5;
                tl[Section.EventCollection] = 180;
                tl[Section.ShapshotCollection] = 180;
                tl[Section.DataAnalysis] = 60;
                TimeLimits ftl = new TimeLimits();
                foreach(KeyValuePair<Section, int> kvp in tl)
                    ftl.Settings.Add(new SectionToValue<int>(kvp.Key, kvp.Value));
                return ftl;
            }
        }

        public override string ToString()
        {
            string s = string.Empty;
            // Writes one line per section, for example "Section: ..., Threads: 5\n" for the
            // default validation entry.
            foreach (SectionToValue<int> stv in Settings)
            {
                s += string.Format("Section: {0}, Threads: {1}\n", stv.Section, stv.Value);
            }
            return s;
        }
    }
}
