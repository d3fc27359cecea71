using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SCMLib;
using SCMLib.Agent;
using Xunit;

namespace Security.Tests.Agent
{
    /// <summary>
    /// The agent service as the README starts it (mono-service). Alone, after the tests that run
    /// in parallel: the agent's folders follow SCM_AGENT_ROOT, which is process-wide.
    /// </summary>
    [CollectionDefinition("AgentService", DisableParallelization = true)]
    public class AgentServiceCollection
    {
    }

    [Collection("AgentService")]
    public class AgentServiceTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "agentsvc-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(AgentConfigurator.AgentRootVariable, null);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void ServiceStartedByMonoServiceAnswersAClientAndStops()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(root, "agent.lock") + " -d:" + dir + " -m:SCMAgentTest SCMAgentService.exe");
            start.UseShellExecute = false;
            start.WorkingDirectory = dir;
            start.EnvironmentVariables[AgentConfigurator.AgentRootVariable] = root;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable(AgentConfigurator.AgentRootVariable, root);

            bool stopped;
            using (Process service = Process.Start(start))
            {
                try
                {
                    DateTime until = DateTime.UtcNow.AddSeconds(30);
                    while (!Directory.Exists(AgentConfigurator.GetInstance().AgentLocalMessagesDirectory) && DateTime.UtcNow < until)
                        Thread.Sleep(200);

                    using (ClientSession session = new ClientSession("localhost"))
                    {
                        AgentHelper helper = new AgentHelper(session, 20);
                        helper.Nop();
                        Assert.Equal(EditionType.FreeEdition, helper.GetAgentEdition());
                    }
                }
                finally
                {
                    // mono-service stops the service (OnStop) on SIGTERM.
                    using (Process kill = Process.Start("kill", "-TERM " + service.Id))
                        kill.WaitForExit();
                    stopped = service.WaitForExit(30000);
                    if (!stopped)
                        service.Kill();
                }
            }
            Assert.True(stopped);
        }
    }
}
