using System;
using System.Collections.Generic;
using System.Collections;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;

namespace SCMLib.EventAnalysis.Filters {
	public class ReportFilter {
		public void FilterByTime(List<SCChangeElem> changesList, DateTime fromDate, DateTime toDate, bool filterSystem) {
			List<SCChangeElem> cleanedList = new List<SCChangeElem>();
			foreach(SCChangeElem fsce in changesList) {
				SCChangeElem result = FilterByTime(fsce, fromDate, toDate, filterSystem);
				if(result != null)
					cleanedList.Add(result);
			}

			changesList.Clear();
			changesList.AddRange(cleanedList);
		}

		public SCChangeElem FilterByTime(SCChangeElem fsce, DateTime fromDate, DateTime toDate, bool filterSystem) {
			// Check if the whole change is within the time range.
			if(fsce.when >= fromDate && fsce.when <= toDate || 
                !filterSystem && string.IsNullOrEmpty(fsce.GetWhoChangedString()))
				return fsce;

			// Check if some of the details are within the time range
			foreach(SCChangeDetails change in fsce.arrDetails) {
				if(change.when >= fromDate && change.when <= toDate)
					return fsce;
			}

			return null;
		}

		public static bool EqualsHash(Hashtable h1, Hashtable h2) {
			// If they have different 
			// number of items, they cannot be equal.
			if(h1.Count != h2.Count)
				return false;

			foreach(DictionaryEntry keyValuePair in h1) {
				if(!(h2.ContainsKey(keyValuePair.Key) && keyValuePair.Value.ToString() == h2[keyValuePair.Key].ToString()))
					return false;
			} // End For Each
			return true;
		}

		public static bool EqualsHashKeys(Hashtable h1, Hashtable h2) {
			// If they have different 
			// number of items, they cannot be equal.
			if(h1.Count != h2.Count)
				return false;

			foreach(DictionaryEntry keyValuePair in h1) {
				if(!(h2.ContainsKey(keyValuePair.Key)))
					return false;
			} // End For Each
			return true;
		}
	}
}
