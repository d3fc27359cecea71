/*
 * Installs, starts and removes an agent service on a remote server. InstallAgent copies the agent
 * files through the server's ADMIN$ share, writes the agent's settings into the server's registry,
 * registers the service with advapi32 and starts it. RemoteFolder, RemotePath and BinaryPath all
 * derive from the same agentFolder, so the service's registered program path points at the copied
 * program. Uninstall runs in the reverse order: it stops the service, deletes the registration and
 * then deletes the files. The registry key is left in place.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace EllaVanLib.AgentsHelper
{
    /// <summary>
    /// Installs, upgrades, starts and removes the agent service on a server: copies the agent's
    /// files into the server's Windows folder through its ADMIN$ share, writes the agent's settings
    /// under its registry key there, and registers the service with the server's service control
    /// manager (advapi32).
    /// </summary>
    public class InstallAgentHelper
    {
        private readonly string server;
        private readonly string serviceName;
        private readonly string agentFolder;
        /// <summary>
        /// Paths on this machine. Only their file names are used on the server, and the first .exe
        /// among them becomes the service's program.
        /// </summary>
        private readonly string[] files;
        private readonly string eventLogName;
        private readonly int port;
        /// <summary>
        /// A subkey path under HKEY_LOCAL_MACHINE on the server, created by InstallAgent if it does
        /// not exist.
        /// </summary>
        private readonly string registryKey;

        /// <summary>Seconds to wait for the service to leave a pending state.</summary>
        public int WaitForPendingSet = 30;

        /// <summary>Seconds to keep retrying a file copy the server refuses (file in use).</summary>
        public int WaitForCopySet = 30;

        /// <summary>How the installed service starts.</summary>
        public ServiceStartMode StartMode = ServiceStartMode.Automatic;

        public InstallAgentHelper(string server, string serviceName, string agentFolder, string[] files, string eventLogName, int port, string registryKey)
        {
            this.server = server;
            this.serviceName = serviceName;
            // Only the last folder name is kept, e.g. "C:\Build\Agent\" trims to "C:\Build\Agent"
            // and gives "Agent". Without the trim, the trailing slash would make GetFileName
            // return an empty string, and the files would go straight into the Windows folder.
            this.agentFolder = Path.GetFileName(agentFolder.TrimEnd('\\', '/'));
            this.files = files;
            this.eventLogName = eventLogName;
            this.port = port;
            this.registryKey = registryKey;
        }

        private string RemoteFolder
        {
            // ADMIN$ is the server's Windows directory, so \\srv\ADMIN$\Agent is the same folder
            // as %SystemRoot%\Agent in BinaryPath.
            get { return string.Format(@"\\{0}\ADMIN$\{1}", server, agentFolder); }
        }

        private string RemotePath(string localFile)
        {
            return Path.Combine(RemoteFolder, Path.GetFileName(localFile));
        }

        /// <summary>The service's program as the server sees it: the first program of the files.</summary>
        private string BinaryPath
        {
            get
            {
                // The order of files decides which program is chosen. For files {"a.dll",
                // "Agent.EXE", "b.exe"} with folder "Agent", the result is
                // %SystemRoot%\Agent\Agent.EXE.
                foreach (string file in files)
                {
                    if (file.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        return @"%SystemRoot%\" + agentFolder + @"\" + Path.GetFileName(file);
                }
                // InstallAgent reaches this only while building the CreateService arguments, after
                // the files and registry values are already written.
                throw new InvalidOperationException("The agent files hold no program.");
            }
        }

        public bool IsServiceInstalled()
        {
            foreach (ServiceController sc in ServiceController.GetServices(server))
            {
                if (string.Equals(sc.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>True when every file on the server has the version of the file given here.</summary>
        public bool IsNewVersionInstalled(string[] localFiles)
        {
            foreach (string file in localFiles)
            {
                string remote = RemotePath(file);
                // A local file that is missing does not count against the version check. With no
                // local files present, the result is true.
                if (!File.Exists(file))
                    continue;
                if (!File.Exists(remote))
                    return false;
                // Both the file version and the byte length must match. Two files with no version
                // resource compare as equal versions, so their sizes decide.
                if (FileVersionInfo.GetVersionInfo(file).FileVersion != FileVersionInfo.GetVersionInfo(remote).FileVersion
                    || new FileInfo(file).Length != new FileInfo(remote).Length)
                    return false;
            }
            return true;
        }

        /// <summary>Copies the files, writes the settings, registers the service and starts it.</summary>
        public void InstallAgent()
        {
            // Does nothing if the folder already exists.
            Directory.CreateDirectory(RemoteFolder);
            foreach (string file in files)
            {
                // Local files that are missing are skipped without notice.
                if (File.Exists(file))
                    CopyWithRetry(file, RemotePath(file));
            }
            // Opening the registry of another machine requires its Remote Registry service to be
            // running.
            using (RegistryKey hive = RegistryKey.OpenRemoteBaseKey(RegistryHive.LocalMachine, server))
            using (RegistryKey key = hive.CreateSubKey(registryKey))
            {
                key.SetValue("Port", port, RegistryValueKind.DWord);
                key.SetValue("EventLogName", eventLogName);
                key.SetValue("EventLogSource", serviceName);
            }

            IntPtr scm = OpenSCManager(server, null, SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                // The service name also serves as the display name. Null account and password make
                // the service run as LocalSystem. If a service with this name already exists, the
                // call fails and a Win32Exception is raised, so reinstalling requires Uninstall
                // first.
                IntPtr service = CreateService(scm, serviceName, serviceName, SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS,
                    StartType(StartMode), SERVICE_ERROR_NORMAL, BinaryPath, null, IntPtr.Zero, null, null, null);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                // The handle is only needed to confirm that the service was created, so it is
                // closed right away.
                CloseServiceHandle(service);
            }
            finally
            {
                CloseServiceHandle(scm);
            }
            // Starts the service without waiting for it to reach Running.
            RunService(false);
        }

        /// <summary>Stops the service, removes it from the service control manager and deletes its files.</summary>
        public void Uninstall()
        {
            using (ServiceController sc = new ServiceController(serviceName, server))
            {
                // The service is stopped first so that its program file is not locked when the
                // files are deleted below.
                if (sc.Status != ServiceControllerStatus.Stopped)
                {
                    sc.Stop();
                    // If the service has not stopped within WaitForPendingSet seconds, a timeout
                    // exception ends the uninstall before the registration is deleted.
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(WaitForPendingSet));
                }
            }
            IntPtr scm = OpenSCManager(server, null, SC_MANAGER_ALL_ACCESS);
            if (scm == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                IntPtr service = OpenService(scm, serviceName, SERVICE_ALL_ACCESS);
                if (service == IntPtr.Zero)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                try
                {
                    // DeleteService only marks the service for deletion. The service control
                    // manager removes it once the service has stopped and all handles to it are
                    // closed.
                    if (!DeleteService(service))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(scm);
            }
            // Only the listed files are deleted; the agent folder itself stays on the server.
            foreach (string file in files)
            {
                string remote = RemotePath(file);
                if (File.Exists(remote))
                    File.Delete(remote);
            }
        }

        /// <summary>Starts the service unless it runs; with wait, until it runs.</summary>
        public void RunService(bool wait)
        {
            using (ServiceController sc = new ServiceController(serviceName, server))
            {
                // Start is skipped when the service is already Running or StartPending, so calling
                // this twice does not fail for those states.
                if (sc.Status != ServiceControllerStatus.Running && sc.Status != ServiceControllerStatus.StartPending)
                    sc.Start();
                if (wait)
                    sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(WaitForPendingSet));
            }
        }

        /// <summary>The state of the service on the server.</summary>
        public ServiceControllerStatus ServiceStatus
        {
            get
            {
                // Each read queries the server again, so the value is never cached.
                using (ServiceController sc = new ServiceController(serviceName, server))
                    return sc.Status;
            }
        }

        /// <summary>The state of the service, looked up in the list of the server's services.</summary>
        public ServiceControllerStatus GetServiceStatus()
        {
            foreach (ServiceController sc in ServiceController.GetServices(server))
            {
                if (string.Equals(sc.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase))
                    return sc.Status;
            }
            // Unlike ServiceStatus, a missing service here gives an InvalidOperationException that
            // names both the service and the server.
            throw new InvalidOperationException("Service " + serviceName + " is not installed on " + server + ".");
        }

        private void CopyWithRetry(string source, string destination)
        {
            // Only an IOException, such as a file in use, is retried, about once a second until
            // the deadline passes. With WaitForCopySet at 30 that is roughly 30 attempts, after
            // which the last IOException is rethrown. Other errors end the copy at once.
            DateTime until = DateTime.UtcNow.AddSeconds(WaitForCopySet);
            while (true)
            {
                try
                {
                    File.Copy(source, destination, true);
                    return;
                }
                catch (IOException)
                {
                    if (DateTime.UtcNow >= until)
                        throw;
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Maps to the Win32 start types: 2 auto start, 3 demand start, 4 disabled. Manual and any
        /// other mode become demand start.
        /// </summary>
        private static uint StartType(ServiceStartMode mode)
        {
            switch (mode)
            {
                case ServiceStartMode.Automatic:
                    return 2;
                case ServiceStartMode.Disabled:
                    return 4;
                default:
                    return 3;
            }
        }

        /// <summary>
        /// Full access rights to the service control manager and to a single service, as used by
        /// CreateService, OpenService and DeleteService.
        /// </summary>
        private const uint SC_MANAGER_ALL_ACCESS = 0xF003F;
        private const uint SERVICE_ALL_ACCESS = 0xF01FF;
        private const uint SERVICE_WIN32_OWN_PROCESS = 0x10;
        private const uint SERVICE_ERROR_NORMAL = 1;

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr CreateService(IntPtr scManager, string serviceName, string displayName, uint desiredAccess,
            uint serviceType, uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId,
            string dependencies, string serviceStartName, string password);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr scManager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DeleteService(IntPtr service);

        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool CloseServiceHandle(IntPtr handle);
    }
}
