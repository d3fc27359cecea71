using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using SCMLib.Impl;
using SCMLib.AuditConfigurator;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;
using SCMLib.Agent.Operations;
using SCMLib.Properties;

namespace SCMLib.Agent
{
    /// <summary>
    /// Class that presents op-specific Agent's methods.
    /// </summary>
    /// <remarks>
    /// Threading: This class isn't thread-safe.
    /// Stacktracing scheme: let all errors go up the stack calling methods.
    /// </remarks>
    public class AgentHelper
    {
        public const string FreeSetupPackageName = "FreeAgentSetup.msi";
        public const string FullSetupPackageName = "FullAgentSetup.msi";

        public AgentHelper(ClientSession session)
        {
            m_session = session;
        }

        public AgentHelper(ClientSession session, UInt32 timeOut)
            : this(session)
        {
            m_defaultTimeOut = timeOut;
        }

        public UInt32 DefaultTimeOut
        {
            get { return m_defaultTimeOut; }
            set
            {
                if (value <= 300)
                {
                    m_defaultTimeOut = value;
                }
                else
                {
                    m_defaultTimeOut = 300;
                }
            }
        }

        private void ensureSessionOpened()
        {
            if (!(m_session.IsOpened))
            {
                m_session.Open();
            }
        }

        /// <summary>
        /// NOP doesn't do anything, but it ensures 2-way connectivity.
        /// </summary>
        public void Nop()
        {
            process<NoOperation, NotRequired, NotRequired>(null, m_defaultTimeOut);
        }

        public string GetAgentVersion(ClientInfo ci)
        {
            return process<VersionChecker, object, String>(ci, m_defaultTimeOut);
        }

        public EditionType GetAgentEdition()
        {
            return process<EditionChecker, object, EditionType>(null, m_defaultTimeOut);
        }

        public void SetTraceLevel(UInt32 traceLevel)
        {
            process<ChangingTraceLevel, UInt32, object>(traceLevel, m_defaultTimeOut);
        }

        /// <summary>
        /// Reinstall agent to remote computer via WMI.
        /// </summary>
        public static void InstallAgent(string msiPath, string serverName, uint timeOut, string moName)
        {
            var remoteInstaller = new RemoteAgentInstaller(moName);
            HangingMethodWrapper waiter = new HangingMethodWrapper(() => remoteInstaller.RemoteReInstall(msiPath, serverName), timeOut);
            try
            {
                waiter.Execute();
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Remote installer catched error '{0}'", e);
                throw new Exception(string.Format(Resources.STR_ERR_INSTALL_AGENT, serverName));
            }
        }
        
