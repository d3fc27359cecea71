/*
 * Parses error definitions from a text stream into WMIError entries during construction, then
 * serves lookups and can rewrite the list to a file. Init reads the shared reader line by line,
 * skipping blank and ';' lines, and on each begin_error line lets CreateWMIError consume fields up
 * to end_error. PrintToFile wraps each entry's PrintToStream output in the same framing, so a
 * written file can be parsed again. The constructor ignores Init's return value, so a null reader
 * simply leaves the list empty.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Management;

namespace SCMLib
{
  public class WMIErrorParser
  {
    protected StreamReader			m_StreamReader = null;
    protected List<WMIError> 	  m_arErrors = new List<WMIError>();

    public WMIErrorParser(StreamReader streamReader)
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

      m_arErrors.Clear();

      string strLine;
      while ((strLine = m_StreamReader.ReadLine()) != null)
      {
        string strTrimmedLine = strLine.Trim();

        if (strTrimmedLine.Length == 0 || strTrimmedLine.IndexOf(';') == 0) // Skip comment lines
          continue; 

        // if it is the beggining of error
        if (strTrimmedLine.IndexOf("begin_error") == 0)
        {
          // Create new WMIError entry and
          // Populate it with its own objects
          WMIError error = CreateWMIError(m_StreamReader);
          if (null != error)
          {
            m_arErrors.Add(error);
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Returns null if the stream ends before end_error, so an unterminated entry is dropped.
    /// Fields not present stay empty, and a repeated keyword keeps its last value.
    /// </summary>
    protected WMIError CreateWMIError(StreamReader streamReader)
    {
      string strLine;
      string	code = string.Empty;
      string	type = string.Empty;
      string	wmiclass = string.Empty;
      string	text = string.Empty;
      string	block = string.Empty;

      while ((strLine = streamReader.ReadLine()) != null)
      {
        string strTrimmedLine = strLine.Trim();

        if (strTrimmedLine.Length == 0 || strTrimmedLine.IndexOf(';') == 0)
          continue; 

        if (strTrimmedLine.IndexOf("end_error") == 0)
        {
          WMIError error = new WMIError(code,
                                        type,
                                        wmiclass,
                                        text,
                                        block );
          return error;
        }
        else
        {
          // Each keyword is a prefix match, and the Substring length equals the keyword length, so
          // "wmi_class Win32_Service" yields Win32_Service. No keyword is a prefix of another, so
          // one line sets at most one field.
          if (strTrimmedLine.IndexOf("code") == 0)
          {
            code = strTrimmedLine.Substring(4).Trim();
          }
          if (strTrimmedLine.IndexOf("type") == 0)
          {
            type = strTrimmedLine.Substring(4).Trim();
          }
          if (strTrimmedLine.IndexOf("wmi_class") == 0)
          {
            wmiclass = strTrimmedLine.Substring(9).Trim();
          }
          if (strTrimmedLine.IndexOf("text") == 0)
          {
            text = strTrimmedLine.Substring(4).Trim();
          }
          if (strTrimmedLine.IndexOf("block") == 0)
          {
            block = strTrimmedLine.Substring(5).Trim();
          }
        }
      }

      return null;
    }

    public void PrintToFile(string strFileLine)
    {
      StreamWriter	sw = null;
      // Open the file (if does not exist, create one) 
      sw = new StreamWriter(strFileLine);

      using (List<WMIError>.Enumerator item = m_arErrors.GetEnumerator())
      {
        while(item.MoveNext())
        {
          sw.WriteLine("begin_error");
          item.Current.PrintToStream(sw);
          sw.WriteLine("end_error");
        }
      }

      sw.Flush();
      sw.Close();
    }

    /// <summary>
    /// Matches all three fields ignoring case and returns the first entry in file order, or null
    /// when none matches. Each argument must be non-null, because ToLower is called on it.
    /// </summary>
    public WMIError GetErrorObject(string strCode, string strType, string strWMIClass)
    {
      // Convert all to the lover case
      strCode = strCode.ToLower();
      strType = strType.ToLower();
      strWMIClass = strWMIClass.ToLower();

      // find an error object with requested error and WMI class names
      foreach (WMIError item in m_arErrors)
      {
        if( (strCode.CompareTo( item.GetStrCode().ToLower() ) == 0) &&
            (strType.CompareTo( item.GetStrType().ToLower() ) == 0) &&
            (strWMIClass.CompareTo( item.GetStrWMIClass().ToLower() ) == 0) )
        {
          return item;
        }
      }
      return null;
    }
  }
}
