/*
 * Handles events the same way as W2k8OaFilter, but treats 4657 events like 4663: both are sent to
 * Buffer and take User and Domain from a matching 4656 entry in openBuffer.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis.ObjectAccess
{
    public class W2k8RegistryFilter : W2k8OaFilter<RegistryEvent>
    {
        public W2k8RegistryFilter(int bufSize) : base(bufSize)
        {
        }

        /// <summary>
        /// Replaces the base Put entirely rather than calling it, so changes to W2k8OaFilter.Put do
        /// not reach this class.
        /// </summary>
        protected override void Put(RegistryEvent ee)
        {
            if (ee.EventId == 4656)
            {
                if (ee.EtValue == EventType.SUCCESS)
                    openBuffer.Push(ee, ee);

                Buffer.Push(ee, ee);
                return;
            }

            if (ee.EventId == 4663 || ee.EventId == 4657)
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

            // A 4658 event with no matching open entry is ignored.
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
