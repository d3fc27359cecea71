/*
 * Connects to the agent on a remote server and makes sure it is running, current and of an
 * acceptable edition, reinstalling it when it is not. ConnectAgent first makes sure the agent
 * service is running. If that fails, it reinstalls the agent once. It then opens a ClientSession
 * and checks it with VerifyAgent up to four times. After each failed check it reinstalls the agent
 * and replaces the session. The caller owns the returned session; on every failure path the
 * session is disposed before the exception is thrown.
 */
using SCMLib.Agent;
using SCMLib.Agent.Operations;
using System;
using System.IO;
using System.ServiceProcess;
using System.Threading;

internal sealed class AgentDeployer
{
    private string serverName;
    private SCMLib.DataSaver dataSaver;
    private SCMLib.TaskInfo.Version2.CTaskInfo taskInfo;
    /// <summary>
    /// Base timeout in seconds for service calls; starting the service uses 2× (240 s) and
    /// installing uses 7× (840 s).
    /// </summary>
    private uint timeoutSeconds = 120;
    /// <summary>
    /// Identifies this product server, the profile and the target server to the agent; it is filled
    /// once in the constructor and passed to every version query.
    /// </summary>
    private SCMLib.Agent.Operations.ClientInfo clientInfo = new SCMLib.Agent.Operations.ClientInfo();

    public AgentDeployer(string serverName, SCMLib.DataSaver dataSaver, SCMLib.TaskInfo.Version2.CTaskInfo taskInfo)
    {
        this.serverName = serverName;
        this.dataSaver = dataSaver;
        this.taskInfo = taskInfo;
        this.clientInfo.ProductServer = SCMLib.Funcs.GetServer();
        this.clientInfo.ManagedObject = taskInfo.profileName;
        this.clientInfo.TargetServer = serverName;
    }

    public ClientSession ConnectAgent()
    {
        try
        {
            this.EnsureAgentServiceRunning(this.serverName);
        }
        catch (Exception exception)
        {
            SCMLib.Tracer.TraceFormatInfo("Failed to checkservice of agent on {0}. Exception:{1}", new object[] { this.serverName, exception });
            try
            {
                // A missing or unstartable service gets one reinstall here; if that fails too, it
                // is only logged, and the verification loop below decides the outcome.
                this.ReinstallAgent(this.serverName, 7 * this.timeoutSeconds);
            }
            catch (Exception exception3)
            {
                SCMLib.Tracer.TraceFormatInfo("Failed to install agent on {0}. Exception:{1}", new object[] { this.serverName, exception3 });
            }
        }
        bool verified = false;
        // Each failed check triggers a reinstall. If the fourth check fails, the reinstall still
        // runs, and then the loop ends with verified still false.
        int maxAttempts = 4;
        ClientSession session = new ClientSession(this.serverName);
        for (int i = 1; i <= maxAttempts; i++)
        {
            try
            {
                this.VerifyAgent(session);
                verified = true;
            }
            catch
            {
                SCMLib.Tracer.TraceFormatInfo("On server [{0}], try [{1} / {2}]: Failed to update agent.", new object[] { this.serverName, i, maxAttempts });
                try
                {
                    this.ReinstallAgent(this.serverName, 7 * this.timeoutSeconds);
                    // The old session was opened against the previous agent install, so a fresh
                    // session is opened for the next check.
                    session = this.RecreateSession(session);
                }
                catch (Exception exception2)
                {
                    // A failed reinstall ends the whole connect at once, even if attempts remain.
                    SCMLib.Tracer.TraceFormatInfo("Failed to updateagent on {0}, both reinstalling and updating are failed. Exception:{1}", new object[] { this.serverName, exception2 });
                    session.Dispose();
                    throw new Exception(string.Format(SCMLib.Properties.Resources.FailedToUpdateAgentOn, this.serverName));
                }
                continue;
            }
            break;
        }
        if (!verified)
        {
            SCMLib.Tracer.TraceFormatInfo("On server [{0}], Failed to update agent.", new object[] { this.serverName });
            session.Dispose();
            throw new Exception(string.Format(SCMLib.Properties.Resources.FailedToUpdateAgentOn, this.serverName));
        }
        return session;
    }

    private void ReinstallAgent(string server, uint timeout)
    {
        SCMLib.Tracer.TraceFormatInfo("Reinstalling agent on {0}.", new object[] { server });
        SCMLib.Agent.AgentHelper.InstallAgent(SCMLib.Agent.AgentHelper.GetSetupPackageFile(), server, timeout, this.taskInfo.profileName);
        SCMLib.Tracer.TraceFormatInfo("Reinstalled agent on {0}, getting agent service status...", new object[] { server });
        this.EnsureAgentServiceRunning(server);
    }

