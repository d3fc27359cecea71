using System.ServiceProcess;
using SCMLib;
using SCMLib.Agent.Impl;

namespace EllaVanService
{
    /// <summary>
    /// The agent service: while it runs, AgentMainThread serves the clients through the message
    /// folders. Started by the service control manager, or here by Mono's mono-service.
    /// </summary>
    public class AgentService : ServiceBase
    {
        private AgentMainThread mainThread;

        public AgentService()
        {
            ServiceName = Globals.AgentServiceName;
            CanStop = true;
            CanShutdown = true;
        }

        protected override void OnStart(string[] args)
        {
            mainThread = new AgentMainThread();
            mainThread.Start();
        }

        protected override void OnStop()
        {
            if (mainThread.IsAlive)
                mainThread.Stop();
            mainThread.Join();
        }

        protected override void OnShutdown()
        {
            OnStop();
        }

        public static void Main()
        {
            ServiceBase.Run(new AgentService());
        }
    }
}
