/*
 * Filters object-access events by id. Successful 4656 events are remembered in openBuffer, and
 * every 4656 event is sent to the output Buffer. A 4663 event is always sent on, and takes User
 * and Domain from a matching open entry when there is one. A 4658 event stamps the matching
 * entry's Closed time and removes the entry. Other ids are dropped, and Flush and Reset clear
 * openBuffer along with the base buffer.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis.ObjectAccess
{
    public class W2k8OaFilter<T> : FilterWithHashedBuffer<T> where T: IOaEvent
    {
        /// <summary>
        /// Protected so that W2k8RegistryFilter can use it.
        /// </summary>
        protected HashedBuffer<T,T> openBuffer;

        public W2k8OaFilter(int bufSize) : base(bufSize)
        {
            openBuffer = new HashedBuffer<T,T>(bufSize, new EventEqualityComparer<T>());
        }

        protected override void Flush()
        {
            base.Flush();
            openBuffer.Clear();
        }

        protected override void Reset()
        {
            base.Reset();
            openBuffer.Clear();
        }

        protected override void Put(T ee)
        {
            if (ee.EventId == 4656)
            {
                if (ee.EtValue == EventType.SUCCESS)
                    openBuffer.Push(ee, ee);

                Buffer.Push(ee, ee);
                return;
            }

            if (ee.EventId == 4663)
            {
                if (openBuffer.Contains(ee))
                {
                    IOaEvent eeNew = openBuffer.Get(ee);
                    ee.User = eeNew.User;
                    ee.Domain = eeNew.Domain;
                }
                Buffer.Push(ee, ee);
                return;
            }

            if (ee.EventId == 4658)
                if (openBuffer.Contains(ee))
                {
                    if (Buffer.Contains(openBuffer.Get(ee)))
                        openBuffer.Get(ee).Closed = ee.Time;

                    openBuffer.Remove(ee);
                }
        }
    }
}
