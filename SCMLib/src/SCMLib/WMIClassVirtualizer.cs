/*
 * Loads class definitions from a text stream at construction and can write them back out in the
 * same begin_class/end_class framing. Init walks the shared reader, skipping blank and ';' comment
 * lines. On each line beginning with begin_class it hands the reader to CreateWMIVirtClassData,
 * which consumes lines through end_class and returns a WMIVirtualClassData named by the last
 * classname value.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Management;

namespace SCMLib
{
	public class WMIClassVirtualizer
	{
		protected StreamReader					m_StreamReader = null;
		protected List<WMIVirtualClassData> 	m_arVirtClassesData = new List<WMIVirtualClassData>();
    
		public WMIClassVirtualizer(StreamReader streamReader)
		{
			// Store provided StreamReader object
			m_StreamReader = streamReader;

			// and perform initialization
			Init();
		}

		protected bool Init()
		{
			if (null == m_StreamReader)
				return (false);
		
			m_arVirtClassesData.Clear();

			string strLine;
			while ((strLine = m_StreamReader.ReadLine()) != null)
			{
				string strTrimmedLine = strLine.Trim();

				if (strTrimmedLine.Length == 0 || strTrimmedLine.IndexOf(';') == 0)
					continue; 

				// if it is the beggining of class
				if (strTrimmedLine.IndexOf("begin_class") == 0)
				{
					// Create new WMIVirtualClassData entry and
					// Populate it with its own objects
					WMIVirtualClassData classData = CreateWMIVirtClassData(m_StreamReader);
					if (null != classData)
					{
						m_arVirtClassesData.Add(classData);
					}
				}
			}
			
			return true;
		}

		/// <summary>
		/// Returns null when the stream ends before end_class, so an unterminated block is dropped.
		/// A block without a classname line yields an empty name, while "classname Win32_Service"
		/// gives Win32_Service.
		/// </summary>
		protected WMIVirtualClassData CreateWMIVirtClassData(StreamReader streamReader)
		{
			string strLine;
			string strClassName = string.Empty;

			while ((strLine = streamReader.ReadLine()) != null)
			{
				string strTrimmedLine = strLine.Trim();

				if (strTrimmedLine.Length == 0)
					continue; 

				if (strTrimmedLine.IndexOf(';') == 0)
					continue; 
			
				if (strTrimmedLine.IndexOf("end_class") == 0)
				{
					WMIVirtualClassData classData = new WMIVirtualClassData(strClassName);
					return classData;
				}
				else if (strTrimmedLine.IndexOf("classname") == 0)
				{
					// Read class name
					strClassName = strTrimmedLine.Substring("classname".Length).Trim();
				}
			}

			return null;
		}

		public void PrintToFile(string strFileLine)
		{
			// Opening the path with a new StreamWriter replaces any existing file.
			StreamWriter sw = new StreamWriter(strFileLine);
			using (List<WMIVirtualClassData>.Enumerator item = m_arVirtClassesData.GetEnumerator())
			{
				while(item.MoveNext())
				{
					sw.WriteLine("begin_class");
					item.Current.PrintToStream(sw);
					sw.WriteLine("end_class");
				}
			}
			sw.Flush();
			sw.Close();
		}
	}
}
