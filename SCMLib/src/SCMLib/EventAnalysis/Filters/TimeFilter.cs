/*
 * Stream filter whose Mangle accepts a change record only when ReportFilter.FilterByTime returns
 * it for the range and system flag fixed at construction; otherwise Mangle returns false.
 */
using System;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.SC;

namespace SCMLib.EventAnalysis.Filters {
	public class TimeFilter : AlteringFilter<SCChangeElem> {
		private DateTime fromDate;
		private DateTime toDate;
		private bool filterSystem;
		private ReportFilter reportFilter = new ReportFilter();
		public TimeFilter(DateTime fromDate, DateTime toDate, bool filterSystem) {
			this.fromDate = fromDate;
			this.toDate = toDate;
			this.filterSystem = filterSystem;
		}

		protected override bool Mangle(ref SCChangeElem t) {
			SCChangeElem res = reportFilter.FilterByTime(t, this.fromDate, this.toDate, this.filterSystem);
			if(res != null) {
				t = res;
				return true;
			} else
				return false;
		}

		/// <summary>
		/// No per-run state is kept, so there is nothing to clear.
		/// </summary>
		protected override void Reset() { }
	}
}
