using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Splits the text output of a command-line tool into the pieces between the matches of a
    /// separator pattern, and reads "name = value" (or "name: value") lines.
    /// </summary>
    public class OutputParser
    {
        private readonly List<string> nodeList = new List<string>();
        private readonly List<Match> matchList = new List<Match>();

        public OutputParser(string text, string separator)
        {
            int start = 0;
            foreach (Match m in Regex.Matches(text, separator))
            {
                if (m.Index > start)
                    nodeList.Add(text.Substring(start, m.Index - start));
                matchList.Add(m);
                start = m.Index + m.Length;
            }
            if (start < text.Length)
                nodeList.Add(text.Substring(start));
        }

        /// <summary>
        /// The pieces between the separators, empty ones left out.
        /// </summary>
        public List<string> NodeList
        {
            get { return nodeList; }
        }

        /// <summary>
        /// The separators found, in order.
        /// </summary>
        public List<Match> MatchList
        {
            get { return matchList; }
        }

        /// <summary>
        /// Name and value of a "name = value" or "name: value" line.
        /// </summary>
        public static KeyValuePair<string, string> ParseProp(string line)
        {
            Match m = Regex.Match(line, @"^\s*([^=:]+?)\s*[=:]\s*(.*?)\s*$", RegexOptions.Singleline);
            if (!m.Success)
                throw new FormatException("Not a property line: " + line);
            return new KeyValuePair<string, string>(m.Groups[1].Value, m.Groups[2].Value);
        }

        /// <summary>
        /// The line without surrounding blanks, line breaks and the trailing separator comma.
        /// </summary>
        public static string TrimWrongData(string line)
        {
            return line.Trim().TrimEnd(',').Trim();
        }
    }
}
