/*
 * Deploys and runs a management agent service on a remote server, waits for it to finish, and
 * collects its warning log. Run does everything in one pass. It builds the list of agent files
 * next to the running executable and hands them to an InstallAgentHelper. The helper installs the
 * service, or reinstalls it when the installed version is not new. Run then starts the service
 * with retries, polls until the service reports Stopped, and reads and deletes the output log
 * under the server's Data\Dump folder. Any failure makes Run return false with the reason in
 * Warning; success returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceProcess;
using System.Management;
using EllaVanLib;
using EllaVanLib.AgentsHelper;
using System.IO;
using System.Diagnostics;
using System.Threading;
using sessioninterfaces;

namespace SCMLib
{
    public class WMIAgent
    {
        public string server;
        public string pathDump;
        /// <summary>
        /// Receives the failure reason or the filtered agent log text from Run. It is not cleared
        /// at the start of Run, so an earlier value survives a successful run whose log is empty or
        /// absent.
        /// </summary>
        public string Warning;
        /// <summary>
        /// Number of start attempts in Run. With a 15-second pause after each failure except the
        /// last, 20 attempts can spend about 285 seconds sleeping before giving up.
        /// </summary>
        int pingCount = 20;
        /// <summary>
        /// Appended directly, with no separator, to the last string argument passed to
        /// InstallAgentHelper.
        /// </summary>
        string ti_profile = string.Empty;


        
        public WMIAgent(string server, string ti_profile)
        {
            this.server = server;
            this.ti_profile = ti_profile;
        }

        public bool Run()
        {
            bool success = false;
            try
            {
                // INSTALLING AGENT IF IT DOES NOT PRESENT
                //---------------------------------------
                string pathToBinaries = Process.GetCurrentProcess().MainModule.FileName;
                // Cuts the executable's full file name at the last backslash, leaving its
                // directory; for example, C:\App\tool.exe becomes C:\App.
                pathToBinaries = pathToBinaries.Remove(pathToBinaries.LastIndexOf(@"\"));
                string pathToAgent = pathToBinaries + @"\Agent";
                // Names of the files the helper receives; below they are resolved against the
                // executable's directory, not against the Agent subfolder.
                List<string> arrAgentFiles = new List<string>(new string[] {"ELLAVAN_MANAGEMENT_AGENT.exe",
                    "ELLAVAN_MANAGEMENT_AGENT_WMI.exe",
                    "ELLAVAN_MANAGEMENT_AGENT_WMI.exe.Config",
                    "ELLAVAN_MANAGEMENT_AGENT_WMI.ico",
                    "ELLAVAN_MANAGEMENT_AGENT_WMI_INSTALLER.exe",  // agent installer
                    "ELLAVAN_MANAGEMENT_AGENT_WMI_INSTALLER.exe.Config",
                    "ELLAVAN_MANAGEMENT_AGENT_WMI_INSTALLER.ico",
                   "logo.png",
                    "sm.png",
                    "SMv2.exe",
                    "SMv2.exe.Config"});

                string[] arAgentFilesToCopy = arrAgentFiles.ToArray();
                for (int i = 0; i < arAgentFilesToCopy.Length; i++)
                {
                    arAgentFilesToCopy[i] = System.IO.Path.Combine(pathToBinaries, arAgentFilesToCopy[i]);
                }
                
                // The helper gets the target server, the Agent folder path, the full paths of the
                // files above, and a string built from a fixed prefix plus ti_profile; the other
                // literals are passed as they stand.
                InstallAgentHelper installAgent = new InstallAgentHelper(
                    server,
                   "Agent.EventLogSourceName",
                    pathToAgent,
                    arAgentFilesToCopy,
                    "Agent.EventLogName",
                    12221,
                    @"Software\EllaVan\Auditor\SCM"+ti_profile
                    );
                installAgent.WaitForPendingSet = 10;
                installAgent.WaitForCopySet = 60;
                installAgent.StartMode = ServiceStartMode.Manual;

                try
                {
                    //  INSTALL AGENT
                    Trace.TraceInformation(@"{0}:...Agent...", server);
                    if (installAgent.IsServiceInstalled())
                    {
                        Trace.TraceInformation("{0}:...Agent IS installed...", server);
                        Thread.Sleep(5000);
                        Trace.TraceInformation("{0}:...Checking Installed agent version...", server);
                        // An installed agent is uninstalled and reinstalled only when the helper
                        // reports that the files in arAgentFilesToCopy are not the installed
                        // version; otherwise the existing install is kept as is.
                        if (!installAgent.IsNewVersionInstalled(arAgentFilesToCopy))
                        {
                            Trace.TraceInformation("{0}:...Installed Agent HAS OLD VERSION...TRYING UPGRADE...", server);
                            Thread.Sleep(5000);
                            installAgent.Uninstall();
                            Trace.TraceInformation("{0}:...Agent HAS OLD VERSION.... UNINSTALL WAS DONE...", server);
                            Thread.Sleep(5000);
                            installAgent.InstallAgent();
                            Trace.TraceInformation("{0}:...Agent HAS OLD VERSION.... INSTALL WAS DONE...", server);
                        }
                    }
                    else
                    {
                        Trace.TraceInformation("{0}:...Agent IS NOT installed...", server);
                        Thread.Sleep(5000);
                        Trace.TraceInformation("{0}:...TRYING TO INSTALL AND START...", server);
                        installAgent.InstallAgent();
                        Trace.TraceInformation("{0}:...Agent IS installed...", server);
                    }


                    Trace.TraceInformation(@"{0}:...Agent PING...", server);
                    Thread.Sleep(5000);
                    Trace.TraceInformation("{0}: Pinging...", server);
                    // Starting the service doubles as a reachability check. The first call that
                    // does not throw ends the loop, and a failure on the final attempt is rethrown
                    // to the catch below.
                    for (int i = 0; i < pingCount; i++)
                    {
                        try
                        {
                            installAgent.RunService(true);
                            // A success is traced only when it follows at least one failed
                            // attempt.
                            if (i > 0)
                                Trace.TraceInformation("{0}: Ping SUCCESS...", server);
                            break;
                        }
                        catch (Exception _ex)
                        {
                            Trace.TraceWarning("{0}: Ping {1}:{2}", server, i, _ex.Message);
                            if (i != pingCount - 1)
                            {
                                System.Threading.Thread.Sleep(15000);
                            }
                            else
                            {
                                throw _ex;
                            }
                        }
                    }

                    Trace.TraceInformation(@"{0}:...Agent End...", server);
                }
                catch (Exception ex)
                {
                    // Every install or start failure is wrapped in a new exception whose message
                    // names the server and appends the inner exception's message when there is
                    // one. The outer catch of Run then turns it into Warning.
                    Trace.TraceError(server + ": There are some problems with Agent: " + ex.ToString());

                    string strInnerMessage = "";
                    if (ex.InnerException != null && !string.IsNullOrEmpty(ex.InnerException.Message))
                        strInnerMessage = ex.InnerException.Message;

                    string strExceptionText = string.Format("Failed to initiate WMI connection with {0}.\r\n", server) + ex.Message + "\r\n" + strInnerMessage;
                    throw new Exception(strExceptionText, ex);
                }

                Trace.TraceInformation(@"Waiting for Agent to Wrap Up... " + server);
                // Up to three attempts are made to read the service status, and each failed read
                // waits three minutes before the next. Once a read succeeds, the loop polls every
                // three minutes with no upper bound until the status is Stopped, so Run blocks as
                // long as the agent keeps running.
                int restartAttemptCount = 3;
                for (int prc = 0; prc < restartAttemptCount; prc++)
                {
                    try
                    {
                        while (installAgent.ServiceStatus != ServiceControllerStatus.Stopped)
                        {
                            // This trace fires on each poll made during a retry attempt, never
                            // during the first attempt.
                            if (prc > 0)
                                Trace.TraceInformation("{0}: Service Stopped...", server);
                            Thread.Sleep(180000); // 3 min
                        }
                        break;
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceWarning("{0}: FAILED TO GET AGENT SERVICE STATUS:  {1}", server, prc + 1);
                        if (prc != restartAttemptCount - 1)
                        {
                            Thread.Sleep(180000); // 3 min
                        }
                        else
                        {
                            // On the last attempt the status is read through GetServiceStatus
                            // instead of the ServiceStatus property. Its break leaves the outer
                            // for loop, and a failure here is wrapped like the install failures
                            // above, ending Run with false.
                            Trace.TraceInformation("{0}: Status : {1}", server, ex.Message);
                            try
                            {

                                while (installAgent.GetServiceStatus() != ServiceControllerStatus.Stopped)
                                {
                                    Thread.Sleep(180000); // 3 min
                                }
                                break;
                            }
                            catch (Exception iex)
                            {
                                Trace.TraceError("{0}: I don't know how to tel you, but this service have some problems", server);
                                string strInnerMessage1 = "";
                                if (iex.InnerException != null && !string.IsNullOrEmpty(iex.InnerException.Message))
                                    strInnerMessage1 = iex.InnerException.Message;

                                string strText = string.Format("Failed to initiate WMI connection with {0}.\r\n", server) + iex.Message + "\r\n" + strInnerMessage1;
                                throw new Exception(strText, iex);
                            }
                        }
                    }
                }
                Trace.TraceInformation(@"Finishing. Agent End... " + server);


                // Log problems do not fail the run: an exception here replaces Warning with a
                // message, but success is still set to true.
                try
                {
                    // The log path is server\Data\Dump\Auditor.out, a relative path that File
                    // methods resolve against the process's current directory.
                    if (File.Exists(GetWarningPath()))
                    {
                        string log = File.ReadAllText(GetWarningPath());
                        // A file holding only whitespace leaves Warning untouched but is still
                        // deleted below.
                        if (!string.IsNullOrEmpty(log) && log.Trim().Length > 0)
                        {
                            Warning = string.Empty;
                            string[] logAllLines = File.ReadAllLines(GetWarningPath());
                            foreach (string logLine in logAllLines)
                            {
                                // Lines starting with "installutil Cannot" are dropped, and each
                                // kept line gets a newline appended.
                                if (!logLine.StartsWith("installutil Cannot"))
                                    Warning += logLine + Environment.NewLine;

                            }
                        }
                        File.Delete(GetWarningPath());
                    }
                }
                catch (Exception ex) { Warning = "Cannot process log file. " + ex.Message; }

                success = true;
            }
            catch (Exception ex)
            {
                // Any exception escaping the steps above lands here, so Run reports failure
                // through its return value and Warning rather than by throwing.
                Warning = server + ". wan't be queried. " + ex.Message;
                Trace.TraceInformation(Warning);
            }
            return success;
        }

        void CleanOldDumps()
        {
        }
        string GetFolderStr()
        {
            return @"Dump";
        }
        string GetCurrentSessionFolderStr()
        {
            // Yields server\Data\Dump; for server srv01 this is srv01\Data\Dump.
            return string.Format(@"{0}\{1}\{2}", server, "Data", GetFolderStr());
        }
        string GetDefaultOutputPath()
        {
            return @"Auditor.out";
        }
        string GetWarningPath()
        {
            string pathFolder = string.Format(@"{0}\{1}",
                          GetCurrentSessionFolderStr(),
                          GetDefaultOutputPath());
            return pathFolder;
        }
    }
}
