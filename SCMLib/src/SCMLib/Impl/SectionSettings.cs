/*
 * Serializable list of section-to-value pairs that ThreadLimits and TimeLimits build on, with a
 * helper to load the pairs into a lookup map.
 */
using System;

using System.Collections.Generic;

namespace SCMLib.Impl
{
    [Serializable]
    public class SectionSettings<T>
	{

        protected List<SectionToValue<T>> settings = new List<SectionToValue<T>>();

		public SectionSettings()
		{
		}

		public List<SectionToValue<T>> Settings
		{
			get
			{
				// Recreates the list if it was set to null, so callers never get null.
				if (settings == null)
					settings = new List<SectionToValue<T>>();
				return settings;
			}
			set
			{
				settings = value;
			}
		}
        public static void InitSections(IDictionary<Section, T> map, ICollection<SectionToValue<T>> col)
        {
            // A section that appears twice keeps the later value; map entries for other sections
            // stay.
            foreach (SectionToValue<T> kvp in col)
                map[kvp.Section] = kvp.Value;
		}
	}
}
