/*
 * The platforms a source can belong to. The default collection holds the predefined platforms;
 * the indexer finds a platform by its id, e.g. DefaulCollection[4] is the Windows computer.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace sessioninterfaces.ComputerCollectionTypes
{
    public class PlatformCollection : IEnumerable<Platform>
    {
        private readonly List<Platform> _platforms = new List<Platform>();

        public static readonly PlatformCollection DefaulCollection = CreateDefault();

        private static PlatformCollection CreateDefault()
        {
            PlatformCollection collection = new PlatformCollection();
            foreach (PredefinedPlatform pp in Enum.GetValues(typeof(PredefinedPlatform)))
                collection._platforms.Add(new Platform((int)pp, pp.ToString()));
            return collection;
        }

        /// <summary>
        /// The platform with the given id, or null when there is none.
        /// </summary>
        public Platform this[int id]
        {
            get { return _platforms.Find(delegate(Platform p) { return p.ID == id; }); }
        }

        public IEnumerator<Platform> GetEnumerator()
        {
            return _platforms.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
