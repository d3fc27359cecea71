/*
 * Implements a change-reporter session provider: Initialize reads the RenvofenSession files for
 * one managed object into a static cache shared by all instances, trims it when the task does not
 * keep history, and converts each session to a CRSession, then sorts them. Sessions and
 * GetSessionByName read that converted list, so Initialize must run first or they fail on a null
 * list. DeleteOldSessions passes the cached list for the managed object, so it needs an earlier
 * Initialize for that same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SCMLib.Sessions.RenvofenSessions;
using SCMLib.RENVOFEN;
using SCMLib.RENVOFEN.RenvofenSessions.Version0;

namespace SCMLib.Sessions {
    public class SessionProvider : sessioninterfaces.IChangeReporterSessionProvider {

	    List<SCMLib.RENVOFEN.CRSession> sessionList;
	    string reposPath;

	    sessioninterfaces.ProviderInitStatus status;

	    public sessioninterfaces.ProviderInitStatus Status {
		    get { return status; }
		    set { status = value; }
	    }

	    /// <summary>
	    /// Compares names with case-sensitive equality and returns the first match, or null when
	    /// none matches.
	    /// </summary>
	    public SCMLib.RENVOFEN.CRSession GetSessionByName(string sessionName) {
		    foreach (SCMLib.RENVOFEN.CRSession session in sessionList) {
			    if (session.Name == sessionName)
				    return session;
		    }
		    return null;
	    }

	    /// <summary>
	    /// Static, so the cache is shared across all SessionProvider instances; keys ignore case.
	    /// </summary>
	    static Dictionary<string, List<RenvofenSession>> sessionMap = new Dictionary<string, List<RenvofenSession>>(StringComparer.OrdinalIgnoreCase);

	    public void Initialize(string reposPath, string managedObjectName, sessioninterfaces.eSessionProvider provider) {
		    sessionList = new List<SCMLib.RENVOFEN.CRSession>();
		    this.reposPath = reposPath;

		    //load session files and get sessions. If files count has not changed, use sessions from cache
		    var sessionFiles = SCMLib.RENVOFEN.SessionHelper.GetRenvofenSessionFiles(reposPath, managedObjectName);

		    // Reloads only when the cached count differs from the file count on disk, as in
		    // RenvofenSessionKeeper.Get.
		    if (!sessionMap.ContainsKey(managedObjectName) ||
				    sessionMap[managedObjectName].Count != sessionFiles.Count)
			    sessionMap[managedObjectName] = SCMLib.RENVOFEN.SessionHelper.GetRenvofenSessions(reposPath, managedObjectName);
		    // With no sessions, initialization succeeds and sessionList stays empty; this is the
		    // only path in Initialize that sets Status.
		    if (sessionMap[managedObjectName].Count == 0) {
			    this.status = sessioninterfaces.ProviderInitStatus.Success;
			    return;
		    }
		    SCMLib.TaskInfo.Version2.CTaskInfo taskInfo = null;
		    // Any exception in this block, including from loading task info, is caught and
		    // ignored, so the sessions are then converted without trimming.
		    try {
			    taskInfo = SCMLib.TaskInfo.TaskInfoLoader.Load(managedObjectName);
			    var sessions = sessionMap[managedObjectName];
			    // Keeps the last two entries: with 5 cached sessions, RemoveRange(0, 3) drops the
			    // first three. This trims the shared cached list itself, so its count then differs
			    // from the file count and the next Initialize reloads from disk.
			    if (!taskInfo.bSaveHistory && sessions.Count > 2)
				    sessions.RemoveRange(0, sessions.Count - 2);
		    }
		    catch (Exception) {
		    }

		    foreach (RenvofenSession session in sessionMap[managedObjectName]) {
			    sessionList.Add(session.GetCRSession());
		    }

		    // Orders the converted sessions with CRSession's default comparer.
		    sessionList.Sort();
	    }

	    public List<sessioninterfaces.IChangeReporterSession> Sessions {
		    get {
			    var list = new List<sessioninterfaces.IChangeReporterSession>();
			    foreach (CRSession session in sessionList)
				    list.Add(session);
			    return list;
		    }
	    }

	    public void DeleteSession(string repositoryPath, string managedObject, sessioninterfaces.IChangeReporterSession session) {
		    SCMLib.RENVOFEN.SessionHelper.DeleteSession(repositoryPath, managedObject, session.DateTimeGenerated);
	    }

	    public void DeleteOldSessions(string managedObject, DateTime date) {
		    // Indexing the static cache throws KeyNotFoundException if no Initialize has loaded
		    // this managed object.
		    SCMLib.RENVOFEN.SessionHelper.DeleteOldSessions(this.reposPath, managedObject, sessionMap[managedObject], date);
	    }
    }
}
