/*
 * Splits each change record made by several users into one deep copy per user, each copy holding
 * only that user's entry, for records both pulled through Read and pushed through Write; records
 * with zero or one user pass through as they are.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;

namespace SCMLib.EventAnalysis.Filters {
	public class UserSplitter : Filter<SCChangeElem> {
		private Queue<SCChangeElem> splittedQueue = new Queue<SCChangeElem>();

		public UserSplitter() : base() { }

		/// <summary>
		/// Copies wait in splittedQueue and are handed out one per call, so the input is read again
		/// only once the queue is empty; a null input yields null.
		/// </summary>
		protected override SCChangeElem Read() {
			if(this.splittedQueue.Count == 0) {
				SCChangeElem input = this.Input.Read();
				if(input == null)
					return null;
				if(input.hWhoChanged.Count <= 1)
					splittedQueue.Enqueue(input);
				else {
					foreach(string user in input.hWhoChanged.Keys) {
						SCChangeElem copiedChange = Funcs.DeepCopy(input);
						// The copy's table is emptied and then given the single user, so every
						// copy ends with exactly one entry.
						copiedChange.hWhoChanged.Clear();
						copiedChange.hWhoChanged.Add(user, input.hWhoChanged[user]);
						this.splittedQueue.Enqueue(copiedChange);
					}
				}
			}
			return this.splittedQueue.Dequeue();
		}

		protected override void Write(SCChangeElem scce) {
			if(scce.hWhoChanged.Count <= 1)
				this.Output.Write(scce);
			else {
				foreach(string user in scce.hWhoChanged.Keys) {
					SCChangeElem copiedChange = Funcs.DeepCopy(scce);
					copiedChange.hWhoChanged.Clear();
					copiedChange.hWhoChanged.Add(user, scce.hWhoChanged[user]);
					this.Output.Write(copiedChange);
				}
			}
		}

		protected override void Flush() {
			this.Output.Flush();
		}

		/// <summary>
		/// Clearing discards split copies that have not yet been read.
		/// </summary>
		protected override void Reset() {
			splittedQueue.Clear();
		}
	}
}
