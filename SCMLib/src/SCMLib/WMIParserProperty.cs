using System.Collections.Generic;
using System.IO;

namespace SCMLib
{
    /// <summary>
    /// A property of a WMIParserObject: its name and the "name value" settings given for it.
    /// </summary>
    public class WMIParserProperty
    {
        protected string m_strName;
        protected Dictionary<string, string> m_dictSettings = new Dictionary<string, string>();

        public WMIParserProperty(string strName)
        {
            this.m_strName = strName;
        }

        public WMIParserProperty(WMIParserProperty property)
        {
            this.m_strName = property.m_strName;
            foreach (KeyValuePair<string, string> setting in property.m_dictSettings)
                this.m_dictSettings.Add(setting.Key, setting.Value);
        }

        public string GetStrName()
        {
            return m_strName;
        }

        /// <summary>Writes each setting as an indented "name value" line.</summary>
        public void PrintToStream(StreamWriter sw)
        {
            foreach (KeyValuePair<string, string> setting in m_dictSettings)
                sw.WriteLine("        " + setting.Key + " " + setting.Value);
        }
    }
}