        public static void StartAgentService(string serverName, uint timeOut)
        {
            HangingMethodWrapper hmw = new HangingMethodWrapper(() =>
            {
                using (ServiceController sc = new ServiceController(Globals.AgentServiceName, serverName))
                if (sc.Status != ServiceControllerStatus.Running)
                {
                    try
                    {
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, (int) timeOut));
                    }
                    catch (Exception)
                    {
                        try
                        {
                            sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 0, (int) timeOut));
                            return;
                        }
                        catch (System.ServiceProcess.TimeoutException)
                        {
                        }
                        throw;
                    }
                }
            }, timeOut);
            hmw.Execute();
        }

        public static void StopAgentService(string serverName, uint timeOut)
        {
            HangingMethodWrapper hmw = new HangingMethodWrapper(() =>
                                                                    {
                                                                        using (ServiceController sc =
                                                                            new ServiceController(
                                                                                Globals.AgentServiceName, serverName))
                                                                        sc.Stop();
                                                                    }, timeOut);
            hmw.Execute();
        }

        public static ServiceControllerStatus GetAgentServiceStatus(string serverName, uint timeOut)
        {
            ServiceControllerStatus status = ServiceControllerStatus.Stopped;
            HangingMethodWrapper hmw = new HangingMethodWrapper(() =>
                {
                    using (ServiceController sc = new ServiceController(Globals.AgentServiceName, serverName))
                    status = sc.Status;
                }, timeOut);
            hmw.Execute();
            return status;
        }

        /// <summary>
        /// Changes start mode of agent service.
        /// </summary>
        /// <param name="serverName">hostname or ip address.</param>
        /// <param name="mode">mode to set.</param>
        public static void SetAgentServiceStartMode(string serverName, ServiceStartMode mode)
        {
            ManagementObject service = new ManagementObject(string.Format(@"\\{0}\root\cimv2", serverName),
                string.Format("Win32_Service.Name='{0}'", Globals.AgentServiceName), null);
            ManagementBaseObject p = service.GetMethodParameters("ChangeStartMode");
            p["StartMode"] = mode.ToString();
            service.InvokeMethod("ChangeStartMode", p, null);
        }

        /// <summary>
        /// Checks if service exists.
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="timeOut"></param>
        /// <returns>true if service does exist, else otherwise.</returns>
        public static bool CheckServiceExistence(string serverName, uint timeOut)
        {
            bool result = false;
            HangingMethodWrapper hmw = new HangingMethodWrapper(() =>
                {
                    ServiceController[] scCollection = ServiceController.GetServices(serverName);
                    foreach (ServiceController scTemp in scCollection)
                    {
                        if (string.Equals(scTemp.ServiceName, Globals.AgentServiceName, StringComparison.OrdinalIgnoreCase))
                        {
                            result = true;
                        }
                    }
                }, timeOut);
            hmw.Execute();
            return result;
        }

        /// <summary>
        /// Desides whether WMI v1.x is used. Raises excaption if it can't
        /// determine the fact.
        /// </summary>
        /// <returns></returns>
        public static bool IsW2kWMI(string serverName)
        {
            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            connOptions.Authentication = AuthenticationLevel.PacketPrivacy;
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", serverName), connOptions);
            ManagementClass class1 = new ManagementClass(scope, new ManagementPath("Win32_OperatingSystem"), null);
            ManagementObjectCollection curCollection = class1.GetInstances();
            string osVer = null;
            foreach (ManagementObject wmi1 in curCollection)
            {
                osVer = (string)wmi1.GetPropertyValue("Version");
            }
            if (!string.IsNullOrEmpty(osVer) && osVer.StartsWith("5.0")) // Win2000
            {
                return true;
            }
            return false;
        }

        public static bool DetectDotNetViaAdminShare(string serverName)
        {
            string path = Funcs.Combine(@"\\" + serverName, @"c$\windows\microsoft.net\framework");
            return System.IO.Directory.Exists(path);
        }

        public static bool DetectDotNetViaRegistry(string serverName)
        {
            // Open computer registry
            using (RegistryKey baseKey = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, serverName))
            using (RegistryKey k = baseKey.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v1.1.4322"))
            {
                // If installed, k won't be null, else it will be null.
                return (Object)k != null;
            }
        }

        public static bool DetectDotNetViaWMI(string serverName)
        {
            ManagementScope scope = new ManagementScope();
            scope.Path.Server = serverName;
            scope.Path.NamespacePath = @"root\cimv2";

            ConnectionOptions connOptions = new ConnectionOptions();
            connOptions.Impersonation = ImpersonationLevel.Impersonate;
            connOptions.Authentication = AuthenticationLevel.PacketPrivacy;
            connOptions.EnablePrivileges = true;
            scope.Options = connOptions;

            ManagementClass classClProduct = null;
            ManagementBaseObject qEnumProductAppIDsParam = null;
            try
            {
                classClProduct = new ManagementClass("win32_Product");
                classClProduct.Scope = scope;
                qEnumProductAppIDsParam = classClProduct.GetMethodParameters("EnumerateApplicationIdentifierProducts");
                qEnumProductAppIDsParam.SetPropertyValue("Context", @"Microsoft\.NETFramework");
                ManagementBaseObject qEnumProductAppIDsOut = classClProduct.InvokeMethod("EnumerateApplicationIdentifierProducts", qEnumProductAppIDsParam, null);
                string[] productAppIDs = (string[])qEnumProductAppIDsOut.Properties["ApplicationIdentifier"].Value;
                if (productAppIDs == null) 
                    return false;
                return Array.IndexOf(productAppIDs, "{8BE956B3-A0F0-460A-96DC-DB962E198E1E}") != -1;
            }
            finally
            {
                if (classClProduct != null)
                {
                    classClProduct.Dispose();
                }
                if (qEnumProductAppIDsParam != null)
                {
                    qEnumProductAppIDsParam.Dispose();
                }
            }
        }

        /// <summary>
        /// Gets OS version on the remote network node.
        /// </summary>
        /// <returns>OS version</returns>
        public System.OperatingSystem GetOs()
        {
            ensureSessionOpened();
            return process<OSChecker, object, System.OperatingSystem>(null, m_defaultTimeOut);
        }

        public string GetNetBiosName()
        {
            ensureSessionOpened();
            return process<ComputerName, object, string>(null, m_defaultTimeOut);
        }

        /// <summary>
        /// Creates storage for temporary files on the remote node.
        /// </summary>
        /// <returns></returns>
        public Guid CreatePersistentStorage()
        {
            return process<CreateStorage, object, Guid>(null, m_defaultTimeOut);
        }

        /// <summary>
        /// Removes specified storage from remote network node.
        /// </summary>
        /// <param name="storageId">storage to remove</param>
        public void RemovePersistentStorage(Guid storageId)
        {
            process<RemoveStorage, Guid, object>(storageId, 2 * m_defaultTimeOut);
        }

        /// <summary>
        /// Transfers files from the storage on the server with Agent installed.
        /// NOTE: This function responsibly calls ClientSession.Open
        /// </summary>
        /// <param name="filesDir">directory to place files.</param>
        /// <param name="sd">Special class tells about parameters. </param>
        /// <param name="timeOut">Abort operation if timeOut seconds passed since its start.</param>
        public void PullDataFromStorage(string filesDir, StorageData sd, uint timeOut)
        {
            ensureSessionOpened();
            processWithSession<PullingRemoteFile, StorageData, NotRequired>(sd, filesDir, timeOut);
        }

        /// <summary>
        /// Transfer files to the server with Agent installed. 
        /// NOTE: This function responsibly calls ClientSession.Open().
        /// </summary>
        /// <param name="filesDir">directory to retrieve files from.</param> 
        /// <param name="sd">Special class tells about parameters. </param>
        /// <param name="timeOut">Abort the operation if timeOut seconds passed since its start.</param>
        public void PushDataToStorage(string filesDir, StorageData sd, uint timeOut)
        {
            ensureSessionOpened();
            OperationThread<PushingRemoteFile, StorageData, NotRequired> pushData = new OperationThread<PushingRemoteFile, StorageData, NotRequired>(this, sd, timeOut);
            pushData.BeginOperation();
            m_session.PushData(pushData.GetOperationId(), filesDir, sd.RelativeDataPaths);
            pushData.Start();
            pushData.WaitForCompletion();
            IOperationResult res = pushData.GetResult();
            if (res.ResultStatus == ResultType.Failure)
            {
                Tracer.TraceFormatInfo("Can't push data onto the remote computer. Reason is: {0}", res.ResultExceptionString);
                throw new Exception(string.Format("Can't push data onto the remote computer. Reason is: {0}", res.ResultExceptionString));
            }
        }

        /// <summary>
        /// Tells Agent to collect data.
        /// </summary>
        /// <param name="ds">holds main client data. </param>
        /// <param name="ti">provides environment information. </param>
        /// <param name="translator">Contains caches which are used to speed up execution.</param>
        /// <param name="timeOut">Abort operation after this timeOut.</param>
        public void CollectSnapshot(DataSaver ds, TaskInfo.Version2.CTaskInfo ti, SidTranslator translator, int timeOut)
        {
            ensureSessionOpened();

            // Prepare task data.
            SnapshotTask st = new SnapshotTask();
            st.Conf = ti.Configuration;
            st.ConfigureAuditOnServers = ti.ConfigureAuditOnServers;
            st.ManagedObjectName = ti.profileName;
            st.CurrentSession = ds.Session;

            OmitReader omitReader = new OmitReader(OmitReader.OmitSettingsFile);
            st.OmitStoreList = omitReader.ReadOmitFile();

            st.AccountServers = translator.AccountServers;

            // Execute operation.
            OperationResult<ServerSession> res = process<SystemSnapshot, SnapshotTask, ServerSession>(st, (uint)timeOut, true);
            if (res.ResultStatus == ResultType.Failure)
            {
                throw new Exception(string.Empty, new Exception(res.ResultExceptionString));    // Nested, but satisfies stacktracing rules.
            }
            ds.Session = res.ReturnedValueInternal;
        }

        /// <summary>
        /// Tells Agent to collect events.
        /// </summary>
        /// <param name="ds">holds main client data. </param>
        /// <param name="leiList"></param>
        /// <param name="ti">provides environment information. </param>
        /// <param name="timeOut">Abort operation after this timeOut.</param>
        public void CollectEvents(DataSaver ds, List<LastEventInfo> leiList, TaskInfo.Version2.CTaskInfo ti, int timeOut)
        {
            ensureSessionOpened();
            
            EventTask et = new EventTask();
            et.CurrentSession = ds.Session;
            et.Conf = ti.Configuration;
            et.ManagedObjectName = ti.profileName;
            et.LastEventList = leiList;
            et.CheckAuditPolicies = !ti.ConfigureAuditOnServers;
            et.DcMode = (ds.Session.Node.ServerData.AccountDomainSid == ds.Session.Node.ServerData.PrimaryDomainSid);

            try
            {
                et.ReadBackupLogSettings();
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("EventTask.ReadBackupLogSetting threw error '{0}'", e);
            }

            // Execute operation.
            OperationResult<ServerSession> res = process<EventCollection, EventTask, ServerSession>(et, (uint)timeOut, true);
            if (res.ResultStatus == ResultType.Failure)
            {
                throw new Exception(string.Empty, new Exception(res.ResultExceptionString));    // Nested, but satisfies stacktracing rules.
            }
            ds.Session = res.ReturnedValueInternal;
        }

        /// <summary>
        /// Tells Agent to configure audit settings.
        /// </summary>
        /// <param name="ds">holds main client data. </param>
        /// <param name="auditSettings">audit settings.</param>
        /// <param name="logSettings">log settings</param>
        /// <param name="useGranularPolicies">Use of policies of Vista or above type.</param>
        /// <param name="dcMode">Is collecting server Domain Controller.</param>
        /// <param name="timeOut">Abort operation after this timeOut.</param>
        public void ConfigureAuditPoliciesAndLogs(DataSaver ds, ICollection<AuditState> auditSettings, ICollection<LogInfo> logSettings, bool useGranularPolicies, bool dcMode, int timeOut)
        {
            ensureSessionOpened();

            AuditSettingsTask ast = new AuditSettingsTask();
            ast.CurrentSession = ds.Session;
            ast.AuditSettings = new AuditCategoryMap();
            ast.AuditSettings.Map = new List<AuditState>(auditSettings);
            ast.Logs = new List<LogInfo>(logSettings);
            ast.UseGranularPolicies = useGranularPolicies;
            ast.DcMode = dcMode;

            // Execute operation.
            OperationResult<ServerSession> res = process<AuditSettings, AuditSettingsTask, ServerSession>(ast, (uint)timeOut, true);
            if (res.ResultStatus == ResultType.Failure)
            {
                throw new Exception(string.Empty, new Exception(res.ResultExceptionString));    // Nested, but satisfies stacktracing rules.
            }
            ds.Session = res.ReturnedValueInternal;
        }

        /// <summary>
        /// Ask the Agent to perform analysis of collected data.
        /// </summary>
        /// <param name="ds">holds main client data. </param>
        /// <param name="ti">provides environment information. </param>
        /// <param name="st">Contains caches which are used to speed up execution.</param>
        /// <param name="timeOut">Abort operation after this timeOut.</param>
        public void PerformAnalysis(DataSaver ds, TaskInfo.Version2.CTaskInfo ti, SidTranslator st, int timeOut)
        {
            ensureSessionOpened();

            AnalysisTask at = new AnalysisTask();
            at.CurrentSession = ds.Session;
            at.PreviousSession = ServerSessionHelper.GetPreviousSession(ds.SaveToDir, ds.Session);
            at.Conf = ti.Configuration;
            at.ManagedObjectName = ti.profileName;
            at.AccountServers = st.AccountServers;
            
            // Execute operation.
            OperationResult<ServerSession> res = process<DataAnalysis, AnalysisTask, ServerSession>(at, (uint)timeOut, true);
            if (res.ResultStatus == ResultType.Failure)
            {
                throw new Exception(string.Empty, new Exception(res.ResultExceptionString));    // Nested, but satisfies stacktracing rules.
            }
            ds.Session = res.ReturnedValueInternal;
        }

        public static string GetSetupPackageFile()
        {
            return GetSetupPackageFile(Globals.Edition);
        }

        public static string GetSetupPackageFile(EditionType ed)
        {
            switch (ed)
            {
                case EditionType.Free:
                    return Funcs.Combine(Funcs.GetProcessDirectory(), FreeSetupPackageName);
                default:
                    return Funcs.Combine(Funcs.GetProcessDirectory(), FullSetupPackageName);
            }
        }

        /// <summary>
        /// Generalized Agent's operation executor. Also checks that return value isn't null.
        /// </summary>
        /// <typeparam name="TOperation">type of operation to perform.</typeparam>
        /// <typeparam name="TParam">type of parameter</typeparam>
        /// <typeparam name="TResult">type of return value.</typeparam>
        /// <param name="parameter">parameter</param>
        /// <param name="timeout">maximum execution time</param>
        /// <returns>return value of operation</returns>
        private TResult process<TOperation, TParam, TResult>(TParam parameter, uint timeout)
        {
            ensureSessionOpened();
            AgentMessage om = new AgentMessage(m_session.SessionId);
            om.CommandType = Operation.GetStringFromType<TOperation>();
            om.Payload = parameter;
            m_session.SendMessage(om);
            AgentMessage im = m_session.ReceiveMessage(timeout);
            if (im.CommandStatus.Result != ResultType.Success)
            {
                throw new Exception(string.Format("Error occurred on the remote machine. It's '{0}'", im.CommandStatus.ResultExceptionString));
            }
            return im.GetPayload<TResult>();
        }

        /// <summary>
        /// Executes long operation. Waits for it finishes. Frees all resources by the operation.
        /// </summary>
        /// <typeparam name="TOperation">type of operation to perform.</typeparam>
        /// <typeparam name="TParam">type of parameter</typeparam>
        /// <typeparam name="TResult">result type.</typeparam>
        /// <param name="parameter">task parameter</param>
        /// <param name="timeout">task timeout</param>
        /// <param name="cleanup">flag defines whether resources release must be performed after operation</param>
        /// <returns>operation result</returns>
        private OperationResult<TResult> process<TOperation, TParam, TResult>(TParam parameter, uint timeout, bool cleanup) where TOperation: LongOperation<TParam, TResult>
        {
            OperationResult<TResult> o = default(OperationResult<TResult>);
            Guid operationId = startOperation<TOperation, TParam>(parameter);
            try
            {
                o = waitOperation<TOperation, TResult>(operationId, timeout);
            }
            finally
            {
                if (cleanup)
                {
                    try
                    {
                        //operationId may contain 0
                        process<CleaningOperationData, Guid, OperationResult>(operationId, 2 * m_defaultTimeOut);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("Can't clean the server side after operation with id({0}). Reason is '{1}'", operationId, e);
                    }
                }
            }
            return o;
        }

        /// <summary>
        /// Starts operation on the Agent.
        /// </summary>
        /// <typeparam name="TOperation">type of operation to perform.</typeparam>
        /// <typeparam name="TParam">type of operation parameter</typeparam>
        /// <param name="parameter">operation parameter</param>
        /// <returns>Long running operation's id.</returns>
        private Guid startOperation<TOperation, TParam>(TParam parameter)
        {
            ensureSessionOpened();
            Guid result;
            try
            {
                result = process<TOperation, TParam, Guid>(parameter, m_defaultTimeOut);
            }
            catch (Exception ex)
            {
                Tracer.TraceFormatInfo("Can't start operation {0} because '{1}'", typeof(TOperation), ex);
                if (ex is System.TimeoutException)
                {
                    throw ex;
                }
                throw new Exception(string.Empty, ex);
            }
            return result;
        }

        /// <summary>
        /// Waits operation's completion.
        /// </summary>
        /// <returns>operation result</returns>
        private OperationResult<TResult> waitOperation<TOperation, TResult>(Guid operationId, uint timeout)
        {
            OperationStatusType status;
            DateTime startTime = DateTime.UtcNow;
            do
            {
                try
                {
                    status = process<QueringOperationStatus, Guid, OperationStatusType>(operationId, m_defaultTimeOut);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Can't get operation's status (opid = {0}) because of the operation type {1} error \'{2}\'", operationId, typeof(TOperation), e);
                    throw;
                }
                
                if (status == OperationStatusType.Finished)
                {
                    OperationResult<TResult> or;
                    try
                    {
                        or = process<QueringOperationResult, Guid, OperationResult<TResult>>(operationId, m_defaultTimeOut);
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo("Can't get operation's result by id {0}. Operation type is {1} with the error \'{2}\'", operationId, typeof(TOperation), e);
                        throw;
                    }
                    return or;
                }
                Thread.Sleep(5000);
            }
            while (DateTime.UtcNow <= startTime.AddSeconds(timeout));

            try
            {
                process<AbortingOperation, Guid, Object>(operationId, m_defaultTimeOut);
            }
            catch (Exception e)
            {
                Tracer.TraceFormatInfo("Can't abort operation that consumes too long time. Opid={0}, operation type is {1}, error=\'{2}\'", operationId, typeof(TOperation), e);
            }

            Tracer.TraceFormatInfo("Operation having opid = {0} consumes too long time, so it was aborted", operationId);
            throw new System.TimeoutException();
        }

        /// <summary>
        /// Performs file transmitting.
        /// </summary>
        /// <typeparam name="TOperation">type of operation to perform.</typeparam>
        /// <typeparam name="TParam">type of input parameter.</typeparam>
        /// <typeparam name="TResult">type of result value.</typeparam>
        /// <param name="parameter">input parameter.</param>
        /// <param name="filesDir">directory name.</param>
        /// <param name="timeout">timeout.</param>
        /// <returns>Result of operation.</returns>
        private OperationResult<TResult> processWithSession<TOperation, TParam, TResult>(TParam parameter, string filesDir, uint timeout) where TOperation : LongOperation<TParam, TResult>
        {
            //Executes
            OperationResult<TResult> or = process<TOperation, TParam, TResult>(parameter, timeout, false);

            try
            {
                if (or.ResultStatus == ResultType.Success)
                {
                    //Takes files from agent's folder and slave process it
                    m_session.TakeOperationResult(or.OperationId, filesDir);
                }
                else
                {
                    Tracer.TraceFormatInfo("Operation {0} finished with error '{1}'", or.OperationId, or.ResultExceptionString);
                }
            }
            finally
            {
                //Frees agent's temp folder
                try
                {
                    //operationId may contain 0
                    process<CleaningOperationData, Guid, OperationResult>(or.OperationId, m_defaultTimeOut);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo("Can't clean the server side after operation with id({0}). Reason is '{1}'", or.OperationId, e);
                }
            }

            return or;
        }

        private UInt32 m_defaultTimeOut = 50; // Default timeout value if not specified
        private ClientSession m_session; // agent's client session.

        /// <summary>
        /// Waits for a long running operation asynchronously.
        /// </summary>
        private sealed class OperationThread<TOperation, TParam, TResult> : ThreadWrapper where TOperation : LongOperation<TParam, TResult>
        {
            public OperationThread(AgentHelper ah, TParam parameter, UInt32 timeout)
            {
                m_params = parameter;
                m_timeout = timeout;
                m_ah = ah;
            }

            /// <summary>
            /// Gets the id of the started operation.
            /// </summary>
            public Guid GetOperationId()
            {
                return m_operationId;
            }

            /// <summary>
            /// Gets thread result. For use after WaitForCompletion method.
            /// </summary>
            public OperationResult<TResult> GetResult()
            {
                return m_result;
            }

            public void BeginOperation()
            {
                m_operationId = m_ah.startOperation<TOperation, TParam>(m_params);
            }

            protected override void ThreadImpl()
            {
                // Wait our long running msg.
                try
                {
                    m_result = m_ah.waitOperation<TOperation, TResult>(m_operationId, m_timeout);
                }
                catch (Exception e)
                {
                    m_exception = e;
                }
            }

            /// <summary>
            /// Waits thread completion. Throws exception is the run ended with exception.
            /// </summary>
            public void WaitForCompletion()
            {
                Join();
                if (m_exception != null)
                    throw m_exception;
            }

            private TParam m_params;
            private UInt32 m_timeout;
            private AgentHelper m_ah;
            private Exception m_exception;
            private Guid m_operationId;
            private OperationResult<TResult> m_result;
        }
    }
}
