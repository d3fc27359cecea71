/*
 * Builds a small change-reporting repository on disk for one profile and then drives the session
 * provider against it as the console would. A task info is saved as the profile; for each of three
 * runs every server gets a session through DataSaver, one of them with an error, and the run's
 * server sessions are joined into a run session. The provider is then initialized on the folder,
 * listed, asked to delete one session and then the older ones, and a fresh provider lists what is
 * left.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib;
using SCMLib.RENVOFEN;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.Sessions;
using SCMLib.TaskInfo;
using sessioninterfaces;
using CTaskInfo = SCMLib.TaskInfo.Version2.CTaskInfo;

/// <summary>
/// Plays the outside console for the session provider plug-in: makes a repository folder holding
/// a profile, server sessions and three run sessions, then lets the plug-in list them, delete one
/// and delete the old ones.
/// Usage: SessionProviderExample [repository folder]
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        string repos = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "SessionProviderExample");
        string mo = "ExampleProfile";
        // Removing the profile's server folder first keeps sessions from earlier executions of the
        // example from piling up in the same repository.
        if (Directory.Exists(Path.Combine(repos, Globals.ServerRepositoriesDirName, mo)))
            Directory.Delete(Path.Combine(repos, Globals.ServerRepositoriesDirName, mo), true);

        // the profile (managed object) the console names
        CTaskInfo ti = new CTaskInfo();
        ti.profileName = mo;
        ti.strLocalSavePath = repos;
        ti.bSaveHistory = true;
        ti.SmtpServer = "localhost";
        Console.WriteLine("profile saved: {0}", TaskInfoLoader.SaveFromManagedObject(ti, mo));

        // three runs over two servers; the second run failed on one server
        for (int run = 0; run < 3; run++)
        {
            // Runs start one day apart at the same UTC hour, so the cutoff passed to
            // DeleteOldSessions below falls between them.
            DateTime start = new DateTime(2024, 6, 1 + run, 2, 0, 0, DateTimeKind.Utc);
            List<ServerSession> serverSessions = new List<ServerSession>();
            foreach (string server in new[] { "localhost", "127.0.0.1" })
            {
                BaseNode node = new BaseNode();
                node.ServerData.ServerName = server;
                DataSaver saver = new DataSaver(ServerSessionHelper.GetServerSessionDir(repos, mo, server, Globals.Edition), node, mo, Globals.Edition);
                ServerSession s = saver.Session;
                s.StartTime = start;
                // The session is read, changed and assigned back so the new start time reaches the
                // saver whether Session hands out a copy or its own object.
                saver.Session = s;
                if (run == 1 && server == "127.0.0.1")
                    saver.AddError(SeverityLevel.Error, "The RPC server is unavailable.");
                saver.CloseSession();
                saver.SaveSession(true);
                serverSessions.Add(saver.Session);
            }
            // One run session is built from both server sessions of the run and saved at the path
            // derived from the task info.
            SessionHelper.SaveRenvofenSession(SessionHelper.CreateRenvofenSession(serverSessions, ti, null), SessionHelper.GetRenvofenSessionPath(ti));
        }
        foreach (string server in ServerSessionHelper.GetServers(repos, mo, Globals.Edition))
            Console.WriteLine("server {0}: {1} sessions", server, ServerSessionHelper.GetServerSessions(repos, mo, server, Globals.Edition).Count);

        // the console's side
        IChangeReporterSessionProvider provider = new SessionProvider();
        provider.Initialize(repos, mo, eSessionProvider.SCM);
        Console.WriteLine("initialized: {0}", provider.Status);
        Print(provider);

        // Index 1 is the second session in the order the provider lists them.
        IChangeReporterSession middle = provider.Sessions[1];
        provider.DeleteSession(repos, mo, middle);
        Console.WriteLine("deleted: {0}", middle.Name);

        ((SessionProvider)provider).DeleteOldSessions(mo, new DateTime(2024, 6, 3, 0, 0, 0, DateTimeKind.Utc));
        Console.WriteLine("deleted sessions older than 2024-06-03");

        // A new provider is initialized so the final listing is read from the repository after
        // both deletions.
        provider = new SessionProvider();
        provider.Initialize(repos, mo, eSessionProvider.SCM);
        Print(provider);
        return 0;
    }

    private static void Print(IChangeReporterSessionProvider provider)
    {
        Console.WriteLine("{0} sessions", provider.Sessions.Count);
        foreach (IChangeReporterSession session in provider.Sessions)
        {
            Console.WriteLine("  {0:u} {1} [{2}] {3}", session.DateTimeGenerated, session.Name, session.Status, session.ErrorText);
            // The cast expects each session's inner object to be a computer list; any other type
            // throws InvalidCastException.
            foreach (IComputer computer in ((IComputerList)session.ProviderInnerObject).ComputerList)
                Console.WriteLine("    {0} [{1}] {2} {3}", computer.Name, computer.Status, computer.PathDump, computer.ErrorText.Trim());
        }
    }
}
