/*
 * Reads an omit-rule file from the library's own directory and returns its trimmed non-blank
 * lines, leaving out those that begin with the comment prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EllaVanLib;

namespace SCMLib.Impl
{
    public class OmitReader
    {
        /// <summary>
        /// The omit file beside the library (what the snapshot leaves out).
        /// </summary>
        public const string OmitSettingsFile = "misc.xml";

        string fileName;
        public OmitReader(string fileName)
        {
            this.fileName = fileName;
        }
        
        public List<string> ReadOmitFile()
        {
            List<string> omitList = new List<string>();
            try
            {
                // The stored name is combined with the library directory, so callers pass a name
                // relative to it rather than a full path.
                string filePath = Funcs.Combine(Funcs.GetSCMLibDirectory(), fileName);
                if (File.Exists(filePath))
                {
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            // The prefix test runs on the line as read, before trimming, while the
                            // blank test and the stored value use the trimmed text.
                            if (!line.StartsWith(StringResolver.axq(1787414384)) && (!string.IsNullOrEmpty(line.Trim()))) //comment
                                omitList.Add(line.Trim());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Any read error is traced, and the lines gathered before it are still returned.
                Tracer.TraceFormatInfo(StringResolver.axq(1787391644), exc);
            }
            return omitList;
        }
    }
}
