/*
 * Agent service main thread. It loads the configuration before tracing is set up, since the trace
 * level comes from it, then starts the watcher, deletes leftover session and operation data and
 * creates the working folders. If folder creation fails, the watcher is stopped and the thread
 * returns without starting the message handler. Otherwise the message handler runs until a stop is
 * requested, and then the handler and the watcher are stopped and joined in that order.
 */
using System;
using System.ServiceProcess;
using System.Diagnostics;
using System.Threading;
using SCMLib.Impl;
using EllaVanService;

namespace SCMLib.Agent.Impl
{
	public class AgentMainThread : ThreadWrapper
	{
		private MessageHandler msgHandler = new MessageHandler();

		public AgentMainThread()
		{
            
		}

		protected override void ThreadImpl()
		{
			LoadAgentConfiguration();

            Tracer.Init(AgentConfigurator.GetInstance().CurrentAgentConfig.TraceLevel, Tracer.AccessErrorLimit);

		    SCMLib.ServerAnalysis.ServerHelper.SetErrorMode(SCMLib.ServerAnalysis.ServerHelper.ErrorModes.SEM_FAILCRITICALERRORS);
            Tracer.TraceFormatInfo(AgentMessages.AMT_AgentStart);

			Watcher w = Watcher.GetWatcher();

			if (!w.IsAlive)
			{
				w.Start();
				Tracer.TraceFormatInfo(AgentMessages.AMT_WatcherStart);
			}

            // Before any communication is established all remaining session and data should be deleted
            ClearLocalDataOnStart();


            Trace.TraceInformation(AgentMessages.AMT_ThreadStopped);

			try
			{
				CreateSpecialFolders();
			}
			catch (Exception e)
			{
                Tracer.TraceFormatInfo(AgentMessages.AMT_CrFolders, e);
				if (w.IsAlive)
				{
					w.Stop();
					Tracer.TraceFormatInfo(AgentMessages.AMT_WatcherStop);
				}
				w.Join();
				Tracer.TraceFormatInfo(AgentMessages.AMT_WatcherStan);
				return;
			}
			Tracer.TraceFormatInfo(AgentMessages.AMT_FolderCreated);

			msgHandler.Start();
			Tracer.TraceFormatInfo(AgentMessages.AMT_MessHandlerStart);

			// The stop flag is polled every 3 seconds, so a stop request can take up to that long
			// to be noticed.
			while (!IsStopRequested)
			{
				Thread.Sleep(3000);
			}

			Tracer.TraceFormatInfo(AgentMessages.AMT_ThreadStop);

			msgHandler.Stop();
			msgHandler.Join();
			Tracer.TraceFormatInfo(AgentMessages.AMT_MessHandlerStan);

			Tracer.TraceFormatInfo(AgentMessages.AMT_MainThreadStop);

			if (w.IsAlive)
			{
				w.Stop();
				Tracer.TraceFormatInfo(AgentMessages.AMT_WatcherStop);
			}
			w.Join();
			Tracer.TraceFormatInfo(AgentMessages.AMT_WatcherStan);

		}

		/// <summary>
		/// Each directory is deleted in its own try block, so failing to delete the messages
		/// directory does not keep the operation data from being deleted; failures are only traced.
		/// CreateSpecialFolders later creates the messages directory again.
		/// </summary>
		private void ClearLocalDataOnStart()
		{
            AgentConfigurator conf = AgentConfigurator.GetInstance();

			try
			{
				if (System.IO.Directory.Exists(conf.AgentLocalMessagesDirectory))
				{
					System.IO.Directory.Delete(conf.AgentLocalMessagesDirectory, true);
				}
			}
			catch (Exception e)
			{
                Tracer.TraceFormatInfo(AgentMessages.AMT_DelReport, conf.AgentLocalMessagesDirectory, e);
			}

			try
			{
				if (System.IO.Directory.Exists(conf.OperationDataPath))
				{
					System.IO.Directory.Delete(conf.OperationDataPath, true);
				}
			}
			catch (Exception e)
			{
                Tracer.TraceFormatInfo(AgentMessages.AMT_DelReport, conf.OperationDataPath, e);
			}
		}

		private void LoadAgentConfiguration()
		{
            AgentConfigurator configurator = AgentConfigurator.GetInstance();
			String configFilePath = configurator.AgentConfigPath;
            // A null result falls back to the default configuration, and the configuration in use
            // is saved in either case.
            AgentConfig config = configurator.LoadAgentConfig(configFilePath);
			if (config != null)
			{
				configurator.CurrentAgentConfig = config;
			}
			else
			{
				configurator.CurrentAgentConfig = configurator.GetDefaultAgentConfig();
			}
			configurator.SaveAgentConfig();
		}

		/// <summary>
		/// Creates the share, messages and repository directories when they are missing; any
		/// exception passes to ThreadImpl, which stops the agent.
		/// </summary>
		private void CreateSpecialFolders()
		{
            AgentConfigurator configurator = AgentConfigurator.GetInstance();
			if (!System.IO.Directory.Exists(configurator.AgentLocalSharePath))
			{
				Funcs.CreateDirectory(configurator.AgentLocalSharePath);
			}
			if (!System.IO.Directory.Exists(configurator.AgentLocalMessagesDirectory))
			{
				Funcs.CreateDirectory(configurator.AgentLocalMessagesDirectory);
			}
            if (!System.IO.Directory.Exists(configurator.AgentLocalRepository))
            {
				Funcs.CreateDirectory(configurator.AgentLocalRepository);
            }
		}

	}
}
