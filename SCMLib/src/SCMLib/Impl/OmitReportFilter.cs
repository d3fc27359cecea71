/*
 * Applies the loaded omit rules to a stream of changes as an AlteringFilter, for one managed
 * object name and server fixed at construction. ReadFile and ReadLines turn the omit list into
 * OmitReportEntry rules and skip lines that fail to parse. Mangle runs the rules in list order on
 * each change.
 */
using System;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;
using System.Collections.Generic;

namespace SCMLib.Impl {
    public class OmitReportFilter : AlteringFilter<SCChangeElem> {
        public const string OmitReportListName = @"omitreportlist.txt";

        /// <summary>
        /// The omit-report list beside the library.
        /// </summary>
        public static string OmitReportFile
        {
            get { return Funcs.Combine(Funcs.GetSCMLibDirectory(), OmitReportListName); }
        }
        public const string OmitDbListName = @"omitdblist.txt";
        string moName, serverName;
        List<OmitReportEntry> filters = new List<OmitReportEntry>();

        public OmitReportFilter(ICollection<OmitReportEntry> filters, string moName, string serverName) {
            this.filters.AddRange(filters); 
			this.moName = moName;
			this.serverName = serverName;
	    }

        /// <summary>
        /// Each rule sees the change as trimmed by the rules before it. The first rule that reports
        /// nothing left ends the loop with false. An empty rule list returns true.
        /// </summary>
        protected override bool Mangle(ref SCChangeElem t)
        {
			foreach (OmitReportEntry ore in filters)
			{
				if (!ore.Mangle(ref t, moName, serverName))
					return false;
			}
			return true;
		}

        protected override void Reset() {
        }


        public static ICollection<OmitReportEntry> ReadLines(ICollection<string> lines) {
	        List<OmitReportEntry> res = new List<OmitReportEntry>();

	        // A bad line is traced as a warning and skipped, so one malformed rule does not
	        // discard the rest; no lines give an empty collection.
	        foreach (string line in lines) {
		        try {
			        OmitReportEntry oe = new OmitReportEntry();
			        oe.Init(line);
			        res.Add(oe);
		        } catch (Exception ex) {
			        Tracer.TraceFormatInfo(Tracer.Level.Warning, @"Could not parse omit line {0}: {1}", line, ex);
		        }
	        }
	        return res;
        }
		
		public static ICollection<OmitReportEntry> ReadFile(string omitFileName) {
			OmitReader or = new OmitReader(omitFileName);
			return ReadLines(or.ReadOmitFile());
		}
    }
}
