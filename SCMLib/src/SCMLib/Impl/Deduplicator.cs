/*
 * Filters a stream of errors through a hashed buffer of the given size, storing each error as both
 * key and value.
 */
using System;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;

namespace SCMLib.Impl
{
    public class Deduplicator: FilterWithHashedBuffer<Error>
    {
        public Deduplicator(int bufferSize)
            : base(bufferSize)
        {
        }

        protected override void Put(Error t)
        {
            Buffer.Set(t, t);
        }
    }
}
