using System;
using SCMLib;
using SCMLib.Agent;
using Xunit;

namespace Security.Tests.Agent
{
    /// <summary>
    /// Deployment: the service checks and the reinstall go through the service manager and WMI,
    /// which this machine does not offer, so what decides is the agent's own answer.
    /// </summary>
    [Collection("Agent")]
    public class AgentDeployerTests
    {
        private static AgentDeployer Deployer(string server)
        {
            SCMLib.TaskInfo.Version2.CTaskInfo task = new SCMLib.TaskInfo.Version2.CTaskInfo();
            task.profileName = "Current";
            return new AgentDeployer(server, null, task);
        }

        [Fact]
        public void ConnectsToTheRunningAgentOfTheSameVersionAndEdition()
        {
            using (ClientSession session = Deployer("localhost").ConnectAgent())
            {
                Assert.True(session.IsOpened);
                new AgentHelper(session, 20).Nop();
            }
        }

        [Fact]
        public void ServerWithoutAnAgentFailsToBeUpdated()
        {
            Exception e = Assert.Throws<Exception>(() => Deployer("no-such-server").ConnectAgent());
            Assert.Equal(string.Format(SCMLib.Properties.Resources.FailedToUpdateAgentOn, "no-such-server"), e.Message);
        }
    }
}
