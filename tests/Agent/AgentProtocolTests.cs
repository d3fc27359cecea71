/*
 * Makes one client round trip through the agent of AgentFixture. It first queries version,
 * edition, operating system and name, then creates a persistent storage. It pushes a file and a
 * folder into that storage from a private temp directory, pulls them back to a second place and
 * removes the storage. xUnit builds a new instance for each test, so each test gets its own work
 * directory, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SCMLib;
using SCMLib.Agent;
using SCMLib.Agent.Operations;
using Xunit;

namespace Security.Tests.Agent
{
    [Collection("Agent")]
    public class AgentProtocolTests : IDisposable
    {
        private readonly AgentFixture agent;
        private readonly string work = Path.Combine(Path.GetTempPath(), "agentc-" + Guid.NewGuid().ToString("N"));

        public AgentProtocolTests(AgentFixture agent)
        {
            this.agent = agent;
            Directory.CreateDirectory(work);
        }

        public void Dispose()
        {
            try { Directory.Delete(work, true); } catch (IOException) { }
        }

        /// <summary>
        /// Creates the parent folders first, so nested paths such as dir\b.txt can be written.
        /// Returns the full path.
        /// </summary>
        private string Write(string relativePath, string text)
        {
            string path = Path.Combine(work, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ClientRoundTripThroughTheRunningAgent()
        {
            using (ClientSession session = new ClientSession("localhost"))
            {
                AgentHelper helper = new AgentHelper(session, 20);
                helper.Nop();
                // The agent runs in this process from the same build, so it must report this
                // assembly's own file version.
                Assert.Equal(Funcs.GetFileVersion().FileVersion, helper.GetAgentVersion(new ClientInfo { ProductServer = Environment.MachineName, TargetServer = "localhost" }));
                Assert.Equal(EditionType.FreeEdition, helper.GetAgentEdition());
                Assert.Equal(Environment.OSVersion.Version, helper.GetOs().Version);
                Assert.Equal(Environment.MachineName, helper.GetNetBiosName());

                Guid storage = helper.CreatePersistentStorage();
                string storagePath = Path.Combine(agent.Configurator.PersistentDataPath, storage.ToString());
                Assert.True(Directory.Exists(storagePath));

                Write("a.txt", "first");
                Write(Path.Combine("dir", "b.txt"), "second");
                // "dir" names a folder, which is pushed with its contents, so the storage must
                // then hold dir\b.txt.
                helper.PushDataToStorage(work, new StorageData(storage, new List<string> { "a.txt", "dir" }), 60);
                Assert.Equal("first", File.ReadAllText(Path.Combine(storagePath, "a.txt")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(storagePath, "dir", "b.txt")));

                string back = Path.Combine(work, "back");
                // The pull goes into work\back, which does not exist before this call, and must
                // rebuild the same layout there.
                helper.PullDataFromStorage(back, new StorageData(storage, new List<string> { "a.txt", "dir" }), 60);
                Assert.Equal("first", File.ReadAllText(Path.Combine(back, "a.txt")));
                Assert.Equal("second", File.ReadAllText(Path.Combine(back, "dir", "b.txt")));

                helper.RemovePersistentStorage(storage);
                // Removing the storage deletes its folder on the agent.
                Assert.False(Directory.Exists(storagePath));
            }
        }
    }
}
