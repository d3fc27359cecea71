/*
 * Reports whether the IIS admin service is installed and running, and tries to create a web site
 * by launching a script through cmd.exe on a background thread that gets 30 seconds before it is
 * aborted. Failures are traced, and those in EnableAudit are also appended to the inherited
 * Warning text, one message per line.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using EllaVanLib.AgentsHelper;

/// <summary>
/// IIS checker
/// </summary>
internal sealed class IisInstallationChecker : SCMLib.IIS.IISChecker
{
	/// <summary>
	/// Whether the IIS admin service is installed and running
	/// </summary>
	///<returns>true/false</returns>
    public override bool IsIISInstalled()
    {
        Trace.TraceInformation("Checking IIS installed ...");
        // Any exception from the service lookup is traced, and the method then falls through to
        // return false, so callers never see it thrown.
        try
        {
            var iis = new ServiceHelper("IISADMIN", "Remote Procedure Call (RPC) Locator");
            if (iis.IsServiceInstalled())
            {
                // An installed service that is stopped or paused also yields false.
                return iis.ServiceStatus == ServiceControllerStatus.Running;
            }
            else
            {
                return false;
            }
        }
        catch (Exception e)
        {
            Trace.TraceError(e.ToString());
        }
        return false;
    }
	///<summary>
	/// Runs the IIS script in a background thread and waits for it up to 30 seconds
	///</summary>
    public override void EnableAudit()
    {
        Thread t = null;
        try
        {
            // The thread body catches every exception itself, so a failed launch is recorded in
            // Warning instead of escaping the thread.
            t = new Thread(new ThreadStart(delegate {
                try
                {
                    Trace.TraceInformation("Trying to enable IIS Checking ...");
                    System.Diagnostics.ProcessStartInfo start = new System.Diagnostics.ProcessStartInfo();
                    
                    start.Arguments = @"/c cscript.exe //B c:\windows\system32\iisweb.vbs /create c:\inetpub\wwwroot siteiis /d c:\inetpub\wwwroot /port 80";
                    start.CreateNoWindow = true;
                    start.ErrorDialog = false;
                    start.FileName = "cmd.exe";
                    start.UseShellExecute = true;
                    start.WindowStyle = ProcessWindowStyle.Hidden;
                    start.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    // The process handle is disposed at once and the script is not waited on, so
                    // the success trace below only means the command was started.
                    using (Process.Start(start)) { }

                    Trace.TraceInformation("IIS Checking has enabled!");
                }
                catch (ThreadAbortException)
                {
                    // Reached when the caller aborts the thread after its 30 second wait.
                    Trace.TraceError("IIS Checking has been canceled!");
                }
                catch (Exception e)
                {
                    Trace.TraceError("IIS Checking execution failed: " + e.ToString());
                    Warning += e.Message + Environment.NewLine;
                }
            }));
            t.IsBackground = true;
            t.Start();
            // The caller always blocks for the full 30 seconds, even if the thread finished at
            // once.
            Thread.Sleep(new TimeSpan(0, 0, 30));
            if (t.IsAlive)
            {
                t.Abort();
            }
        }
        catch (Exception e)
        {
            Trace.TraceError("IIS Checking execution failed: " + e.ToString());
            Warning += e.Message + Environment.NewLine;
        }
    }
}
