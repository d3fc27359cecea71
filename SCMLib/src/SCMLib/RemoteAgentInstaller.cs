/*
 * Reinstalls an agent MSI on a remote Windows server over WMI. It finds the share that exposes the
 * server's Windows\Temp folder and copies the MSI into a random subfolder there. It then runs the
 * installer twice through a WMI method, first unmanaged and then managed. Each run starts a
 * WmiEventWatcher, checks the call's output values and polls the watcher until a completion code
 * arrives for the returned key. A failed run copies its installer log into a per-server folder
 * beside the running process, and deletion of the temporary folder is attempted in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using SCMLib.Properties;

namespace SCMLib
{
	public class RemoteAgentInstaller
    {
		/// <summary>
		/// Used only by SaveLogsToServer, as the subfolder name under the DotNetAgent log folder.
		/// </summary>
		readonly string moName = string.Empty;
		Dictionary<NamedIdKey, uint> statuses = new Dictionary<NamedIdKey, uint>();

		public RemoteAgentInstaller(string moName)
		{
			this.moName = moName;
		}

		public void RemoteReInstall(string localMsiPath, string server)
		{
			ManagementScope scope = GetScope(server);
			scope.Connect();

			// The random name gives each run its own folder under remoteagenttemp on the share.
			string guid = Path.GetRandomFileName();
			string agentShareDir = GetUNCShareDir(scope, @"Windows\Temp");
			// serverRoot is the share path itself, so temppath and tempShare end up as the same
			// UNC string, and the local file calls and the remote command line point at one
			// location.
			string serverRoot = agentShareDir;
			string temppath = Funcs.Combine(serverRoot, new string[] { "remoteagenttemp", guid });

			string tempShare = Funcs.Combine(agentShareDir, new string[] { "remoteagenttemp", guid });

			try
			{
				// Equal to installerMsiPath. SaveLogsToServer only uses its directory to find the
				// log files that were written next to the MSI.
				string localInstallerPath = Funcs.Combine(temppath, Path.GetFileName(localMsiPath));
				string installerMsiPath = Funcs.Combine(tempShare, Path.GetFileName(localMsiPath));
				string managedLogFilePath = Funcs.Combine(tempShare, Resources.AgentMsiManualLogName);
				string logFilePath = Funcs.Combine(tempShare, Resources.AgentMsiLogName);

				Tracer.TraceFormatInfo(Resources.STR_AGENT_COPY_MSI_TEMP, temppath);
				CopyMsiToShare(localMsiPath, temppath);

				Tracer.TraceFormatInfo(Resources.STR_AGENT_UNINSTALLING, server);
				// The unmanaged run is best effort. InstallerProductException, thrown by
				// ExecuteCommand for completion code 1605, is only traced. Any other failure saves
				// the log and still continues to the managed run.
				try
				{
					Tracer.TraceFormatInfo(Resources.STR_AGENT_UNINSTALLING_UNMANAGED, server);
					ExecuteCommand(scope, installerMsiPath, logFilePath, false);
				}
				catch (InstallerProductException)
				{
					Tracer.TraceFormatInfo(Resources.STR_AGENT_ALREADY_UNMANAGED, server);
				}
				catch (Exception ex)
				{
					SaveLogsToServer(server, localInstallerPath, false);
					Tracer.TraceFormatInfo(Resources.STR_AGENT_FAILED_UNINSTALL_UNMANAGED, server, ex);
				}

				// The managed run must succeed. On failure, its log is saved and the exception is
				// rethrown to the caller after the finally block has run.
				try
				{

					Tracer.TraceFormatInfo(Resources.STR_AGENT_UNINSTALLING_MANAGED, server);
					ExecuteCommand(scope, installerMsiPath, managedLogFilePath, true);
				}
				catch (Exception t)
				{
					SaveLogsToServer(server, localInstallerPath, true);
					throw t;
				}

			}
			finally
			{
				Tracer.TraceFormatInfo(Resources.STR_AGENT_CLEANING_TEMP, server);
				DeleteTempDir(temppath);
			}

		}

        /// <summary>
        /// Runs one installer pass and returns normally only when the completion code is 0 or -1;
        /// every other outcome throws. The managed flag becomes the text "1" or "0" for the command
        /// line.
        /// </summary>
        private void ExecuteCommand(ManagementScope scp, string installerMsiPath, string logFilePath, bool managed)
        {
            string managedFlag = managed == true ? "1" : "0";
            // The watcher is started before the WMI call, and WaitForProcess later reads its
            // snapshots for the key built from this call's output.
            WmiEventWatcher watcher = new WmiEventWatcher(scp);
            watcher.Start();
            watcher.WaitForCompletion();

            try
            {
                ManagementBaseObject outParams = InvokeWmiPrototypeMethod(scp, installerMsiPath, logFilePath, managedFlag);
                uint result = 0;
                // A missing value under STR_WMI_RESULTPID aborts the pass with an exception. The
                // value that is read is then checked by HandleWMIResult, where only 0 lets
                // execution continue.
                if (outParams.Properties[Resources.STR_WMI_RESULTPID] != null &&
                    outParams.Properties[Resources.STR_WMI_RESULTPID].Value != null)
                {
                    result = (uint)outParams.Properties[Resources.STR_WMI_RESULTPID].Value;
                    Tracer.TraceFormatInfo(Resources.STR_AGENT_GET_PROCESS_ID, result, scp.Path.Server);
                }
                else
                {
                    Tracer.TraceFormatInfo(Resources.STR_AGENT_GET_PROCESS_FAILED_ID, installerMsiPath);
                    throw new Exception(string.Format(Resources.STR_AGENT_GET_PROCESS_FAILED_ID, installerMsiPath));
                }

                HandleWMIResult(result);

                NamedIdKey notification = null;
                // The signer value and the notification name form the NamedIdKey that identifies
                // this process's completion entry in the watcher's snapshot.
                if (outParams.Properties[Resources.STR_WMI_RESULTSIGNER] != null &&
                    outParams.Properties[Resources.STR_WMI_RESULTSIGNER].Value != null)
                {
                    notification = new NamedIdKey((uint)outParams.Properties[Resources.STR_WMI_RESULTSIGNER].Value, Resources.STR_AGENT_WIN_PRC_NOTIFICATION);

                }
                else
                {
                    Tracer.TraceFormatInfo(Resources.STR_AGENT_GET_WIN_PRC_NOTIFICATION_SIGNER_FAILED, scp.Path.Server);
                    throw new Exception(string.Format(Resources.STR_AGENT_GET_WIN_PRC_NOTIFICATION_SIGNER_FAILED, scp.Path.Server));
                }

                Tracer.TraceFormatInfo(Resources.STR_AGENT_WIN_PRC_SUCCESS, notification.GetId(), scp.Path.Server);
                int notificationCode = WaitForProcess(watcher, notification);

                // Codes 0 and -1 are traced and accepted, with -1 reported as a timeout. Code 1605
                // raises InstallerProductException, which RemoteReInstall tolerates for the
                // unmanaged run. Any other code raises a plain Exception.
                int a = notificationCode;
                switch (a)
                {
                    case 0:
                        Tracer.TraceFormatInfo(Resources.STR_AGENT_WIN_PRC_NOTIFICATION_RECIVE_SUCCESS, notification.GetId(), notificationCode, scp.Path.Server);
                        break;
                    case -1:
                        Tracer.TraceFormatInfo(Resources.STR_AGENT_WIN_PRC_NOTIFICATION_RECIVE_SUCCESS, notification.GetId(), Resources.STR_AGENT_WIN_PRC_NOTIFICATION_TIME_OUT, scp.Path.Server);
                        break;
                    case 1605:
                        throw new InstallerProductException(String.Format(Resources.STR_AGENT_WIN_PRC_NOTIFICATION_RECIVE_SUCCESS, notification.GetId(), notificationCode, scp.Path.Server));
                    default:
                        throw new Exception(string.Format(Resources.STR_AGENT_WIN_PRC_NOTIFICATION_RECIVE_SUCCESS, notification.GetId(), notificationCode, scp.Path.Server));
                }
            }
            finally
            {
                // The watcher is stopped on success and on every exception path, as long as it is
                // still alive.
                Tracer.TraceFormatInfo(Resources.STR_AGENT_STOP_WATCHING, scp.Path.Server);
                if (watcher.IsAlive)
                    watcher.Stop();
            }
        }

		/// <summary>
		/// Maps the WMI method's return value to an exception type. Codes 2 and 3 both become
		/// UnauthorizedAccessException, 8 a formatted message, 9 FileNotFoundException and 21
		/// ArgumentException. Any other nonzero value becomes an Exception whose message is the
		/// number itself, so 5 gives the message "5".
		/// </summary>
		private void HandleWMIResult(uint result)
		{
			switch (result)
			{
				case 0:
					//We're cool
					return;
				case 2:
				case 3:
					throw new UnauthorizedAccessException();
				case 8:
					throw new Exception(string.Format(Resources.STR_AGENT_WMI_ELEVATION_PATH_NOT_FOUND, result.ToString()));
				case 9:
					throw new FileNotFoundException();
				case 21:
					throw new ArgumentException();
				default:
					throw new Exception(result.ToString());
			}
		}

		//2 --- waits for the remote mgserver - agent process to finish
		private int WaitForProcess(WmiEventWatcher ses, NamedIdKey notification)
		{
			// Polls once a second and has no other exit, so this call blocks until the watcher's
			// snapshot holds an entry for the key. The -1 start value is overwritten by
			// TryGetValue.
			while (true)
			{
				WmiEventWatcher sesinfo = ses;

				int result = -1;
				if (sesinfo.TakeSnapshot().TryGetValue(notification, out result))
				{
					return result;
				}
				Thread.Sleep(1000);
			}

		}

		/// <summary>
		/// Fills STR_AGENT_WMI_PROCESS_CREATE_COMMAND with {0} as the managed flag, {1} as the MSI
		/// path and {2} as the log path. It then invokes STR_AGENT_WMI_STARTPROCESS on the class
		/// found at AgentMsiExecManagementPath in the given scope.
		/// </summary>
		private ManagementBaseObject InvokeWmiPrototypeMethod(ManagementScope scp, string installerMsiPath, string logFilePath, string managedFlag)
		{
			Tracer.TraceFormatInfo(Resources.STR_AGENT_EXECUTING_WMI, scp.Path.Server);
			ManagementPath managedEventPath = new ManagementPath(Resources.AgentMsiExecManagementPath);
			ManagementClass managedEvent = new ManagementClass(scp, managedEventPath, null);

			ManagementBaseObject inParams = managedEvent.GetMethodParameters(Resources.STR_AGENT_WMI_STARTPROCESS);

			string argLine = string.Format(Resources.STR_AGENT_WMI_PROCESS_CREATE_COMMAND, managedFlag, installerMsiPath, logFilePath);

			inParams[Resources.STR_WMI_PARAM_COMMANDLINE] = argLine;
			// Invoke the method on the ManagementClass object

			ManagementBaseObject outParams = managedEvent.InvokeMethod(Resources.STR_AGENT_WMI_STARTPROCESS, inParams, null);

			return outParams;
		}

		// 1-Copy Installer MSI file to directory that will be shared
        private void CopyMsiToShare ( string fullInstallerPath , string directoryShareNetPath )
        {
            string installerNetPath = directoryShareNetPath;
            // The temp folder is created on demand, and the copy overwrites any file of the same
            // name already there.
            if (!Directory.Exists(installerNetPath))
                Directory.CreateDirectory(directoryShareNetPath);

            File.Copy(fullInstallerPath, Funcs.Combine(directoryShareNetPath, Path.GetFileName(fullInstallerPath)) , true);
        }

		/// <summary>
		/// Builds but does not connect a scope for root\cimv2 on the named server, with
		/// impersonation, enabled privileges and packet-privacy authentication. RemoteReInstall
		/// calls Connect afterwards.
		/// </summary>
		private ManagementScope GetScope(string serverName)
		{
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", serverName), null);
			ConnectionOptions opts = new ConnectionOptions();
			opts.Impersonation = ImpersonationLevel.Impersonate;
			opts.EnablePrivileges = true;
			opts.Authentication = AuthenticationLevel.PacketPrivacy;

			scope.Options = opts;
			return scope;

		}

		private string GetUNCShareDir(ManagementScope scp, string path)
		{
			// Backslashes are doubled for the WQL string literal, and the leading % matches any
			// drive prefix. For example, "Windows\Temp" becomes LIKE '%Windows\\Temp'.
			string questr = string.Format("Select Name from Win32_Share Where Path LIKE '%{0}'", path.Replace(@"\", @"\\"));
			ObjectQuery query = new ObjectQuery(questr);
			ManagementObjectSearcher s = new ManagementObjectSearcher(scp, query);

            // Only the first matching share is used. A share named X on server S yields \\S\X.
            foreach ( ManagementObject item in s.Get() )
            {
                string sharename = ( string ) item.Properties[ Resources.STR_AGENT_WMI_SHARE ].Value;
                return @"\\" + scp.Path.Server + @"\" + sharename;
            }

			// RemoteReInstall calls this before its try block, so when no share matches, the
			// exception leaves the method without any temp folder cleanup.
			throw new IndexOutOfRangeException(string.Format(Resources.STR_AGENT_GET_UNC_EXCEPTION, path, scp.Path.Server));
		}

		//4 + 5 - when done delete the directory and everything in it
		private void DeleteTempDir(string directorypath)
		{
			try
			{
				// The recursive delete removes the copied MSI and the logs together. Failures are
				// only traced, so an exception from the install steps is not replaced by one from
				// cleanup.
				Directory.Delete(directorypath, true);
				Tracer.TraceFormatInfo(Resources.STR_AGENT_EXECUTING_WMI, directorypath);
			}
			catch (Exception exc)
			{
				Tracer.TraceFormatInfo(Resources.STR_AGENT_DELETING_TEMP_DIR_FAILED, directorypath, exc);
			}
		}

		//Here we take the log file of current client processourd_file into the installtion folder of server
		private void SaveLogsToServer(string server , string tempLogFilePath , bool managed) 
		{
			// For example, with a temp file path of \\S\X\remoteagenttemp\abc\agent.msi, the log
			// is read from \\S\X\remoteagenttemp\abc using the managed or unmanaged log name.
			string fileDir = Path.GetDirectoryName(tempLogFilePath); 
			string logFilePath = Funcs.Combine( fileDir , managed == true ? Resources.AgentMsiManualLogName : Resources.AgentMsiLogName );

            string logFile = logFilePath;
            Tracer.TraceFormatInfo(Resources.STR_AGENT_GET_LOG_FILE, logFile);

			try
			{
				if (File.Exists(logFile))
				{
                    string prefix = Funcs.GetProcessDirectory();

                    // Without a process directory there is nowhere to copy to, so the log is left
                    // in place and only a trace is written.
                    if (string.IsNullOrEmpty(prefix))
                    {
                        Tracer.TraceFormatInfo(Resources.STR_AGENT_GET_LOG_FILE_DIRECTORY);
                        return;
                    }

                    string serverSpecificPath = Funcs.Combine(prefix, new string[] { Resources.DotNetAgent, moName });

                    if (!Directory.Exists(serverSpecificPath))
                        Directory.CreateDirectory(serverSpecificPath);

                    // The output name is built from the server name and the original log file
                    // name, so logs from different servers do not overwrite each other in the
                    // moName folder.
                    string fullOutputLogPath = Funcs.Combine(serverSpecificPath, string.Format(Resources.STR_AGENT_NEW_LOG_FILE, server, Path.GetFileName( logFile )));

                    File.Copy(logFile, fullOutputLogPath, true);
				}
				else
					Tracer.TraceFormatInfo(Resources.STR_AGENT_LOG_FILE_NOT_FOUND, logFile);
			}
			catch (Exception ex)
			{
                Tracer.TraceFormatInfo(Resources.STR_AGENT_GET_LOG_FILE_ERROR, ex.ToString());
			}
		}
	}
}
