/*
 * Tests the time and concurrency section trackers. A tracker given a zero-minute limit for one
 * section reports out of time only while that section is entered and some time has passed. It
 * stops reporting once the section is left. Sections given no limit report 180 minutes. A
 * BlokingSectionTracker passes each enter and exit on to every tracker added to it, so a
 * concurrency limit of one holds a second thread back until the first exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SCMLib.Impl;
using Xunit;

namespace Security.Tests.CollectionRun
{
    /// <summary>
    /// The time limit a collection thread is held to in each section, and the section trackers
    /// DataProcessor and ServerCollectionThread chain.
    /// </summary>
    public class LimitsTests
    {
        /// <summary>
        /// Gives only section s a limit; every other section keeps the tracker's default, which the
        /// second test reads as 180.
        /// </summary>
        private static TimeLimitTracker Tracker(Section s, int minutes)
        {
            return new TimeLimitTracker(new List<SectionToValue<int>> { new SectionToValue<int>(s, minutes) });
        }

        [Fact]
        public void ASectionOverItsLimitIsOutOfTimeUntilItIsLeft()
        {
            // With a zero-minute limit, any time spent inside the section exceeds it. Before any
            // section is entered there is nothing to exceed, so the tracker is not out of time.
            TimeLimitTracker t = Tracker(Section.Validation, 0);
            Assert.False(t.IsOutOfTimeoutAllowed());

            t.EnterSection(Section.Validation);
            // Lets some time pass inside the section, so that the elapsed time is strictly above
            // the zero limit.
            Thread.Sleep(20);
            Assert.True(t.IsOutOfTimeoutAllowed());
            Assert.Equal("Validation", t.GetSectionName());

            // Leaving the section ends the overrun, even though the time spent in it stays above
            // the limit.
            t.ExitSection(Section.Validation);
            Assert.False(t.IsOutOfTimeoutAllowed());
        }

        [Fact]
        public void SectionsWithoutAGivenLimitKeepTheDefaultOne()
        {
            TimeLimitTracker t = Tracker(Section.Validation, 0);
            // The section name is spelled ShapshotCollection as the enum declares it.
            Assert.Equal(180, t.GetMinutes(Section.ShapshotCollection));

            t.EnterSection(Section.ShapshotCollection);
            Assert.False(t.IsOutOfTimeoutAllowed());
        }

        [Fact]
        public void TheBlockingTrackerTellsEveryListenerAndTheConcurrencyLimitWaits()
        {
            // Allows at most one holder of DataAnalysis at a time.
            Concurrency one = new Concurrency(new List<SectionToValue<int>> { new SectionToValue<int>(Section.DataAnalysis, 1) });
            TimeLimitTracker time = Tracker(Section.DataAnalysis, 0);
            BlokingSectionTracker tracker = new BlokingSectionTracker();
            tracker.AddTracker(one, true);
            tracker.AddTracker(time, false);

            tracker.EnterSection(Section.DataAnalysis);
            Assert.Equal(Section.DataAnalysis, tracker.CurrentSection);
            // The blocking tracker entered the section on both listeners, so the time tracker also
            // sees the overrun.
            Thread.Sleep(20);
            Assert.True(time.IsOutOfTimeoutAllowed());

            bool entered = false;
            // Enters on the Concurrency object directly, while the main thread still holds the
            // single DataAnalysis slot through the blocking tracker.
            Thread other = new Thread(() => { one.EnterSection(Section.DataAnalysis); entered = true; one.ExitSection(Section.DataAnalysis); });
            other.Start();
            // The thread is still running after 200 ms, so it is waiting for the slot.
            Assert.False(other.Join(200));
            Assert.False(entered);

            tracker.ExitSection(Section.DataAnalysis);
            // Exiting through the blocking tracker frees the slot, so the other thread can enter,
            // exit and end within the 5000 ms bound.
            Assert.True(other.Join(5000));
            Assert.True(entered);
        }
    }
}
