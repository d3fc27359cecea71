using System;
using System.Diagnostics;
using System.IO;
using SCMLib.DataCollecting;
using Xunit;

namespace Security.Tests.CollectionRun
{
    /// <summary>
    /// The remoting host the registry provider uses in agent mode: RemotedActivator starts
    /// remotinghost.exe from the current folder, connects to it and runs calls in that process.
    /// </summary>
    public class RemotingHostTests
    {
        public static int ProcessId()
        {
            return Process.GetCurrentProcess().Id;
        }

        [Fact]
        public void TheActivatorStartsTheHostAndCallsRunInItsProcess()
        {
            // Mono starts an assembly by name only when the file may be executed.
            Process.Start("chmod", "+x " + Path.Combine(Environment.CurrentDirectory, "remotinghost.exe")).WaitForExit();

            using (RemotedActivator activator = new RemotedActivator())
            {
                int remote = (int)activator.StaticInvoke(typeof(RemotingHostTests), "ProcessId");
                Assert.NotEqual(ProcessId(), remote);
                Assert.Equal(remote, (int)activator.StaticInvoke(typeof(RemotingHostTests), "ProcessId"));
            }
        }
    }
}
