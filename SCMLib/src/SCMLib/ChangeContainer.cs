/*
 * Holds a ChangeCollectionReader that starts with an empty reader list, plus a change count that
 * is set separately and never computed from the readers.
 */
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.SC;

namespace SCMLib
{
	public class ChangeContainer
	{
        private ChangeCollectionReader changes = new ChangeCollectionReader(new List<IReader<SCChangeElem>>());
		private int changesCount;

		public ChangeContainer() { }

		public int ChangesCount
		{
			get { return this.changesCount; }
			set { this.changesCount = value; }
		}

        public ChangeCollectionReader Changes
		{
			get { return this.changes; }
			set { this.changes = value; }
		}
	}
}
