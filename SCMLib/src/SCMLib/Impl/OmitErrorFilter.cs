/*
 * Filters errors using a list of omit rules tied to one managed-object name. The static helpers
 * turn lines read from a file into rules, dropping lines that do not parse.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;
using EllaVanLib;

namespace SCMLib.Impl
{
    public class OmitErrorFilter : SimpleFilter<Error>
    {
        public const string OmitErrorListName = "omiterrors.txt";

        List<OmitErrorEntry> omitFilters = new List<OmitErrorEntry>();
        string moName;

        public OmitErrorFilter(ICollection<OmitErrorEntry> filters, string moName)
        {
            omitFilters.AddRange(filters);
            this.moName = moName;
        }

        /// <summary>
        /// Returns false as soon as any rule matches all three fields of the error; with no rules,
        /// or no match, it returns true.
        /// </summary>
        protected override bool Filter(SCMLib.ServerSessions.Error t)
        {
            foreach (OmitErrorEntry entry in  omitFilters )
            {
                if (!entry.Filter(t, moName))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reset and Flush have nothing to do because the filter keeps no state between items.
        /// </summary>
        protected override void Reset()
        {
            
        }

        protected override void Flush()
        {
            
        }

        /// <summary>
        /// Each line is parsed on its own, and a line that throws is traced and skipped, so one bad
        /// line does not lose the others. The result may be empty.
        /// </summary>
        public static ICollection<OmitErrorEntry> ReadLines(ICollection<string> lines)
        {
            List<OmitErrorEntry> filtersList = new List<OmitErrorEntry>();
            foreach (string line in lines)
            {
                try
                {
                    OmitErrorEntry entry = new OmitErrorEntry();
                    entry.Init(line);
                    filtersList.Add(entry);
                }
                catch (Exception exc)
                {
                    Tracer.TraceFormatInfo(StringResolver.axq(1787391691), line, exc);
                }
            }
            return filtersList;
        }

        /// <summary>
        /// The file name is resolved by OmitReader against the library's directory; a missing or
        /// unreadable file yields an empty collection.
        /// </summary>
        public static ICollection<OmitErrorEntry> ReadFile(string omitFileName)
        {
            OmitReader reader = new OmitReader(omitFileName);
            return ReadLines(reader.ReadOmitFile());
        }
    }
}
