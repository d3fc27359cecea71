/*
 * Holds one named parsed object and its properties, keyed by property name, and can deep-copy
 * itself, print its properties and look one up by name.
 */
using System;
using System.IO;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Diagnostics;

namespace SCMLib
{
    /// <summary>
    /// Summary description for WMIParserObject.
    /// </summary>
	public class WMIParserObject
	{
		protected string m_strName;
		/// <summary>
		/// Keys are the names returned by each property's GetStrName, stored as given.
		/// </summary>
		protected Dictionary<string,WMIParserProperty> m_dictProperties = new Dictionary<string,WMIParserProperty>();
			
		public WMIParserObject ()
		{
		}

		public WMIParserObject (string strName)
		{
			this.m_strName = strName;
		}

		/// <summary>
		/// Deep copy: each property is rebuilt through WMIParserProperty's copy constructor, so
		/// later changes to the copy's properties do not reach the source.
		/// </summary>
		public WMIParserObject (WMIParserObject ParserObject) 
		{ 
			this.m_strName = ParserObject.m_strName;

			// Clone all properties from original object
			this.m_dictProperties.Clear();
			WMIParserProperty ParserProperty;
			foreach( KeyValuePair<string,WMIParserProperty> keyValuePair in ParserObject.m_dictProperties )
			{
				ParserProperty = new WMIParserProperty( keyValuePair.Value );
				this.m_dictProperties.Add( keyValuePair.Key, ParserProperty );
			}
		}

        public string GetStrName() 
        {
            return m_strName;
        }
	
        /// <summary>
        /// Returns the live dictionary, so callers that modify it change this object.
        /// </summary>
        public Dictionary<string,WMIParserProperty> GetDictProperties()
        {
            return m_dictProperties;
        }

		/// <summary>
		/// Dictionary.Add throws on a duplicate or null name; the failure is traced with both names
		/// and then rethrown to the caller.
		/// </summary>
		public void AddProperty (WMIParserProperty ParserProperty)
		{
			try
			{
				m_dictProperties.Add(ParserProperty.GetStrName(), ParserProperty);
			}
			catch (Exception ex)
			{
                Trace.TraceWarning("At WMIParserObject.AddProperty() besides the fact that Property [" + ParserProperty.GetStrName() + "] has been added to [Object. WMIParserObject.AddObject()] to the Property [" + this.GetStrName() + "] to be added WMIParserObject.AddProperty()]: " + ex.ToString());
				throw ex;
			}
		}
		/// <summary>
		/// Writes each property name indented by four spaces, then the property's own output, then
		/// a closing property tag on its own line.
		/// </summary>
		public void PrintToStream (StreamWriter sw)
		{
			string strElement;
			foreach(KeyValuePair<string,WMIParserProperty> keyValuePair in m_dictProperties)
			{
				strElement = "    " + keyValuePair.Key;
				sw.WriteLine(strElement);
				WMIParserProperty ParserProperty = keyValuePair.Value;
				ParserProperty.PrintToStream (sw);
				sw.WriteLine("</Property>");
			}
		}

		/// <summary>
		/// Lower-cases the requested name before the lookup, so a property is found only if it was
		/// added under a lower-case name; a miss returns null.
		/// </summary>
		public WMIParserProperty FindProperty( string strPropName ) 
		{
			strPropName = strPropName.ToLower();
			WMIParserProperty ParserProperty = null;
			if (m_dictProperties.TryGetValue (strPropName, out ParserProperty))
				return ParserProperty;
			else
				return null;
		}
	}
}