    /// <summary>
    /// Throws FileNotFoundException when the service does not exist, so ConnectAgent treats a
    /// missing service like any other failure and reinstalls.
    /// </summary>
    private void EnsureAgentServiceRunning(string server)
    {
        if (!SCMLib.Agent.AgentHelper.CheckServiceExistence(server, this.timeoutSeconds))
        {
            SCMLib.Tracer.TraceFormatInfo("Agent service not found on {0}", new object[] { server });
            throw new FileNotFoundException();
        }
        ServiceControllerStatus status = SCMLib.Agent.AgentHelper.GetAgentServiceStatus(server, this.timeoutSeconds);
        try
        {
            // The start mode is set to Automatic on a best-effort basis; a failure is only logged
            // and does not stop the status check.
            SCMLib.Agent.AgentHelper.SetAgentServiceStartMode(server, ServiceStartMode.Automatic);
        }
        catch (Exception exception)
        {
            SCMLib.Tracer.TraceFormatInfo("Failed to set agent service start mode on server {0}, exception:{1}", new object[] { server, exception });
        }
        try
        {
            if (status != ServiceControllerStatus.Running)
            {
                SCMLib.Agent.AgentHelper.StartAgentService(server, 2 * this.timeoutSeconds);
                // After a start request, waits a fixed 60 seconds before the caller uses the
                // agent; a service that is already running skips both the start and the wait.
                Thread.Sleep(60000);
            }
        }
        catch (Exception exception2)
        {
            SCMLib.Tracer.TraceFormatInfo("Failed to start agent on server {0}, exception:{1}", new object[] { server, exception2 });
            throw;
        }
    }

    /// <summary>
    /// Throws when the agent's version differs from this library's file version, or when its
    /// edition is unknown or too low; otherwise returns normally.
    /// </summary>
    private void VerifyAgent(ClientSession session)
    {
        AgentHelper helper = new AgentHelper(session);
        string agentVersion = null;
        try
        {
            SCMLib.Tracer.TraceFormatInfo("On server [{0}]: Trying to check version of running agent.", new object[] { this.serverName });
            agentVersion = helper.GetAgentVersion(this.clientInfo);
        }
        catch (Exception exception)
        {
            SCMLib.Tracer.TraceFormatInfo("On server [{0}]: Failed to get agent version. Exception:{1}", new object[] { this.serverName, exception });
        }
        // The strings must match exactly. If the version query fails, agentVersion stays null and
        // always counts as a mismatch.
        if (agentVersion != SCMLib.Funcs.GetFileVersion().FileVersion)
        {
            if (agentVersion != null)
            {
                SCMLib.Tracer.TraceFormatInfo("On server [{0}], installed version of agent is not latest version ({1} vs {2}), try to update agent later...", new object[] { this.serverName, agentVersion, SCMLib.Funcs.GetFileVersion() });
            }
            else
            {
                SCMLib.Tracer.TraceFormatInfo("On server [{0}], installed version of agent is not latest version (No Version Info vs {1}), try to update agent later...", new object[] { this.serverName, SCMLib.Funcs.GetFileVersion() });
            }
            throw new Exception("Version check failed.");
        }
        SCMLib.EditionType agentEdition = SCMLib.EditionType.FullEdition;
        bool editionDetected = false;
        try
        {
            SCMLib.Tracer.TraceFormatInfo("On server [{0}], detecting ManagementServer version.", new object[] { this.serverName });
            agentEdition = helper.GetAgentEdition();
            SCMLib.Tracer.TraceFormatInfo("On server [{0}], agent edition is {1}.", new object[] { this.serverName, agentEdition });
            editionDetected = true;
        }
        catch (Exception exception2)
        {
            SCMLib.Tracer.TraceFormatInfo("On server [{0}], failed to detect agent version. Exception:{1}", new object[] { this.serverName, exception2 });
        }
        // Fails when the edition could not be read, or when the product is FullEdition and the
        // agent is LightEdition; every other pairing passes.
        if (!editionDetected || ((SCMLib.Globals.Edition == SCMLib.EditionType.FullEdition) && (agentEdition == SCMLib.EditionType.LightEdition)))
        {
            SCMLib.Tracer.TraceFormatInfo("On server [{0}], agent edition is {1}, while product edition is {2}...", new object[] { this.serverName, agentEdition, SCMLib.Globals.Edition });
            throw new Exception("Product edition check failed.");
        }
    }

    private ClientSession RecreateSession(ClientSession session)
    {
        try
        {
            session.Dispose();
        }
        catch
        {
        }
        // Only the server name is reused; a failure while disposing the old session is swallowed
        // so that a new one can still be opened.
        return new ClientSession(session.ServerName);
    }
}
