/*
 * Caches session lists per managed object and server, and reloads a list when the number of
 * session files on disk differs from the cached count. Managed object keys ignore case; server
 * keys in the inner dictionaries use the default, case-sensitive comparer.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions.Version0;

namespace SCMLib.ServerSessions
{
    public class ServerSessionKeeper
    {
        private string reposPath;
        private Dictionary<string, Dictionary<string, List<ServerSession>>> keeper = new Dictionary<string, Dictionary<string, List<ServerSession>>>(StringComparer.OrdinalIgnoreCase);
        EditionType edition;

        public ServerSessionKeeper(string reposPath, EditionType edition)
        {
            this.reposPath = reposPath;
            this.edition = edition;
        }

        public string ReposPath
        {
            get { return reposPath; }
        }

        /// <summary>
        /// Returns the cached list itself, not a copy. A cached list shorter than the file count
        /// reloads on every call, e.g. when some files are skipped for another edition or a failed
        /// load. Listing the files can also run the pre-session conversion.
        /// </summary>
        public List<ServerSession> Get(string managedObjectName, string serverName)
        {
            if (!keeper.ContainsKey(managedObjectName))
            {
                keeper[managedObjectName] = new Dictionary<string, List<ServerSession>>();
            }

            List<string> files = ServerSessionHelper.GetServerSessionFiles(reposPath, managedObjectName, serverName, edition);

            if (!keeper[managedObjectName].ContainsKey(serverName) || keeper[managedObjectName][serverName].Count != files.Count)
            {
                keeper[managedObjectName][serverName] = ServerSessionHelper.GetServerSessions(reposPath, managedObjectName, serverName, edition);
            }

            return keeper[managedObjectName][serverName];
        }

        public static List<ServerSession> FilterClosed(IList<ServerSession> ssList)
        {
            List<ServerSession> ret = new List<ServerSession>();

            foreach(ServerSession ss in ssList)
            {
                if(ss.IsClosed)
                    ret.Add(ss);
            }

            return ret;
        }

        /// <summary>
        /// Counts session files, not loaded sessions, so skipped or unloadable files still count
        /// toward number.
        /// </summary>
        public bool HasSessions(string managedObjectName, string serverName, int number)
        {
            return (ServerSessionHelper.GetServerSessionFiles(reposPath, managedObjectName, serverName, edition).Count >= number);
        }
    }
}
