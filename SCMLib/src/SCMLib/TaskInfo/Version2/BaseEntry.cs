/*
 * Abstract base for an entry bound to a DiscoverySharedObject, that is, a platform and a source.
 * Subclasses decide which platforms and sources are valid and how serverList is built. Assigning
 * SharedObject checks both rules and resets isListInit. ServerList calls InitList on every read
 * before it returns the list.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SCMLib.TaskInfo.Version2.Settings;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;

namespace SCMLib.TaskInfo.Version2
{
    [Serializable]
    [XmlInclude(typeof(WindowsEntry))]
    public abstract class BaseEntry
    {
        /// <summary>
        /// Reset to false on each successful SharedObject assignment.
        /// </summary>
        protected bool isListInit;
        protected List<string> serverList;

        protected abstract void InitList();
        protected abstract List<Platform> ValidPlatforms { get; }
        protected abstract bool IsValidSource( SharedObjectSource sos );

        protected DiscoverySharedObject sharedObject = new DiscoverySharedObject();
        
        public BaseEntry()
        { 
        }

        public BaseEntry(DiscoverySharedObject dso)
        {
            // Goes through the validating setter, so a dso with an unaccepted platform or source
            // throws ArgumentException.
            SharedObject = dso;
        }

        #region public properties
        public DiscoverySharedObject SharedObject
        {
            get 
            {
                // Returns a new object built from the stored platform and source, not the stored
                // instance, so changing the returned object leaves the entry unchanged.
                if ( ObjectPlatform != null && ObjectSource != null )
                    return new DiscoverySharedObject( ObjectPlatform, ObjectSource );
                return null;
            }
            set 
            {
                if( ValidPlatforms.Contains(value.Platform) && IsValidSource( value.Source ) )
                {
                    sharedObject = value;
                    isListInit = false;
                    return;
                }
                
                throw new ArgumentException();
            }
        }
        [XmlIgnore]
        public SharedObjectSource ObjectSource
        {
            get { return sharedObject.Source; }
        }
        [XmlIgnore]
        public List<string> ServerList
        {
            get 
            {
                // InitList runs on every read, so it is up to the subclass to decide whether to
                // rebuild serverList.
                InitList();
                return serverList;
            }
        }
        [XmlIgnore]
        public Platform ObjectPlatform
        {
            get { return sharedObject.Platform; }
        }
        #endregion

        public static Platform GetPredefinedPlatfomById(PredefinedPlatform pp)
        {
            foreach( Platform pl in PlatformCollection.DefaulCollection )
            {
                // Matches by comparing the platform ID with the enum's numeric value.
                if( pl.ID == (int)pp )
                    return pl;
            }

            return null;

        }

        public object Clone()
        { 
            // The copy is shallow: the clone shares sharedObject and serverList with the original.
            return base.MemberwiseClone();
        }
        

    }
}
