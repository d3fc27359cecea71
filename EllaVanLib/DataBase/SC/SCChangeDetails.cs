using System;

namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// One changed property of a changed object: its name, the value before and after.
    /// </summary>
    [Serializable]
    public class SCChangeDetails
    {
        public string strPropName;
        public string strOldVal;
        public string strNewVal;

        /// <summary>True when the property holds several values.</summary>
        public bool bMulti;
        /// <summary>The old value is absent (not an empty text).</summary>
        public bool bOldEmpty;
        /// <summary>The new value is absent (not an empty text).</summary>
        public bool bNewEmpty;

        /// <summary>Who changed this property and when, where known apart from the object.</summary>
        public string who;
        public DateTime when = DateTime.MinValue;

        /// <summary>When the property was changed as the snapshot tells it (a time text), or null.</summary>
        public string WhenChanged;

        /// <summary>True when the detail is dropped from the report.</summary>
        public bool bDeleted;

        public SCChangeDetails()
        {
        }

        public SCChangeDetails(string propName, string oldVal, string newVal)
        {
            strPropName = propName;
            strOldVal = oldVal;
            strNewVal = newVal;
        }

        public override string ToString()
        {
            return string.Format("{0}: '{1}' -> '{2}'", strPropName, strOldVal, strNewVal);
        }
    }
}
