/*
 * Holds one omit rule made of three regular-expression patterns, for the managed-object name, the
 * server name and the error text, and reports whether a given error falls outside that rule.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions;
using System.Text.RegularExpressions;
using EllaVanLib;

namespace SCMLib.Impl
{
    public class OmitErrorEntry
    {
        public string managedObjectName = null;
        public string server = null;
        public string errorText = null;
        OmitParser omitParser = new OmitParser();

        public OmitErrorEntry()
        {

        }

        /// <summary>
        /// The line must split into exactly three fields, or ArgumentException is thrown with the
        /// line attached. For example, "mo*,srv,disk full" gives three patterns, while "mo,srv"
        /// fails.
        /// </summary>
        public void Init(string line)
        {
            IList<string> arr = omitParser.ParseInput(line); 

            if (arr.Count != 3)
            {
                throw new ArgumentException(StringResolver.axq(1787391727) + line);
            }

            managedObjectName = arr[0];
            server = arr[1];
            errorText = arr[2];
        }

        /// <summary>
        /// Returns true as soon as one of the three case-insensitive pattern tests fails, and false
        /// only when the managed-object name, the error's server and its text all match.
        /// </summary>
        public bool Filter(Error err, string moName)
        {          
            if (!Regex.IsMatch(moName, managedObjectName, RegexOptions.IgnoreCase))
            {
                return true;
            }
            if (!Regex.IsMatch(err.ServerName, server, RegexOptions.IgnoreCase))
            {
                return true;
            }
            if (!Regex.IsMatch(err.Text, errorText, RegexOptions.IgnoreCase))
            {
                return true;
            }
            return false;
        }
    }
}
