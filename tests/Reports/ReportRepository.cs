/*
 * Builds a throwaway report store in a fresh temp folder, with one profile, one server and two
 * sessions saved through DataSaver, so that report, mail and viewer tests read real files. The
 * constructor calls Save twice in start-time order and keeps the second saver, which the mail
 * tests pass to the report builder; Sessions reads the closed sessions back from disk. Change and
 * TwoChanges create change records stamped with Changed, a time between the two session starts.
 * Dispose removes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using V2 = SCMLib.TaskInfo.Version2;

namespace Security.Tests.Reports
{
    /// <summary>
    /// A repository of one profile with two closed sessions of this machine; the second session
    /// holds a changes file with the given changes.
    /// </summary>
    internal sealed class ReportRepository : IDisposable
    {
        public const string Profile = "mo";
        public const string Server = "localhost";
        public static readonly DateTime T1 = new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime T2 = new DateTime(2024, 5, 2, 8, 0, 0, DateTimeKind.Utc);
        public static readonly DateTime Changed = new DateTime(2024, 5, 1, 15, 30, 0, DateTimeKind.Utc);

        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "rp-" + Guid.NewGuid().ToString("N"));
        public readonly V2.CTaskInfo TaskInfo = new V2.CTaskInfo();
        /// <summary>
        /// The folder for this server's sessions, derived from the path, profile, server and
        /// edition; both sessions and the changes file live in it.
        /// </summary>
        public readonly string ServerDir;
        public DataSaver LastSaver;

        public ReportRepository(params SCChangeElem[] changes)
        {
            Directory.CreateDirectory(Path);
            TaskInfo.strLocalSavePath = Path;
            TaskInfo.profileName = Profile;
            ServerDir = ServerSessionHelper.GetServerSessionDir(Path, Profile, Server, Globals.Edition);
            Save(T1, null);
            // Called with no arguments, changes is an empty array, not null, so the second session
            // still gets a changes file, just an empty one.
            LastSaver = Save(T2, changes);
        }

        private DataSaver Save(DateTime start, SCChangeElem[] changes)
        {
            BaseNode node = new BaseNode();
            node.ServerData.ServerName = Server;
            DataSaver saver = new DataSaver(ServerDir, node, Profile, Globals.Edition);
            ServerSession s = saver.Session;
            s.StartTime = start;
            saver.Session = s;
            if (changes != null)
            {
                // The file name is fixed, and one test deletes the file by that name to get a
                // session without changes.
                Accumulator<SCChangeElem> acc = new Accumulator<SCChangeElem>(System.IO.Path.Combine(ServerDir, "changes.sccrch"));
                foreach (SCChangeElem c in changes)
                    acc.Write(c);
                acc.Close();
                saver.AddChangesFile(new ChangesFile(acc));
            }
            saver.CloseSession();
            saver.SaveSession(true);
            // Its finalizer would save the session again whenever the GC runs it: over files being read, or into a removed folder.
            GC.SuppressFinalize(saver);
            return saver;
        }

        public List<ServerSession> Sessions
        {
            // A new keeper is created on each read, so the list reflects what is on disk now; the
            // report tests index into it with 0 and 1.
            get { return ServerSessionKeeper.FilterClosed(new ServerSessionKeeper(Path, Globals.Edition).Get(Profile, Server)); }
        }

        public static SCChangeElem Change(string path, ChangeType type, string who, params SCChangeDetails[] details)
        {
            SCChangeElem e = new SCChangeElem();
            e.strObjectPath = path;
            e.strObjectType = "Service";
            e.ctChangeType = type;
            // Both who and when take the Changed time, and the object type is always Service.
            e.hWhoChanged[who] = Changed;
            e.when = Changed;
            e.arrDetails.AddRange(details);
            return e;
        }

        /// <summary>Two changes: the Spooler's start mode modified by alice, a service added by bob.</summary>
        public static SCChangeElem[] TwoChanges()
        {
            return new[]
            {
                Change("Service://Spooler", ChangeType.Modified, "DOM\\alice", new SCChangeDetails("Start Mode", "Auto", "Manual")),
                Change("Service://NewSvc", ChangeType.Added, "DOM\\bob", new SCChangeDetails("Path", null, "C:\\new.exe")),
            };
        }

        public void Dispose()
        {
            // An IOException, such as one from a file still open, is swallowed, and the folder
            // then stays behind in the temp folder.
            try { Directory.Delete(Path, true); } catch (IOException) { }
        }
    }
}
