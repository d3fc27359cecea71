/*
 * Base class for WMI data objects: it keeps properties in a name-to-value dictionary and converts
 * implicitly to a RecordBuilder keyed by the object's escaped string form.
 */
using System.Collections.Generic;


namespace SCMLib.DataCollecting
{
    abstract public class Win32_Class
    {
        public const string Namespace = "root\\cimv2";
        protected Dictionary<string, object> values = new Dictionary<string, object>();

        protected Win32_Class()
        {
        
        }

        /// <summary>
        /// Defaults to ToString; subclasses override it when the record key needs escaping.
        /// </summary>
        public virtual string ToEscapedString()
        {
            return ToString();        
        }


        public IEnumerable<string> PropertyNames
        {
            get { return values.Keys; }
        }

        public object this[string n]
        {
            get { return values[n]; }
        }

        /// <summary>
        /// Copies every stored entry, null values included, into a record identified by
        /// ToEscapedString.
        /// </summary>
        public static implicit operator RecordBuilder(Win32_Class usr)
        {
            RecordBuilder r = new RecordBuilder(usr.ToEscapedString());

            foreach (var name in usr.PropertyNames)
            {
                r.AddProperty(name, usr[name]);
            }

            return r;
        }


    }


}
