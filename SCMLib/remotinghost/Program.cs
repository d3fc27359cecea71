using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace remotinghost
{
	/// <summary>
	/// Serves RemoteActivator at tcp://localhost:18550/RemoteActivator.rem, says so on one line
	/// (RemotedActivator waits for it) and runs until it is killed.
	/// </summary>
	static class Program
	{
		static void Main()
		{
			ChannelServices.RegisterChannel(new TcpChannel(18550), false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(RemoteActivator), "RemoteActivator.rem", WellKnownObjectMode.Singleton);
			Console.WriteLine("remotinghost ready");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
