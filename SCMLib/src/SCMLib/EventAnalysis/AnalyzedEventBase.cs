/*
 * Base for wrappers that hold one collected event of type T and derive from it a change type, an
 * object type and a list of changed properties. Assigning the event through the constructor or
 * SetEvent runs the subclass's AnalyzeEvent, which fills these values through the protected fields
 * and AddDetails.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using EllaVanLib.Data;
using EllaVanLib.Data.CrossBarViewColumns;
using EllaVanLib.Data.SnapshotBasedViews;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.AD.GP;
using EllaVanLib.DataBase.Common;
using EllaVanLib.DataBase.SCPreAudit;
using SCMLib.EventCollecting;

namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// Serializing an instance also requires T and the detail objects to be serializable.
    /// </summary>
    [Serializable]
    public abstract class AnalyzedEventBase<T>  {
        protected T someEvent;
        protected List<EllaVanLib.DataBase.SC.SCChangeDetails> detailsList = new List<EllaVanLib.DataBase.SC.SCChangeDetails>();
        protected EllaVanLib.DataBase.ChangeType changeTypeValue;

        protected string objectTypeValue;

        /// <summary>
        /// AnalyzeEvent runs from this base constructor, before any derived constructor body, so an
        /// override can rely on derived field initializers but not on values set in a derived
        /// constructor.
        /// </summary>
        public AnalyzedEventBase(T ee) {
            SetEvent(ee);
        }

        public T SomeEvent {
            get {
                return someEvent;
            }
            // Unlike SetEvent, this setter does not rerun AnalyzeEvent, so the derived values keep
            // describing the previous event.
            set {
                someEvent = value;
            }
        }

        public void SetEvent(T ee) {
            someEvent = ee;
            AnalyzeEvent();
        }

        public abstract string ObjectPath { get; }

        protected abstract void AnalyzeEvent();

        public List<EllaVanLib.DataBase.SC.SCChangeDetails> DetailsList {
            get {
                // A null assigned through the setter is replaced with a new empty list on the next
                // read.
                if (detailsList == null)
                    detailsList = new List<EllaVanLib.DataBase.SC.SCChangeDetails>();
                return detailsList;
            }
            set {
                detailsList = value;
            }
        }

        /// <summary>
        /// Records only that a property changed and when; old and new values are left empty.
        /// </summary>
        protected virtual void AddDetails(string propname, DateTime when) {
            EllaVanLib.DataBase.SC.SCChangeDetails chd = new EllaVanLib.DataBase.SC.SCChangeDetails();
            chd.strPropName = propname;
            chd.strNewVal = string.Empty;
            chd.strOldVal = string.Empty;
            chd.when = when;

            DetailsList.Add(chd);
        }

        protected virtual void AddDetails(EllaVanLib.DataBase.SC.SCChangeDetails details) {
            DetailsList.Add(details);
        }

        public EllaVanLib.DataBase.ChangeType ChangeTypeValue {
            get {
                return changeTypeValue;
            }
            set {
                changeTypeValue = value;
            }
        }

        public string ObjectTypeValue {
            get {
                return objectTypeValue;
            }
            set {
                objectTypeValue = value;
            }
        }
    }
}
