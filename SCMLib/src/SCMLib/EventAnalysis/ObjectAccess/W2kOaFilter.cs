/*
 * Filters object-access events using only ids 560 and 562. A successful 560 event is remembered in
 * openFilesKeeper and has UsedMask set from RequestedMask, and every 560 event is sent to Buffer.
 * A 562 event stamps its matching kept event's Closed time and forgets the open entry. All other
 * ids, including 567, are dropped.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis.ObjectAccess
{
    public class W2kOaFilter<T> : FilterWithHashedBuffer<T> where T : IOaEvent
    {
        private HashedBuffer<T, T> openFilesKeeper;

        public W2kOaFilter(int bufSize)
            : base(bufSize)
        {
            openFilesKeeper = new HashedBuffer<T, T>(bufSize, new EventEqualityComparer<T>());
        }

        protected override void Flush()
        {
            base.Flush();
            openFilesKeeper.Clear();
        }

        protected override void Reset()
        {
            base.Reset();
            openFilesKeeper.Clear();
        }

        protected override void Put(T ee)
        {
            if (ee.EventId == 560)
            {
                if (ee.EtValue == EventType.SUCCESS)
                {
                    openFilesKeeper.Push(ee, ee);
                    // UsedMask is set only for successful opens; failed ones keep whatever
                    // UsedMask they had.
                    ee.UsedMask = ee.RequestedMask;
                }
                Buffer.Push(ee, ee);
                return;
            }

            if (ee.EventId == 562)
                if (openFilesKeeper.Contains(ee))
                {
                    if (Buffer.Contains(openFilesKeeper.Get(ee)))
                    {
                        T eeOld = openFilesKeeper.Get(ee);
                        eeOld.Closed = ee.Time;
                    }
                    openFilesKeeper.Remove(ee);
                }
        }
    }
}
