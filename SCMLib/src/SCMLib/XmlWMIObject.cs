/*
 * Converts a WMIObject to and from a serializable shape that holds its full path and a list of
 * name/value string pairs, and to and from XML text through one shared XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SCMLib
{
    [Serializable]
    public class XmlWMIObject
    {
        /// <summary>
        /// Built once and reused by ToXmlString and FromXmlString.
        /// </summary>
        static XmlSerializer xs = new XmlSerializer(typeof(XmlWMIObject));

        string fullPath;
        List<ObjProp> props = new List<ObjProp>(); 
        /// <summary>
        /// Exposes its fields through public read/write properties, which is what XmlSerializer
        /// writes and reads.
        /// </summary>
        public struct ObjProp
        {
            string key;
            string val;
            public ObjProp(string key, string value)
            {
                this.key = key;
                this.val = value;
            }
            public string Key { get { return key; } set { key = value; } }
            public string Value { get { return val; } set { val = value; } }

        }


        public List<ObjProp> Props { get { return props; } set { props = value; } }
        public string FullPath { get { return fullPath; } set { fullPath = value; } }

        XmlWMIObject()
        {
        }

        /// <summary>
        /// Copies the full name and each property's name and string value, in the order the
        /// property dictionary enumerates them.
        /// </summary>
        public static XmlWMIObject ConvertTo(WMIObject obj)
        {
            XmlWMIObject xobj = new XmlWMIObject();
            xobj.fullPath = obj.GetStrFullName();
            foreach (var prop in obj.GetDictProperties().Values)
            {
                xobj.props.Add(new ObjProp(prop.GetStrName(), prop.GetStrValue()));
            }
            return xobj;
        }

        /// <summary>
        /// Rebuilds the object from the stored path and adds one property per stored pair.
        /// </summary>
        public static WMIObject ConvertFrom(XmlWMIObject xobj)
        {
            WMIObject obj = new WMIObject(xobj.fullPath);
            foreach (var prop in xobj.props)
            {
                obj.AddProperty(new WMIObjectProperty(prop.Key, prop.Value));
            }
            return obj;
        }

        public static string ToXmlString(WMIObject obj)
        {
            return Funcs.XmlSerialize((object)ConvertTo(obj), xs);
        }

        public static WMIObject FromXmlString(string xml)
        {
            return ConvertFrom(Funcs.XmlDeserialize<XmlWMIObject>(xml, xs));
        }
    }
}
