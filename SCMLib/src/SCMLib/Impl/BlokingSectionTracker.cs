using System.Collections.Generic;

namespace SCMLib.Impl
{
	/// <summary>
	/// A section tracker with non-blocking and blocking listeners.
	/// The difference is the following: Listeners contained in the "blocker" collection can be tracked
	/// if only one single section is executed only at a time. If anoher section is executed the previous section
	/// must be finished. "Normal" section trackers are simple event listeners without any side-effects.
	/// </summary>
	public class BlokingSectionTracker : ISectionTracker
	{
		#region Variables

		protected Section currentSection;
		protected List<ISectionTracker> blockers = new List<ISectionTracker>();
		protected List<ISectionTracker> nonBlockers = new List<ISectionTracker>();

		#endregion


		#region Public Methods

		/// <summary>
		/// Adds a section tracker
		/// </summary>
		/// <param name="ist"></param>
		/// <param name="isBlocker">Merk if the section is a blocker</param>
		public void AddTracker( ISectionTracker ist, bool isBlocker )
		{
			if( isBlocker )
				blockers.Add( ist );
			else
				nonBlockers.Add( ist );
		}

		/// <summary>
		/// Function for notifying section observers about entering a section.
		/// </summary>
		/// <param name="s">Section</param>
		public void EnterSection( Section s )
		{
			EnterSection( s, blockers );
			EnterSection( s, nonBlockers );

			currentSection = s;
		}

		/// <summary>
        /// Function for notifying section observers about exiting a section.
		/// </summary>
		/// <param name="s">Section</param>
		public void ExitSection( Section s )
		{
			ExitSection( s, blockers );
			ExitSection( s, nonBlockers );
		}

        #endregion

        #region Private Methods

        /// <summary>
        /// Notify the given section trackers about entering a section.
        /// </summary>
        protected void EnterSection( Section s, IEnumerable<ISectionTracker> listeners )
        {
            foreach( ISectionTracker ist in listeners )
                ist.EnterSection( s );
        }

        /// <summary>
        /// Notify the given section trackers about exiting a section.
        /// </summary>
        protected void ExitSection( Section s, IEnumerable<ISectionTracker> listeners )
        {
            foreach( ISectionTracker ist in listeners )
                ist.ExitSection( s );
        }

        #endregion


        public Section CurrentSection
		{
			get { return currentSection; }
		}
	}
}
