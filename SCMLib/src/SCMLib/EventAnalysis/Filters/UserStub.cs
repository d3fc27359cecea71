/*
 * Rewrites who-changed data in place on each record. A record with no users gets the localized
 * unknown label mapped to the default time, which also becomes its change time. A record whose
 * first user looks like a system or service-host account has that user renamed to the unknown
 * label, keeping its value.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;

namespace SCMLib.EventAnalysis.Filters {
	public class UserStub : AlteringFilter<SCChangeElem> {
		private DateTime defaultTime;
		private List<string> serviceHostUsers = new List<string>();
		private List<string> stubUsers = new List<string>();

		public UserStub(DateTime defaultTime) {
			this.defaultTime = defaultTime;
		}

		private SCChangeElem replaceStub(SCChangeElem scce) {
			SCChangeElem res = scce;
			// Check and replace for SCM report
			if(scce.hWhoChanged.Count > 0) {
				// Only the first key in the table's enumeration order is checked; any further
				// users stay unchanged.
				string user = (string)new System.Collections.ArrayList(scce.hWhoChanged.Keys)[0];
				if(isUserServiceHost(user)) {
					// The new entry is added before the old one is removed, so the old value is
					// still readable when it is copied.
					scce.hWhoChanged.Add(LocalizedData.Current.Description_Unknown, scce.hWhoChanged[user]);
					scce.hWhoChanged.Remove(user);
				}
			} else {
				scce.hWhoChanged.Add(LocalizedData.Current.Description_Unknown, defaultTime);
				scce.when = defaultTime;
			}
			return res;
		}
		protected override bool Mangle(ref SCChangeElem t) {
			SCChangeElem res = replaceStub(t);
			// replaceStub returns the record it was given, so for a non-null record this branch is
			// always taken.
			if(res != null) {
				t = res;
				return true;
			} else
				return false;
		}

		protected override void Reset() { }

		private bool isUserStub(string user) {
			if(string.IsNullOrEmpty(user))
				throw new ArgumentException("user");
			foreach(string stubUser in stubUsers) {
				if(string.Equals(user, stubUser, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}

		private bool isUserServiceHost(string user) {
			if(string.IsNullOrEmpty(user))
				throw new ArgumentException("user");
			// Only names with exactly two backslash-separated parts qualify, for example NT
			// AUTHORITY\SYSTEM matches through its second part; otherwise the first part must
			// equal an entry in serviceHostUsers.
			string[] userComponenets = user.Split(@"\".ToCharArray());
			if(userComponenets.Length == 2) {
				if(userComponenets[1].Equals("SYSTEM", StringComparison.OrdinalIgnoreCase))
					return true;
				foreach(string serviceHost in serviceHostUsers) {
					if(string.Equals(userComponenets[0], serviceHost, StringComparison.OrdinalIgnoreCase))
						return true;
				}
			}
			return false;
		}
	}
}
