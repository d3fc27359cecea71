using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using SCCR.ConfigurationMonitor;

/// <summary>
/// Plays the outside console for the ConfigurationCollector plug-in: hands it the servers and a
/// folder, as the console does, and prints what it left there.
/// usage: ConfigurationCollectorExample &lt;folder&gt; [server ...]   (default server: localhost)
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.WriteLine("usage: ConfigurationCollectorExample <folder> [server ...]");
            return 1;
        }
        string folder = Path.GetFullPath(args[0]);
        List<TaskServer> servers = new List<TaskServer>();
        for (int i = 1; i < args.Length; i++)
            servers.Add(new TaskServer(args[i]));
        if (servers.Count == 0)
            servers.Add(new TaskServer("localhost"));

        Trace.Listeners.Add(new ConsoleTraceListener());
        SCMLib.Program.LoadTextFiles();

        IConfigurationMonitor plugin = new ConfigurationCollector();
        try
        {
            plugin.CollectInformation(servers, new List<ConfigurationSettings>(), folder);
        }
        catch (Exception ex)
        {
            Console.WriteLine("CollectInformation failed: " + ex.Message);
            return 2;
        }

        foreach (TaskServer server in servers)
        {
            string dir = Path.Combine(folder, server.Name);
            string[] dumps = Directory.Exists(dir) ? Directory.GetFiles(dir, SCMLib.SCSnapshot.GetSnapshotFileNameFilter()) : new string[0];
            Console.WriteLine("{0}: {1}", server.Name, dumps.Length == 0 ? "no snapshot (see the trace above)" : string.Join(", ", dumps));
        }
        return 0;
    }
}
