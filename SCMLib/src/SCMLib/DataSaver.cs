/*
 * Builds one collection session in memory and writes it into a target folder as a session file
 * plus a text error file. The session records snapshot files, change files, event logs and errors.
 * Both constructors create that folder and a fresh TempPath subfolder beneath it. The first starts
 * a new session and saves it again when the object is finalized; the second adopts an existing
 * session and does not. SaveSession and LoadSession lock on the instance, and the Session property
 * and LoadSession exchange deep copies, so callers never share the session object held here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

using SCMLib.ServerSessions;
using System.ServiceProcess;
using System.Management;
using System.Collections;
using EllaVanLib.Data;
using EllaVanLib.Data.CrossBarViewColumns;
using EllaVanLib.Data.SnapshotBasedViews;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.AD.GP;
using EllaVanLib.DataBase.Common;
using EllaVanLib.DataBase.SCPreAudit;
using SCMLib.AuditConfigurator;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.AD.GP;
using SCMLib.EventCollecting;
using EllaVanLib;

namespace SCMLib {
    public class DataSaver {

        private string saveToDir;
        private EditionType edition;
        private string tempPath;
        private ServerSessions.Version0.ServerSession serverSession;

        /// <summary>
        /// When true, the finalizer saves the session with a new end time; only the constructor
        /// that adopts an existing session turns it off.
        /// </summary>
        private bool writeOnClose = true;

        public DataSaver(string dir, ServerAnalysis.BaseNode node, string moName, EditionType edition) {
            this.edition = edition;
            this.monitorName = moName;
            this.saveToDir = dir;

            this.serverSession = new ServerSessions.Version0.ServerSession();
            serverSession.Edition = edition;
            // The stored version is the file version reported by Funcs.GetFileVersion, which must
            // parse as a System.Version or the constructor throws.
            serverSession.Version = new Version(Funcs.GetFileVersion().FileVersion);
            serverSession.Node = node;

            Funcs.CreateDirectory(dir);

            tempPath = Funcs.Combine(dir, "TempPath");
            // Any leftover TempPath is wiped first; a failed delete is only traced, so old
            // contents may survive into the new session.
            try {
                if (Directory.Exists(tempPath))
                    Directory.Delete(tempPath, true);
            } catch (Exception e) {
                Tracer.TraceFormatInfo("Failed to delete directory {0} because {1}", tempPath, e);
            }

            Funcs.CreateDirectory(tempPath);
        }

        /// <summary>
        /// Runs on the finalizer thread at a time the garbage collector chooses; it stamps EndTime
        /// and writes the session and error files before removing TempPath.
        /// </summary>
        ~DataSaver() {
            if (writeOnClose) {
                try {
                    SaveSession(true);
                } catch (Exception e) {
                    Tracer.TraceFormatInfo("Failed to save session because {0}", e);
                }
            }

            try {
                if (Directory.Exists(tempPath))
                    Directory.Delete(tempPath, true);
            } catch (Exception e) {
                Tracer.TraceFormatInfo("Failed to delete directory {0} because {1}", tempPath, e);
            }
        }

        public DataSaver(string dir, string moMame, ServerSessions.Version0.ServerSession session) {
            // The session is kept by reference, not deep-copied as the Session setter does, so
            // changes made through this saver show up in the caller's object too; without the
            // finalizer save, only explicit SaveSession calls write anything.
            this.writeOnClose = false;
            this.monitorName = moMame;
            this.edition = session.Edition;
            this.saveToDir = dir;
            this.serverSession = session;

            Funcs.CreateDirectory(dir);

            tempPath = Funcs.Combine(dir, "TempPath");
            try {
                if (Directory.Exists(tempPath))
                    Directory.Delete(tempPath, true);
            } catch (Exception e) {
                Tracer.TraceFormatInfo("Failed to delete directory {0} because {1}", tempPath, e);
            }

            Funcs.CreateDirectory(tempPath);
        }

        public void AddChangesFile(ChangesFile cf) {
            serverSession.Changes.Add(cf);
        }

        /// <summary>
        /// The name joins the snapshot base name for the session's StartTime, the edition's
        /// snapshot extension and ".err"; the bare name goes into ErrorFiles and the full path
        /// under saveToDir is returned.
        /// </summary>
        private string constructErrorFile() {
            var retValue = SCSnapFunctions.GetSnapshotFileNameWoExt(serverSession.StartTime) + Globals.SnapshotFileExtension(edition) + ".err";
            serverSession.ErrorFiles.Add(retValue);
            return Funcs.Combine(saveToDir, retValue);
        }

        /// <summary>
        /// Same naming as the error file but without ".err"; the parameterless overload stamps the
        /// current UTC time.
        /// </summary>
        public string ConstructSnapshotName(DateTime date) {
            return SCSnapFunctions.GetSnapshotFileNameWoExt(date) + Globals.SnapshotFileExtension(edition);
        }

        public string ConstructSnapshotName() {
            return ConstructSnapshotName(DateTime.UtcNow);
        }

        public void AddSystemSnapshot(SystemSnapshotFile fssf) {
            serverSession.SystemSnapshots.Add(fssf);
        }

        public void AddError(ServerSessions.SeverityLevel severity, string errorText) {
            // The error is tagged with the session's current ServerName.
            serverSession.Errors.Add(new ServerSessions.Error(severity, ServerName, errorText));
        }

        public void AddError(ServerSessions.SeverityLevel severity, List<string> errorTextList) {
            foreach (string errorText in errorTextList)
                AddError(severity, errorText);
        }

        public void AddError(ServerSessions.Error error) {
            // Stored as a deep copy, so later edits to the caller's error object do not alter the
            // session.
            serverSession.Errors.Add(Funcs.DeepCopy(error));
        }

        public void AddError<T>(List<T> errors) where T : ServerSessions.Error {
            foreach (T error in errors)
                AddError(error);
        }

        /// <summary>
        /// Only the other session's snapshots and errors are taken over; its changes and event logs
        /// are not. Snapshot entries and errors are added only after all files are copied; File.Copy
        /// without overwrite throws if a file of that name already exists in saveToDir, which leaves
        /// the remaining files uncopied and nothing added to the session.
        /// </summary>
        public void MergeSession(string sessionFile) {
            var s = ServerSessionLoader.LoadFromFile(sessionFile);
            string thisDir = Directory.GetParent(sessionFile).FullName;
            foreach (SystemSnapshotFile first in s.SystemSnapshots)
                File.Copy(Funcs.Combine(thisDir, first.FileName), Funcs.Combine(saveToDir, first.FileName));
            serverSession.SystemSnapshots.AddRange(s.SystemSnapshots);
            AddError(s.Errors);
        }

        public string ServerName {
            get {
                return serverSession.ServerName;
            }
        }

        public string SaveToDir {
            get {
                return saveToDir;
            }
        }

        public string TempPath {
            get {
                return tempPath;
            }
            set {
                tempPath = value;
            }
        }

        public ServerSessions.Version0.ServerSession Session {
            get {
                // Returns a deep copy, so changes to the returned session do not reach this saver
                // until it is assigned back through the setter.
                return Funcs.DeepCopy(serverSession);
            }
            set {
                serverSession = Funcs.DeepCopy(value);
            }
        }

        public string FirstSnapshotName {
            get {
                // Null when no snapshot has been added yet.
                if (serverSession.SystemSnapshots.Count > 0)
                    return serverSession.SystemSnapshots[0].FileName;
                return null;
            }
        }

        public string SessionName {
            get {
                return serverSession.FileName;
            }
        }

        public string ErrorFileName {
            get {
                // Reading this has a side effect: the first read creates and records an error file
                // name from StartTime, and later reads reuse that first entry.
                if (serverSession.ErrorFiles.Count == 0)
                    constructErrorFile();
                return serverSession.ErrorFiles[0];
            }
        }

        public string FirstSnapshotFullName {
            get {
                return Funcs.Combine(saveToDir, FirstSnapshotName);
            }
        }

        public string SessionFullName {
            get {
                return Funcs.Combine(saveToDir, SessionName);
            }
        }

        public string ErrorFileFullName {
            get {
                return Funcs.Combine(saveToDir, ErrorFileName);
            }
        }

        public void AddExistingEventLogFile(EventLogFile el) {
            serverSession.EventLogs.Add(el);
        }

        public void AddExistingEventLogFile(List<EventLogFile> els) {
            serverSession.EventLogs.AddRange(els);
        }

        /// <summary>
        /// Passed to FilterErrors when the error text is built in SaveSession; it is assigned only
        /// by both constructors.
        /// </summary>
        private string monitorName;

        public ServerAnalysis.BaseNode Node {
            get {
                return serverSession.Node;
            }
            set {
                serverSession.Node = value;
            }
        }

        public ICollection<T> GetErrorsOfType<T>(ICollection<ServerSessions.Error> errList) where T : ServerSessions.Error {
            return ServerSessions.Error.GetErrorsOfType<T>(errList);
        }

        public ICollection<ServerSessions.Error> GetErrorsOfType(ICollection<ServerSessions.Error> errList, System.Type errType) {
            return ServerSessions.Error.GetErrorsOfType(errList, errType);
        }

        public void CloseSession() {
            // Only marks the session closed; nothing is written until SaveSession runs.
            serverSession.IsClosed = true;
        }

        public System.Guid AgentPersistentStorage {
            get {
                return serverSession.AgentPersistentStorage;
            }
            set {
                serverSession.AgentPersistentStorage = value;
            }
        }

        public bool LastAgentUse {
            get {
                return serverSession.LastAgentUse;
            }
            set {
                serverSession.LastAgentUse = value;
            }
        }

        public void SaveSession(bool updateEndTime) {
            lock (this) {
                if (updateEndTime)
                    serverSession.EndTime = DateTime.UtcNow;

                // A failure writing the session file propagates to the caller; only the error file
                // write below is caught. If no error file name exists yet, evaluating
                // ErrorFileFullName adds one to ErrorFiles before the session file is written, so
                // the saved session lists it.
                string errorFileFullName = ErrorFileFullName;
                ServerSessionLoader.SaveToFile(serverSession, SessionFullName);
                try {
                    File.WriteAllText(errorFileFullName, serverSession.GetWarningText(serverSession.FilterErrors(monitorName)));
                } catch (Exception) {
                    Tracer.TraceFormatInfo("Impossible to ");
                }
            }
        }

        public void LoadSession(ServerSessions.Version0.ServerSession ss, bool updateStartTime) {
            lock (this) {
                // The given session is deep-copied, so the caller keeps its own independent
                // object.
                serverSession = Funcs.DeepCopy(ss);
                if (updateStartTime) {
                    serverSession.StartTime = DateTime.UtcNow;
                    try {
                        // StartTime is reset before SessionFullName is read, so the move targets
                        // the name the session reports after the reset; a failed move is only
                        // traced and the session stays loaded.
                        File.Move(Funcs.Combine(this.SaveToDir, ss.FileName), this.SessionFullName);
                    } catch (Exception e) {
                        Tracer.TraceFormatInfo("Failed to move session file {0} to new location because {1}", ss.FileName, e);
                    }
                }

            }
        }

        public string GetErrorText(string moName) {
            return serverSession.GetWarningText(serverSession.FilterErrors(moName));
        }

        public void RemoveTempFiles() {
            // Deletes only files directly in saveToDir whose extension is exactly
            // ".SystemSnapshot" or ".Session", compared case-sensitively; error files and TempPath
            // are left alone, and delete failures are ignored.
            var di = new DirectoryInfo(saveToDir);
            var aryFi = di.GetFiles();
            foreach (var fi in aryFi) {
                if (fi.Extension == ".SystemSnapshot" || fi.Extension == ".Session") {
                    try {
                        File.Delete(fi.FullName);
                    } catch (Exception) {
                    }
                }
            }
        }
    }
}
