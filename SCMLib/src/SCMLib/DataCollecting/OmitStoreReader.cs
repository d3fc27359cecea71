/*
 * Sorts each omit line into one of three pattern lists by its prefix, and answers the IOmitStore
 * questions by testing a name against the matching list. Lines are trimmed before their prefixes
 * are checked, and prefixes are checked case-insensitively. A name matches when any pattern in its
 * list matches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Omit store read from the lines of the omit file (<c>misc.xml</c>): <c>MO=pattern</c> leaves out
    /// a whole managed object, <c>SERVER=pattern</c> a whole server, any other line an object path.
    /// Patterns match the whole name, case-insensitively, <c>*</c> standing for any text.
    /// </summary>
    public class OmitStoreReader : IOmitStore
    {
        private const string MOPrefix = "MO=";
        private const string ServerPrefix = "SERVER=";

        /// <summary>
        /// There is one list per kind of omit line, and only the constructor fills them.
        /// </summary>
        private readonly List<Regex> managedObjects = new List<Regex>();
        private readonly List<Regex> servers = new List<Regex>();
        private readonly List<Regex> objects = new List<Regex>();

        public OmitStoreReader(IEnumerable<string> omitList)
        {
            foreach (string raw in omitList)
            {
                string line = raw.Trim();
                // A blank line, or a prefix with nothing after it, reaches ToRegex with an empty
                // pattern and makes the constructor throw.
                if (line.StartsWith(MOPrefix, StringComparison.OrdinalIgnoreCase))
                    managedObjects.Add(ToRegex(line.Substring(MOPrefix.Length)));
                else if (line.StartsWith(ServerPrefix, StringComparison.OrdinalIgnoreCase))
                    servers.Add(ToRegex(line.Substring(ServerPrefix.Length)));
                else
                    objects.Add(ToRegex(line));
            }
        }

        private static Regex ToRegex(string pattern)
        {
            pattern = pattern.Trim();
            if (pattern.Length == 0)
                throw new FormatException("Empty omit pattern");
            // Everything except * is escaped, so for example web* becomes ^web.*$, which matches
            // WEB01 but not myweb.
            return new Regex("^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
        }

        private static bool Matches(List<Regex> patterns, string name)
        {
            // A null name never matches, and neither does any name tested against a list with no
            // patterns.
            if (name == null)
                return false;
            foreach (Regex r in patterns)
                if (r.IsMatch(name))
                    return true;
            return false;
        }

        public bool IsMOMatch(string managedObjectName)
        {
            return Matches(managedObjects, managedObjectName);
        }

        public bool IsServerMatch(string serverName)
        {
            return Matches(servers, serverName);
        }

        public bool IsObjMatch(string objectPath)
        {
            return Matches(objects, objectPath);
        }
    }
}
