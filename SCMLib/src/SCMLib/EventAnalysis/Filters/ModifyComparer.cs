/*
 * Treats two change records as duplicates only when both are modifications with the same object
 * type and the same path, compared case-insensitively, and the same users with equal per-user
 * values.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;

namespace SCMLib.EventAnalysis.Filters {
	public class ModifyComparer : IEqualityComparer<SCChangeElem> {
		public bool Equals(SCChangeElem x, SCChangeElem y){
			if(ReferenceEquals(x, null) || ReferenceEquals(y, null))
				return false;
			// Check whether the objects are the same object. 
			if(ReferenceEquals(x, y)) 
				return true;  // same object
			// Any exception during the comparison, such as one raised by a null user table, makes
			// the pair unequal instead of propagating.
			try {
				if(x.ctChangeType == ChangeType.ctModified &&
				   x.ctChangeType == y.ctChangeType &&
				   x.strObjectType == y.strObjectType &&
				   String.Equals(x.strObjectPath, y.strObjectPath, StringComparison.OrdinalIgnoreCase) &&
				   WhoChangedEquals(x, y)) 
						return true;
				else
					return false;
			} catch(Exception /*ignore*/) {
				return false;
			}
		}

		/// <summary>
		/// Counts must match first; then every key of a must exist in b with an Object.Equals-equal
		/// value, so {u1:t1} against {u1:t2} is unequal.
		/// </summary>
		private bool WhoChangedEquals(SCChangeElem a, SCChangeElem b) {
			if(a.hWhoChanged.Count != b.hWhoChanged.Count)
				return false;
			foreach(string item in a.hWhoChanged.Keys) {
				if(!b.hWhoChanged.Contains(item) || !Object.Equals(a.hWhoChanged[item], b.hWhoChanged[item]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Users are left out of the hash, so records differing only in users share a bucket and
		/// Equals decides; a null type or path hashes as empty.
		/// </summary>
		public int GetHashCode(SCChangeElem obj) {
			return ((int)obj.ctChangeType ^ StringComparer.Ordinal.GetHashCode(obj.strObjectType??string.Empty) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.strObjectPath??string.Empty)).GetHashCode();
		}
	}
}
