using System;
using System.IO;
using SCMLib.Agent;
using SCMLib.Agent.Impl;
using Xunit;

namespace Security.Tests.Agent
{
    /// <summary>
    /// The agent running in this process: its folders under a fresh SCM_AGENT_ROOT, so that a
    /// client naming this machine reaches it through the file system; stopped on Dispose.
    /// </summary>
    public sealed class AgentFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        private readonly AgentMainThread agent = new AgentMainThread();

        public AgentFixture()
        {
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable(AgentConfigurator.AgentRootVariable, Root);
            agent.Start();
            DateTime until = DateTime.UtcNow.AddSeconds(20);
            while (!Directory.Exists(AgentConfigurator.GetInstance().AgentLocalMessagesDirectory) && DateTime.UtcNow < until)
                System.Threading.Thread.Sleep(100);
        }

        public AgentConfigurator Configurator
        {
            get { return AgentConfigurator.GetInstance(); }
        }

        public void Dispose()
        {
            if (agent.IsAlive)
                agent.Stop();
            agent.Join(15000);
            Environment.SetEnvironmentVariable(AgentConfigurator.AgentRootVariable, null);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("Agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
