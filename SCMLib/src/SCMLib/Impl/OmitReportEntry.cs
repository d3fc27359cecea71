/*
 * Filters one change record against a single omit rule read from a line of the omit list. Init
 * splits the line with OmitParser into six patterns. Mangle then uses each pattern as a
 * case-insensitive regular expression against the managed object name, server, object type, path,
 * users and property names. A change outside the rule's scope passes untouched. Inside the scope,
 * matching users or properties are trimmed away, and the change is dropped when nothing would
 * remain.
 */
using System;
using System.Text.RegularExpressions;

using System.Collections;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;

namespace SCMLib.Impl
{
    public class OmitReportEntry
    {
        /// <summary>
        /// Each of the six fields holds a regex pattern, in the order Init assigns them from the
        /// parsed line.
        /// </summary>
        public string managedObjectName;
        public string whoChanged;
        public string server;
        public string objectType;
        public string resourcePath;
        public string propertyName;


        OmitParser csr = new OmitParser();

        public OmitReportEntry()
        {

        }

        public void Init(string line)
        {
            // Field order on the line is fixed: object name, who changed, server, object type,
            // resource path, property name. Any other field count throws with the line appended to
            // the message.
            IList<string> vals = csr.ParseInput(line);
            if (vals.Count != 6)
                throw new ArgumentException(StringResolver.axq(1787391727) + line);
            managedObjectName = vals[0];
            whoChanged = vals[1];
            server = vals[2];
            objectType = vals[3];
            resourcePath = vals[4];
            propertyName = vals[5];
        }

        public bool Mangle(ref SCChangeElem scce, string moName, string serverName)
        {
            // Regex.IsMatch finds the pattern anywhere in the input unless it is anchored, so
            // "srv" also matches "srv01". If any of these four scope patterns misses, the rule
            // does not apply and true keeps the change as is.
            if (!Regex.IsMatch(moName, managedObjectName, RegexOptions.IgnoreCase)
                ||
                !Regex.IsMatch(serverName, server, RegexOptions.IgnoreCase)
                ||
                !Regex.IsMatch(scce.strObjectType, objectType, RegexOptions.IgnoreCase) 
                ||
                !Regex.IsMatch(scce.strObjectPath, resourcePath, RegexOptions.IgnoreCase)
                )
                return true;
            // Keeps the users the rule does not name, with keys compared ignoring case like the
            // patterns.
            Dictionary<string, DateTime> newHash = new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase);
            foreach (string user in scce.hWhoChanged.Keys)
            {
                if (!Regex.IsMatch(user, whoChanged, RegexOptions.IgnoreCase))
                {
                    newHash[user] = (DateTime)scce.hWhoChanged[user];
                }
            }

            List<SCChangeDetails> newDetails = new List<SCChangeDetails>();
            foreach (SCChangeDetails scd in scce.arrDetails)
            {
                if (!Regex.IsMatch(scd.strPropName, propertyName, RegexOptions.IgnoreCase))
                {
                    newDetails.Add(scd);
                }
            }
            // A change with no users and no details left is omitted. This includes a change that
            // had neither to begin with.
            if (newHash.Count == 0 && newDetails.Count == 0)
            {
                return false;
            }
            // One side is trimmed only when the other side was matched completely. Example: users
            // {alice, svc} with whoChanged "^svc$", and details {Member} with propertyName
            // "Member", give newHash {alice} and no details, so hWhoChanged becomes {alice}. If
            // both sides keep entries, the change is left whole.
            if (newHash.Count == 0)
            {
                if (newDetails.Count < scce.arrDetails.Count)
                {
                    scce.arrDetails = new ArrayList(newDetails);
                }
            } else
            if (newDetails.Count == 0
                &&
                newHash.Count < scce.hWhoChanged.Count)
            {
                scce.hWhoChanged = new Hashtable(newHash);
            }

            return true;
        }
    }
}
