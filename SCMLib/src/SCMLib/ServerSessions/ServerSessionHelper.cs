/*
 * Static helpers for the per-server session directories of a managed object in a repository. They
 * list server directories, load and sort ServerSession files, and delete a session's files. They
 * also find the session before a given one. GetServerSessions goes through GetServerSessionFiles.
 * When a directory has no session files, that method runs UpdatePre09ServerSessions, which writes
 * one closed session per changes file (SaveAsSession) and then places event logs into sessions
 * (AttachChangesToSession). Because of that, even calls that only list or count sessions may write
 * files.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions.Version0;
using System.IO;
using SCMLib.Agent;
using RepositoryLib;
using SCMLib.TaskInfo.Version2;
using SCMLib.ServerAnalysis;


namespace SCMLib.ServerSessions
{
    public class ServerSessionHelper
    {
        /// <summary>
        /// Parsed once from ServerSession.VerString and stamped on every session that SaveAsSession
        /// creates.
        /// </summary>
        static readonly Version currentVersion = new Version(ServerSession.VerString);

        /// <summary>
        /// For each server name with a dot, e.g. "host.example.com", renames a directory "host" to
        /// "host.example.com". This happens only if the short one exists and the long one does not.
        /// A failed move is traced and the loop goes on; the error list passed to GetServers is
        /// discarded.
        /// </summary>
        public static void Upgrade30Repositary(SCMLib.TaskInfo.Version2.CTaskInfo ti, EditionType edition)
        {
            string managedObjName = SCSnapFunctions.GetManagedObjectDataDir(ti.strLocalSavePath, ti.profileName, edition);

            foreach (string server in ti.GetServers(new List<Error>()))
            {
                string temp = server;

                int pos = temp.IndexOf('.');

                if (pos != -1)
                {
                    temp = temp.Substring(0, pos);

                    string oldDir = Funcs.Combine(managedObjName, temp);
                    string newDir = Funcs.Combine(managedObjName, server);

                    try
                    {
                        if (Directory.Exists(oldDir) && !Directory.Exists(newDir))
                        {
                            Directory.Move(oldDir, newDir);
                        }
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo("Cannot move dir '{0}'\r\nError: {1}", oldDir, ex);
                    }
                }
            }
        }

        public static string GetServerSessionDir(string reposPath, string managedObjectName, string serverName, EditionType edition)
        {
            return Funcs.Combine(SCSnapFunctions.GetManagedObjectDataDir(reposPath, managedObjectName, edition), serverName);
        }

        /// <summary>
        /// Returns full paths of the immediate subdirectories, or an empty list when the managed
        /// object directory does not exist.
        /// </summary>
        public static List<string> GetServerDirs(string reposPath, string managedObjectName, EditionType edition)
        {
            List<string> serverList = new List<string>();

            string managedObjDir = SCSnapFunctions.GetManagedObjectDataDir(reposPath, managedObjectName, edition);
            if (Directory.Exists(managedObjDir))
            {
                string[] serverDirs = Directory.GetDirectories(managedObjDir, "*", SearchOption.TopDirectoryOnly);
                serverList = new List<string>(serverDirs);
            }

            return serverList;
        }

        public static List<string> GetServers(string reposPath, string managedObjectName, EditionType edition)
        {
            List<string> serverList = new List<string>();

            List<string> serverDirs = GetServerDirs(reposPath, managedObjectName, edition);
            foreach (string dir in serverDirs)
            {
                serverList.Add((new DirectoryInfo(dir)).Name);
            }
            return serverList;
        }

        /// <summary>
        /// Needs an exact StartTime match. It returns the first match in list order, or null when
        /// none matches.
        /// </summary>
        public static ServerSession SearchSessionByDate(List<ServerSession> sessionList, DateTime date)
        {
            foreach (ServerSession session in sessionList)
            {
                if (session.StartTime == date)
                    return session;
            }
            return null;
        }

        /// <summary>
        /// Exits at once if any session file exists, so the conversion runs only for a directory
        /// that has none yet. Every changes file gets its own session, with the time parsed from
        /// its name. Event logs are then attached, and a failure there is traced while the sessions
        /// already saved stay on disk.
        /// </summary>
        static void UpdatePre09ServerSessions(string sessionDir, EditionType edition)
        {
            string[] sessionFiles = Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly);
            
            if (sessionFiles.Length != 0)
                return;

            string changesFileExtension = Globals.ChangesFileExtension(edition);
            
            string[] changesFiles = Directory.GetFiles(sessionDir, "*" + changesFileExtension, SearchOption.TopDirectoryOnly);

            string serverName = (new DirectoryInfo(sessionDir)).Name;

            DateTime time;
            
            foreach (string changesFile in changesFiles)
            {
                time = SCSnapFunctions.ParseDateTime(changesFile, changesFileExtension);

                SaveAsSession(time, serverName, sessionDir, edition);
            }

            try
            {
                AttachChangesToSession(sessionDir);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Failed to attach changes to session\r\nError: {0}", ex);
            }
        }

        static void SaveAsSession(DateTime time, string serverName, string dir, EditionType edition)
        {
            ServerSession session = new ServerSession();
            session.Edition = edition;
            session.StartTime = time;
            session.EndTime = time;
            session.Version = currentVersion;
            
            // Files are matched by this time string plus an extension, so only files named for
            // this exact time are attached.
            string timeStr = SCSnapFunctions.GetUnifiedDate(time);
            
            //attaching errors
            string[] errorFiles = Directory.GetFiles(dir, timeStr + Globals.SnapshotFileExtension(edition) + Globals.ErrorFile);
            
            foreach (string errorFile in errorFiles)
            {
                // The name is added before the file is read, so an unreadable or blank error file
                // is still listed. It just produces no Error object.
                session.ErrorFiles.Add(Path.GetFileName(errorFile));

                string errorText = null;
                try
                {
                    errorText = File.ReadAllText(errorFile);

                    // Text made only of characters that TrimEmptyChars removes counts as empty and
                    // adds no Warning.
                    if (!String.IsNullOrEmpty(Funcs.TrimEmptyChars(errorText)))
                        session.Errors.Add(new Error(SeverityLevel.Warning, serverName, errorText, time));
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Failed to read error file '{0}'\r\nError: {1}", errorFile, ex);
                }
            }

            //attaching changes
            string[] changesFiles = Directory.GetFiles(dir, timeStr + Globals.ChangesFileExtension(edition));
            
            foreach (string changesFile in changesFiles)
            {
                // Changes files from this layout are recorded as V1 (RAW_1).
                ChangesFile chFile = new ChangesFile(Path.GetFileName(changesFile), ChangesFile.V1);
                session.Changes.Add(chFile);
            }

            //attaching snapshots
            string[] snapFiles = Directory.GetFiles(dir, timeStr + Globals.SnapshotFileExtension(edition));
            
            foreach (string snapFile in snapFiles)
            {
                session.SystemSnapshots.Add(new SystemSnapshotFile(Path.GetFileName(snapFile), 0));
            }

            // With no snapshot file on disk, the session is flagged LastAgentUse. It gets a
            // snapshot name derived from its start time and the agent storage location from
            // InstallHelper.
            if (session.SystemSnapshots.Count == 0)
            {
                session.LastAgentUse = true;

                string snapFile = SCSnapFunctions.GetSnapshotFileName(session.StartTime, edition);
                session.SystemSnapshots.Add(new SystemSnapshotFile(snapFile, 0));
                session.AgentPersistentStorage = InstallHelper.Sccr30AgentStorage;
            }

            session.IsClosed = true;


            session.Node = new BaseNode();
            session.Node.ServerData.ServerName = serverName;

            ServerSessionLoader.SaveToFile(session, Funcs.Combine(dir, session.FileName));
        }

        /// <summary>
        /// Both lists are sorted by name. Each event log goes to the first session, in that order,
        /// whose start time (parsed from its file name) is at or after the log's slot start time.
        /// That session is loaded, extended and saved again. Example: sessions at 10:00 and 12:00,
        /// and a log slot starting at 11:00, go to the 12:00 session. A slot at 13:00 matches none,
        /// so a new open session starting at 13:00 is written.
        /// </summary>
        static void AttachChangesToSession(string sessionDir)
        {
            List<string> bySession = new List<string>(Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly));
            bySession.Sort();

            List<string> bySnapshot = Repository.GetEventLogNames(sessionDir);
            bySnapshot.Sort();

            foreach (string snapshot in bySnapshot)
            {
                string serverName;
                string logName;
                UInt32 logSlotNum;
                DateTime logSlotStartTime;
                UInt32 modifiedSlotNum;
                DateTime modifiedSlotFinishTime;

                Repository.ParseEventFileName(snapshot, out serverName, out logName, out logSlotNum, out logSlotStartTime, out modifiedSlotNum, out modifiedSlotFinishTime);
                
                bool attached = false;

                //attaching to existing session
                foreach (string session in bySession)
                {
                    DateTime sessionStartTime = SCSnapFunctions.ParseDateTime(session, Globals.SessionFileExtension);
                    
                    if (sessionStartTime >= logSlotStartTime)
                    {
                        ServerSession ssSession = ServerSessionLoader.LoadFromFile(session);
                        ssSession.EventLogs.Add(new EventLogFile(Path.GetFileName(snapshot), serverName, logName));
                        ServerSessionLoader.SaveToFile(ssSession, session);
                        attached = true;
                        break;
                    }
                }

                //creating new session
                if(!attached)
                {
                    ServerSession ssSession = new ServerSession();

                    ssSession.StartTime = logSlotStartTime;
                    ssSession.IsClosed = false;
                    ssSession.EventLogs.Add(new EventLogFile(Path.GetFileName(snapshot), serverName, logName));

                    ServerSessionLoader.SaveToFile(ssSession, Funcs.Combine(sessionDir, ssSession.FileName));
                    // Added so that later logs can attach to this new session instead of each
                    // creating another one.
                    bySession.Add(Funcs.Combine(sessionDir, ssSession.FileName));
                }
            }

        }

        /// <summary>
        /// Keeps sessions whose IsClosed is false and sorts them with ServerSession's own
        /// comparison.
        /// </summary>
        public static List<ServerSession> GetOpenSessions(List<ServerSession> sessions)
        {
            List<ServerSession> openSessions = new List<ServerSession>();

            foreach (ServerSession session in sessions)
            {
                if (!session.IsClosed)
                    openSessions.Add(session);
            }
            
            openSessions.Sort();
            return openSessions;
        }

        public static List<string> GetServerSessionFiles(string reposPath, string managedObjectName, string serverName, EditionType edition)
        {
            string sessionDir = GetServerSessionDir(reposPath, managedObjectName, serverName, edition);

            return GetServerSessionFiles(sessionDir, edition);
        }

        public static List<ServerSession> GetServerSessions(string reposPath, string managedObjectName, string serverName, EditionType edition)
        {
            string sessionDir = GetServerSessionDir(reposPath, managedObjectName, serverName, edition);
            return GetServerSessions(sessionDir, edition);
        }

        /// <summary>
        /// Returns an empty list for a missing directory. Files that throw on load, load as null or
        /// belong to another edition are skipped silently, so the result can be shorter than the
        /// file list.
        /// </summary>
        public static List<ServerSession> GetServerSessions(string sessionDir, EditionType edition)
        {
            List<ServerSession> sessions = new List<ServerSession>();
            if (!Directory.Exists(sessionDir))
                return sessions;

            List<string> sessionFiles = GetServerSessionFiles(sessionDir, edition);
            foreach (string sessionFile in sessionFiles)
            {
                try
                {
                    ServerSession session = ServerSessionLoader.LoadFromFileAndUpdate(sessionFile);

                    if (session != null && session.Edition == edition)
                        sessions.Add(session);
                }
                catch (Exception)
                {
                }
            }
            
            sessions.Sort();
            return sessions;
        }

        /// <summary>
        /// Returns full paths. If the first listing is empty, the pre-session conversion runs and
        /// the directory is listed again. Any exception from listing, e.g. a missing directory,
        /// yields an empty list.
        /// </summary>
        public static List<string> GetServerSessionFiles(string sessionDir, EditionType edition)
        {
            string[] files = null;
            try
            {
                files = Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly);

                if (files.Length == 0)
                {
                    try
                    {
                        //run convertion to Session format
                        UpdatePre09ServerSessions(sessionDir, edition);
                    }
                    catch (Exception ex)
                    {
                        Tracer.TraceFormatInfo("Failed to upgrade changes to sessions\r\n'{0}'\r\nError: {1}", sessionDir, ex);
                    }

                    //getting sessions once again
                    files = Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, SearchOption.TopDirectoryOnly);
                }
                
                List<string> fileList = new List<string>(files);
                
                return fileList;
            }
            catch
            {
            }

            return new List<string>();
        }

        /// <summary>
        /// Deletes snapshot, changes, error and event log files, then the session file itself. Each
        /// delete is tried on its own and failures are ignored, so the session file is removed even
        /// when some of its data files remain.
        /// </summary>
        public static void RemoveSessionData(string sessionDir, ServerSession session)
        {
            foreach (SystemSnapshotFile fileName in session.SystemSnapshots)
            {
                try
                {
                    File.Delete(Funcs.Combine(sessionDir, fileName.FileName));
                }
                catch
                {
                }
            }

            foreach (ChangesFile fileName in session.Changes)
            {
                try
                {
                    File.Delete(Funcs.Combine(sessionDir, fileName.FileName));
                }
                catch
                {
                }
            }

            foreach (string fileName in session.ErrorFiles)
            {
                try
                {
                    File.Delete(Funcs.Combine(sessionDir, fileName));
                }
                catch
                {
                }
            }

            foreach (EventLogFile fileName in session.EventLogs)
            {
                try
                {
                    File.Delete(Funcs.Combine(sessionDir, fileName.FileName));
                }
                catch
                {
                }
            }

            try
            {
                File.Delete(Funcs.Combine(sessionDir, session.FileName));
            }
            catch
            {
            }
        }

        public static void RemoveSessionData(string sessionDir, List<ServerSession> sessions)
        {
            foreach (ServerSession session in sessions)
            {
                RemoveSessionData(sessionDir, session);
            }
        }

        /// <summary>
        /// Reloads every session of the same edition from disk. It returns the one sorted just
        /// before the session whose StartTime equals the given one. The result is null when there
        /// are fewer than two sessions, no match is found, or the match is first.
        /// </summary>
        public static ServerSession GetPreviousSession(string sessionDir, ServerSession session)
        {
            ServerSession result = null;

            List<ServerSession> sessions = GetServerSessions(sessionDir, session.Edition);
            sessions.Sort();

            if (sessions.Count > 1)
            {
                int index = sessions.IndexOf(SearchSessionByDate(sessions, session.StartTime));
                
                if (index > 0)
                {
                    result = sessions[index - 1];
                }
            }

            return result;
        }

        /// <summary>
        /// Steps back one session at a time until one has at least one snapshot, or there are none
        /// left. Each step reloads the whole directory through GetPreviousSession.
        /// </summary>
        public static ServerSession GetPreviousSessionWithSnapshot(string sessionDir, ServerSession session)
        {
            ServerSession ret = null;

            ServerSession res = session;
            do 
            {
                res = GetPreviousSession(sessionDir, res);
            } while (res != null && res.SystemSnapshots.Count <= 0);

            ret = res;

            return ret;
        }
    }
}
