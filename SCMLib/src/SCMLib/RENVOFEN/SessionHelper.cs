/*
 * Builds, saves, finds and deletes saved session records for one managed object inside a
 * repository. A record is created from a list of server sessions, and its time span is taken from
 * the earliest of them. Every path goes through GetRenvofenSessionPath, which gives repository,
 * server-repositories folder, object name and sessions folder. A record's file name within that
 * folder comes from its FileName, so the saving and deleting methods must be given the same folder
 * to reach the same file. Loading sorts the records, and the previous-session lookup and the
 * keep-latest-two cleanup depend on that order.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerSessions.Version0;
using SCMLib.Sessions.RenvofenSessions;
using SCMLib.RENVOFEN.RenvofenSessions.Version0;

namespace SCMLib.RENVOFEN
{
    //----------------------------------------------------------------
    public static class SessionHelper
    {
        public const string SessionsSubDirName = "Sessions";

        //----------------------------------------------------------------
        public static RenvofenSessions.Version0.RenvofenSession CreateRenvofenSession(List<DataSaver> dataSaverList, TaskInfo.Version2.CTaskInfo ti, List<ServerSessions.Error> commonErrors)
        {
            // Takes each saver's Session in list order; the other overload sorts them afterwards,
            // so the order here does not matter.
            List<ServerSessions.Version0.ServerSession> serverSessionList = new List<ServerSessions.Version0.ServerSession>();

            foreach (DataSaver ds in dataSaverList)
            {
                serverSessionList.Add(ds.Session);
            }

            return CreateRenvofenSession(serverSessionList, ti, commonErrors);
        }

        //----------------------------------------------------------------
        public static RenvofenSessions.Version0.RenvofenSession CreateRenvofenSession(List<ServerSessions.Version0.ServerSession> serverSessionList, TaskInfo.Version2.CTaskInfo ti, List<ServerSessions.Error> commonErrors)
        {
            RenvofenSessions.Version0.RenvofenSession renvofenSession = new RenvofenSessions.Version0.RenvofenSession();
            renvofenSession.ServerSessions.AddRange(serverSessionList);
            // Sorting puts the session that orders first at index 0, and StartTime is read from
            // that one.
            renvofenSession.ServerSessions.Sort();

            if (renvofenSession.ServerSessions.Count > 0)
            {
                renvofenSession.StartTime = renvofenSession.ServerSessions[0].StartTime;
                // The record ends at the moment it is built, not at the last server session's end.
                renvofenSession.EndTime = DateTime.UtcNow;
            }
            else
            {
                // With no server sessions the record still gets a time span, of zero length, at
                // the current UTC time.
                renvofenSession.StartTime = DateTime.UtcNow;
                renvofenSession.EndTime = renvofenSession.StartTime;
            }

            renvofenSession.TaskInfo = ti;
            if (commonErrors != null)
            {
                // Copied into a new list, so later changes to the caller's list do not reach the
                // record; if null, CommonErrors keeps whatever the constructor set.
                renvofenSession.CommonErrors = new List<SCMLib.ServerSessions.Error>(commonErrors);
            }
            return renvofenSession;
        }

        //----------------------------------------------------------------
        public static void SaveRenvofenSession(RenvofenSessions.Version0.RenvofenSession session, string saveToDir)
        {        
            // The target file is saveToDir joined with session.FileName, the same name that
            // DeleteSession(sessionDir, session) removes.
            RenvofenSessionLoader.SaveToFile(session, Funcs.Combine(saveToDir, session.FileName));            
        }

        public static void DeleteSession(string repositoryPath, string managedObject, sessioninterfaces.IChangeReporterSession session)
        {
            var renvofenSession = new RenvofenSessions.Version0.RenvofenSession();
            // A stub record with only StartTime filled in, set from DateTimeGenerated; the file to
            // delete is named by this stub's FileName.
            renvofenSession.StartTime = session.DateTimeGenerated;

            DeleteSession(repositoryPath, managedObject, renvofenSession);
        }

        //----------------------------------------------------------------
        public static void DeleteSession(string repositoryPath, string managedObjectName, RenvofenSessions.Version0.RenvofenSession session)
        {
            string renvofenSessionPath = GetRenvofenSessionPath(repositoryPath, managedObjectName);
            // Resolves the object's sessions folder first, then deletes by the record's FileName
            // within it.
            DeleteSession(renvofenSessionPath, session);
        }

        //----------------------------------------------------------------
        public static void DeleteSession(string repositoryPath, string managedObjectName, DateTime startTime)
        {
            string renvofenSessionPath = GetRenvofenSessionPath(repositoryPath, managedObjectName);

            // Only StartTime is set on this stub before its FileName is used to locate the file.
            var renvofenSession = new RenvofenSessions.Version0.RenvofenSession();
            renvofenSession.StartTime = startTime;
            DeleteSession(renvofenSessionPath, renvofenSession);
        }

        //----------------------------------------------------------------
        public static void DeleteSession(string sessionDir, RenvofenSessions.Version0.RenvofenSession session)
        {
            string file = Funcs.Combine(sessionDir, session.FileName);
            try
            {
                // A missing file does not make File.Delete throw, and any other failure is
                // swallowed here, so deleting never reports an error to the caller.
                System.IO.File.Delete(file);
            }
            catch (Exception)
            {
            }
        }

        //----------------------------------------------------------------
        public static void DeleteOldSessions(string repositoryPath, string managedObject, DateTime date)
        {
            // Loads the records from disk; each one dated strictly before the cutoff is deleted by
            // its own FileName.
            var sessions = GetRenvofenSessions(repositoryPath, managedObject);

            foreach (var s in sessions)
            {
                if (s.StartTime < date)
                {
                    DeleteSession(repositoryPath, managedObject, s);
                }
            }
        }

        //----------------------------------------------------------------
        public static void DeleteOldSessions(string repositoryPath, string managedObject, List<RenvofenSessions.Version0.RenvofenSession> sessions, DateTime date)
        {
            // Works on a list the caller already holds, so nothing is reloaded; the list itself is
            // not changed, only the files.
            foreach (var s in sessions)
            {
                if (s.StartTime < date)
                {
                    DeleteSession(repositoryPath, managedObject, s);
                }
            }
        }

        //----------------------------------------------------------------
        public static void DeleteOldSessionsExceptTwo(string repositoryPath, string managedObject, DateTime date)
        {
            var sessions = GetRenvofenSessions(repositoryPath, managedObject);
            // With two or fewer records nothing is deleted, whatever their dates.
            if (sessions.Count <= 2)
                return;
            // Drops the last two records in sorted order from the candidate list, so they survive
            // even if older than the cutoff; with five records only the first three are tested
            // against the date.
            sessions.RemoveRange(sessions.Count - 2, 2);
            foreach (var s in sessions)
            {
                if (s.StartTime < date)
                {
                    DeleteSession(repositoryPath, managedObject, s);
                }
            }
        }

        //----------------------------------------------------------------
        public static void DeleteOldSessionsExceptTwo(string repositoryPath, string managedObject, int numOfMonths, int numOfDays)
        {
            DateTime date;
            var now = DateTime.UtcNow;
            // The cutoff is counted back from UTC now, months first and then days. For example,
            // with one month and zero days on 31 March, AddMonths gives the last day of February.
            date = now.AddMonths(-numOfMonths).AddDays(-numOfDays);
            DeleteOldSessionsExceptTwo(repositoryPath, managedObject, date);
        }

        //----------------------------------------------------------------
        public static List<RenvofenSessions.Version0.RenvofenSession> GetRenvofenSessions(string sessionDir)
        {
            List<string> fileList = new List<string>();
            List<RenvofenSessions.Version0.RenvofenSession> renvofenSessionList = new List<SCMLib.RENVOFEN.RenvofenSessions.Version0.RenvofenSession>();
            // A missing folder gives an empty list rather than an exception.
            if (System.IO.Directory.Exists(sessionDir))
            {
                try
                {
                    fileList = GetRenvofenSessionFiles(sessionDir);
                    foreach (string f in fileList)
                    {
                        try
                        {
                            // A file that fails to load, or that loads as null, is skipped so that
                            // one bad file does not hide the rest.
                            RenvofenSessions.Version0.RenvofenSession session = RenvofenSessionLoader.LoadFromFileAndUpdate(f);

                            if (session != null)
                            {
                                renvofenSessionList.Add(session);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch { }
            }

            // Callers rely on this order: GetPreviousRenvofenSession takes the neighbour at index
            // minus one, and DeleteOldSessionsExceptTwo keeps the last two.
            renvofenSessionList.Sort();

            return renvofenSessionList;
        }

        //----------------------------------------------------------------
        public static List<RenvofenSessions.Version0.RenvofenSession> GetRenvofenSessions(string reposPath, string managedObjectName)
        {
            return GetRenvofenSessions(GetRenvofenSessionPath(reposPath, managedObjectName));
        }

        //----------------------------------------------------------------
        public static List<string> GetRenvofenSessionFiles(string reposPath, string managedObjectName)
        {
            return GetRenvofenSessionFiles(GetRenvofenSessionPath(reposPath, managedObjectName));
        }

        //----------------------------------------------------------------
        public static List<string> GetRenvofenSessionFiles(string sessionDir)
        {
            List<string> fileList = new List<string>();
            if (!System.IO.Directory.Exists(sessionDir))
            {
                return fileList;
            }
            // Only files directly in the folder whose names end in the session extension are
            // found; subfolders are not searched.
            string[] files = System.IO.Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, System.IO.SearchOption.TopDirectoryOnly);
            if (files.Length == 0)
            {
                // When the folder holds no session files, the repository is prepared and the
                // search is run once more; a failure while preparing is only traced, and the
                // second search still runs.
                try
                {
                    PrepareLocalSessionRepository(sessionDir);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Read failure Repo {0} : {1}", sessionDir, ex);
                }
                files = System.IO.Directory.GetFiles(sessionDir, "*" + Globals.SessionFileExtension, System.IO.SearchOption.TopDirectoryOnly);
            }
            fileList = new List<string>(files);
            return fileList;
        }

        //----------------------------------------------------------------
        public static string GetRenvofenSessionPath(TaskInfo.Version2.CTaskInfo taskInfo)
        {          
            // The task's local save path serves as the repository path and its profile name as the
            // managed object name.
            return GetRenvofenSessionPath(taskInfo.strLocalSavePath, taskInfo.profileName);
        }

        //----------------------------------------------------------------
        public static string GetRenvofenSessionPath(string reposPath, string managedObjectName)
        {
            // For example, repository R and object M give R, then the server-repositories folder,
            // then M, then the sessions folder.
            return Funcs.Combine(
                reposPath,
                Globals.ServerRepositoriesDirName,
                managedObjectName,
                Globals.SessionsDirName);
        }

        //----------------------------------------------------------------
        public static RenvofenSessions.Version0.RenvofenSession GetPreviousRenvofenSession(string reposPath, string managedObjectName, RenvofenSessions.Version0.RenvofenSession session)
        {
            RenvofenSessions.Version0.RenvofenSession prevSession = null;
            List<RenvofenSessions.Version0.RenvofenSession> sessions = GetRenvofenSessions(reposPath, managedObjectName);
            sessions.Sort();
            // With one record or none there can be no earlier one, so null is returned.
            if (sessions.Count > 1)
            {
                // The match must have exactly the same StartTime. If none matches, IndexOf(null)
                // gives -1, and that, like index 0 (the first record), returns null.
                int sessionIndex = sessions.IndexOf(SearchRenvofenSessionByDate(sessions, session.StartTime));
                if (sessionIndex > 0)
                {
                    prevSession = sessions[sessionIndex - 1];
                }
            }

            return prevSession;
        }

        //----------------------------------------------------------------
        public static RenvofenSessions.Version0.RenvofenSession SearchRenvofenSessionByDate(List<RenvofenSessions.Version0.RenvofenSession> sessionList, DateTime date)
        {
            return SearchRenvofenSessionByDate(sessionList, date, TimeSpan.Zero);
        }

        //----------------------------------------------------------------
        public static RenvofenSessions.Version0.RenvofenSession SearchRenvofenSessionByDate(List<RenvofenSessions.Version0.RenvofenSession> sessionList, DateTime date, TimeSpan tolerance)
        {
            foreach (var s in sessionList)
            {
                // Duration makes the difference absolute, so a record on either side of the date
                // matches. For example, a 2 s tolerance accepts 10:00:01 for 10:00:02, and the
                // first match in list order is returned.
                if ((s.StartTime - date).Duration() <= tolerance)
                {
                    return s;
                }
            }

            // Null means no record lies within the tolerance; a negative tolerance never matches.
            return null;
        }

        //----------------------------------------------------------------
        private static void PrepareLocalSessionRepository(string sessionDir)
        {
        }
    }
}
