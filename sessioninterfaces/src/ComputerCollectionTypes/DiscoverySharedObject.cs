/*
 * A computer source together with the platform of the computers it gives; stored in profiles.
 */
using System;
using System.Xml.Serialization;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    public class DiscoverySharedObject
    {
        private Platform _platform;
        private SharedObjectSource _source;

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create the object when a profile is
        /// read.
        /// </summary>
        public DiscoverySharedObject()
        {
        }

        public DiscoverySharedObject(Platform platform, SharedObjectSource source)
        {
            _platform = platform;
            _source = source;
        }

        public Platform Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        /// <summary>
        /// Source is typed as the base class, so each concrete source type that may be stored is
        /// listed here; XmlSerializer writes it under that type's name and reads it back as the
        /// same type.
        /// </summary>
        [XmlElement(typeof(ComputerNameSource))]
        [XmlElement(typeof(FilePathSource))]
        [XmlElement(typeof(ADDomainSource))]
        [XmlElement(typeof(ADSiteSource))]
        public SharedObjectSource Source
        {
            get { return _source; }
            set { _source = value; }
        }
    }
}
