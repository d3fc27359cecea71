using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using Microsoft.Win32;

namespace SCMLib.Impl
{
	/// <summary>
	/// Controls the max number of concurrently running threads for each section.
	/// </summary>
	public class Concurrency : ISectionTracker
	{
		#region Variables

		Dictionary<Section, Semaphore> semaphores = new Dictionary<Section, Semaphore>();
		IDictionary<Section, int> concurrencies = new Dictionary<Section, int>();

		#endregion

		#region Constructor

		/// <summary>
		/// Creates a new concurrency instance. 
		/// </summary>
		/// <param name="concur">
		/// Defines non-default values, <see cref="ThreadLimits"/> for the default values.
		/// </param>
		public Concurrency( ICollection<SectionToValue<int>> concur )
		{
			SectionSettings<int>.InitSections( concurrencies, ThreadLimits.DefaultThreadLimits.Settings );
			SectionSettings<int>.InitSections( concurrencies, concur );
			
			AddValuesToSections( concurrencies );
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns the default concurrency.
		/// </summary>
		public static IDictionary<Section, int> DefaultConcurrency
		{
			get
			{
				Dictionary<Section, int> retConcur = new Dictionary<Section, int>();

				retConcur[Section.AgentMode] = 100;
				retConcur[Section.Validation] = 10;

				retConcur[Section.EventCollection] = retConcur[Section.AgentMode];
				retConcur[Section.ShapshotCollection] = retConcur[Section.AgentMode];
				retConcur[Section.DataAnalysis] = 10;

				return retConcur;
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Initializes the semaphores.
		/// </summary>
		private void AddValuesToSections( IDictionary<Section, int> concurrencies )
		{
			foreach ( Section s in Enum.GetValues( typeof( Section) ) )
			{
				int v;
				if ( !concurrencies.TryGetValue( s, out v ) )
                    v = DefaultConcurrency[s];
                semaphores[s] = new Semaphore( v, v );
			}
		}

		#endregion


		/// <summary>
		/// Returns the configured concurrency value for the given section.
		/// </summary>
		public int GetConcurrency( Section s )
		{
			foreach( KeyValuePair<Section, int> kvp in concurrencies )
			{
				if( kvp.Key == s )
					return kvp.Value;
			}

			return -1;
		}

		#region ISectionTracker

		/// <summary>
        /// Decrements semaphore count when entering a section.
		/// </summary>
		/// <param name="s">Section to enter.</param>
		public void EnterSection( Section s )
		{
            this.semaphores[s].WaitOne();
		}

        /// <summary>
        /// Increments semaphore count when exiting a section.
        /// </summary>
        /// <param name="s">Section to exit.</param>
		public void ExitSection( Section s )
		{
            // Free space for new threads.
			this.semaphores[s].Release();
		}

		#endregion
	}
}
