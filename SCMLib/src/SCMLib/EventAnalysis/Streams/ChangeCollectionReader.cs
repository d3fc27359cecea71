/*
 * Chains several SCChangeElem readers into one sequence, enumerating each in list order and moving
 * on when one is exhausted. The object is its own enumerator; GetEnumerator hands out a fresh
 * chain over the same readers. Each inner enumerator is disposed when the chain moves past it.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams {
    using EllaVanLib.DataBase.SC;

	public class ChangeCollectionReader : IReader<SCChangeElem> {
		System.Collections.Generic.List<IReader<SCChangeElem> > readers = new System.Collections.Generic.List<IReader<SCChangeElem> >();
		System.Collections.Generic.IEnumerator<SCChangeElem> ie;
		int curReaderIndex = -1;

		public  ChangeCollectionReader( System.Collections.Generic.List<IReader<SCChangeElem> > readerList ) {
			readers.AddRange(readerList);
		}

		SCChangeElem  fsce;
		bool inited;

		public void Init() {
			if (!inited) {
				NextReader();
				inited = true;
			}
		}

		public bool NextReader() {
            CloseCurrentReader();

			// Advances only while a reader remains: with three readers the index goes -1, 0, 1, 2,
			// and at 2 the test 2 <= 1 fails.
			if (curReaderIndex <= readers.Count - 2) {
				curReaderIndex++;
				ie = readers[curReaderIndex].GetEnumerator();
				return true;
			}
			return false;
		}

		#region IEnumerable<FSCE> Members

		public System.Collections.Generic.IEnumerator<SCChangeElem> GetEnumerator() {
			return new ChangeCollectionReader(readers);
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return new ChangeCollectionReader(readers);
		}

		#endregion

		#region IReader<FSCE> Members

		public SCChangeElem Current {
			get { return fsce; }
		}

		#endregion

		#region IDisposable Members

		public void Dispose() {
			Close();
		}

		#endregion

		#region IEnumerator Members

		object System.Collections.IEnumerator.Current {
			get { return fsce; }
		}

		/// <summary>
		/// Loops so that empty readers are skipped; returns false only after the last reader is
		/// exhausted.
		/// </summary>
		public bool MoveNext() {
			Init();

			do {
				if (ie != null && ie.MoveNext()) {
					fsce = ie.Current;
					return true;
				}
			} while (NextReader());
			return false;
		}

		public void Reset() {
		}

        void CloseCurrentReader() {
            if (ie != null) { 
                ie.Dispose();
            }
            ie = null;
        }

        /// <summary>
        /// Rewinds to before the first reader, so a later MoveNext starts again from readers[0].
        /// </summary>
        public void Close() {
            CloseCurrentReader();
            curReaderIndex = -1;
            inited = false;
        }

		#endregion
	}
}
