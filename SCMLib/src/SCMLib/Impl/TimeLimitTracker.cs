using System;
using System.Collections.Generic;

namespace SCMLib.Impl
{
    /// <summary>
    /// Watches how long a collection thread stays in its current section; each section has a
    /// limit in minutes (<see cref="TimeLimits"/>, defaults for those not given).
    /// </summary>
    public class TimeLimitTracker : ISectionTracker
    {
        private readonly IDictionary<Section, int> minutes = new Dictionary<Section, int>();
        private readonly object sync = new object();
        private bool inSection;
        private Section current;
        private DateTime enteredUtc;

        public TimeLimitTracker(ICollection<SectionToValue<int>> limits)
        {
            SectionSettings<int>.InitSections(minutes, TimeLimits.DefaultTimeLimits.Settings);
            SectionSettings<int>.InitSections(minutes, limits);
        }

        /// <summary>
        /// Minutes allowed for the section.
        /// </summary>
        public int GetMinutes(Section s)
        {
            return minutes[s];
        }

        /// <summary>
        /// True while the thread is in a section longer than that section allows.
        /// </summary>
        public bool IsOutOfTimeoutAllowed()
        {
            lock (sync)
            {
                return inSection && DateTime.UtcNow - enteredUtc > TimeSpan.FromMinutes(minutes[current]);
            }
        }

        /// <summary>
        /// Name of the section the thread is in (or was in last).
        /// </summary>
        public string GetSectionName()
        {
            lock (sync)
            {
                return current.ToString();
            }
        }

        public void EnterSection(Section s)
        {
            lock (sync)
            {
                current = s;
                enteredUtc = DateTime.UtcNow;
                inSection = true;
            }
        }

        public void ExitSection(Section s)
        {
            lock (sync)
            {
                if (current == s)
                    inSection = false;
            }
        }
    }
}
