using System;
using System.IO;
using System.Threading;
using SCMLib.Agent;
using SCMLib.Impl;

namespace EllaVanService
{
    /// <summary>
    /// The agent's watchdog thread: removes the message folders of sessions that no client has
    /// touched for a day, so that abandoned sessions do not fill the agent's storage.
    /// </summary>
    public class Watcher : ThreadWrapper
    {
        private static readonly Watcher instance = new Watcher();
        private static readonly TimeSpan SessionLifetime = TimeSpan.FromDays(1);

        private Watcher()
        {
        }

        public static Watcher GetWatcher()
        {
            return instance;
        }

        protected override void ThreadImpl()
        {
            while (!IsStopRequested)
            {
                string root = AgentConfigurator.GetInstance().AgentLocalMessagesDirectory;
                if (Directory.Exists(root))
                {
                    foreach (string dir in Directory.GetDirectories(root))
                    {
                        if (DateTime.Now - Directory.GetLastWriteTime(dir) > SessionLifetime)
                        {
                            try { Directory.Delete(dir, true); }
                            catch (IOException ex) { SCMLib.Tracer.TraceFormatInfo("Watcher cannot remove {0}: {1}", dir, ex.Message); }
                        }
                    }
                }
                for (int i = 0; i < 60 && !IsStopRequested; i++)
                    Thread.Sleep(1000);
            }
        }
    }
}
