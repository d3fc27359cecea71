/*
 * Filters object-access events by id. Successful 560 events are remembered as open entries, and
 * every 560 event goes to the output Buffer. A 567 event is kept only if an open entry matches it,
 * and it takes User, Domain and ObjectName from that entry. A 562 event stamps the matching
 * entry's Closed time and forgets the entry. Other ids are dropped.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis.ObjectAccess
{
    public class W2k3OaFilter<T> : FilterWithHashedBuffer<T> where T: IOaEvent
    {
        /// <summary>
        /// Open entries, matched through EventEqualityComparer; later 567 and 562 events look them
        /// up here.
        /// </summary>
        private HashedBuffer<T, T> openBufferKeeper;

        public W2k3OaFilter(int bufSize) : base(bufSize)
        {
            openBufferKeeper = new HashedBuffer<T,T>(bufSize, new EventEqualityComparer<T>());
        }

        protected override void Flush()
        {
            base.Flush();
            openBufferKeeper.Clear();
        }

        protected override void Reset()
        {
            base.Reset();
            openBufferKeeper.Clear();
        }

        protected override void Put(T ee)
        {
            if (ee.EventId == 560)
            {
                if (ee.EtValue == EventType.SUCCESS)
                    openBufferKeeper.Push(ee, ee);

                Buffer.Push(ee, ee);
                return;
            }

            if (ee.EventId == 567)
            {
                if (openBufferKeeper.Contains(ee))
                {
                    IOaEvent eeNew = openBufferKeeper.Get(ee);
                    ee.User = eeNew.User;
                    ee.Domain = eeNew.Domain;
                    ee.ObjectName = eeNew.ObjectName;
                    Buffer.Push(ee, ee);
                }
                return;
            }

            if (ee.EventId == 562)
                if (openBufferKeeper.Contains(ee))
                {
                    // Closed is set only while the opened event is still held in Buffer; the open
                    // entry is removed either way.
                    if (Buffer.Contains(openBufferKeeper.Get(ee)))
                        openBufferKeeper.Get(ee).Closed = ee.Time;

                    openBufferKeeper.Remove(ee);
                }
        }
    }
}
