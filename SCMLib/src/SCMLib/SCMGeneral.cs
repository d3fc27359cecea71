using System;
using System.Collections;
using System.IO;

namespace SCMLib
{
    /// <summary>
    /// Properties files of the library: "key=value" lines (or a bare key) in a file beside the
    /// assembly; lines starting with '#' or '!' are comments.
    /// </summary>
    public static class SCMGeneral
    {
        /// <summary>The registry keys whose audit rule the registry auditing removes.</summary>
        public const string REGKEYAUDIT = "regkeyaudit.properties";

        /// <summary>
        /// Reads the named properties file from the assembly's folder; a missing file gives an
        /// empty table.
        /// </summary>
        public static Hashtable LoadProperties(string fileName)
        {
            Hashtable properties = new Hashtable();
            string path = Path.Combine(Path.GetDirectoryName(typeof(SCMGeneral).Assembly.Location), fileName);
            if (!File.Exists(path))
                return properties;
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                if (text.Length == 0 || text[0] == '#' || text[0] == '!')
                    continue;
                int eq = text.IndexOf('=');
                string key = (eq < 0 ? text : text.Substring(0, eq)).Trim();
                properties[key] = eq < 0 ? string.Empty : text.Substring(eq + 1).Trim();
            }
            return properties;
        }
    }
}
