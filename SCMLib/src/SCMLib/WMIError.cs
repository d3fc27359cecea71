/*
 * Holds one error entry as five strings (code, type, WMI class, text and block), set by the
 * constructor or copied from another entry and exposed through getters. PrintToStream writes each
 * field as a keyword, a space and the value, using the same keywords WMIErrorParser reads back
 * inside a begin_error/end_error block.
 */
using System.IO;

namespace SCMLib
{
	public class WMIError
	{
		protected string	m_strCode = string.Empty;
		protected string	m_strType = string.Empty;
		protected string	m_strWMIClass = string.Empty;
		protected string	m_strText = string.Empty;
		protected string	m_strBlock = string.Empty;

		public WMIError(string strCode,
			string strType,
			string strWMIClass,
			string strText,
			string strBlock)
		{
			m_strCode = strCode;
			m_strType = strType;
			m_strWMIClass = strWMIClass;
			m_strText = strText;
			m_strBlock = strBlock;
		}

		public WMIError(WMIError Item)
		{
			this.m_strCode = Item.m_strCode;
			this.m_strType = Item.m_strType;
			this.m_strWMIClass = Item.m_strWMIClass;
			this.m_strText=Item.m_strText;
			this.m_strBlock = Item.m_strBlock;
		}

		public string GetStrCode()
		{
			return (m_strCode);
		}

		public string GetStrType()
		{
			return (m_strType);
		}

		public string GetStrWMIClass()
		{
			return (m_strWMIClass);
		}

		public string GetStrText()
		{
			return (m_strText);
		}

		public string GetStrBlock()
		{
			return (m_strBlock);
		}

		/// <summary>
		/// The parser trims values when reading, so leading or trailing spaces in a field do not
		/// survive a round trip.
		/// </summary>
		public void PrintToStream(StreamWriter sw)
		{
			sw.WriteLine("code " + m_strCode);
			sw.WriteLine("type " + m_strType);
			sw.WriteLine("wmi_class " + m_strWMIClass);
			sw.WriteLine("text " + m_strText);
			sw.WriteLine("block " + m_strBlock);
		}
	}
}
