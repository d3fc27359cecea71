/*
 * Keeps one process-wide agent configuration and works out the agent's install, registry, share,
 * message and repository paths. Each path is built with Funcs.Combine from a system folder, an
 * environment variable or a server name, plus resolved segments and AgentName. Operation data,
 * persistent data and the config file all sit under AgentLocalRepository, so a registry override
 * moves them together. The configuration is only read and stored as copies through
 * CurrentAgentConfig, and assigning it also saves it as XML to AgentConfigPath. GetInstance
 * creates the single instance lazily, and its constructor seeds it with the default configuration.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace SCMLib.Agent
{
    public class AgentConfigurator
    {
        /// <summary>
        /// Shared configuration, handed out and stored only as clones, so callers work on copies
        /// rather than on this instance.
        /// </summary>
        AgentConfig config;

        /// <summary>
        /// Private, so instances come only from GetInstance; it starts from defaults and does not
        /// read the saved file.
        /// </summary>
        AgentConfigurator()
        {
            config = GetDefaultAgentConfig();
        }

        public const string MessagesFolderName = "Messages";
        public const string ConfigFolderName = "Config";
        public const string OperationDataFolderName = "OperationData";
        public const string PersistentDataFolderName = "PersistentData";
        public const string ConfigFileName = "AgentConfig.xml";
        public const string AuditDataFolderName = "AuditData";

        public const string VendorName = "EllaVan";

        /// <summary>
        /// Resolved once when the type loads, and used as the last segment of the install,
        /// registry, share and repository paths.
        /// </summary>
        public static readonly string AgentName = StringResolver.axq(1787389805);

        public const string LocalReposRegValueName = "LocalRepository";

        /// <summary>
        /// Environment variable naming a folder of this machine that stands for the Windows folders
        /// the agent's paths start from, where the host has none (Mono): under it, "SystemRoot"
        /// is the system folder, which this machine also offers to clients as its administrative
        /// share, and "ProgramData" the common application data. Unset, the Windows folders are used.
        /// </summary>
        public const string AgentRootVariable = "SCM_AGENT_ROOT";

        static string AgentRoot
        {
            get
            {
                string root = System.Environment.GetEnvironmentVariable(AgentRootVariable);
                return string.IsNullOrEmpty(root) ? null : root;
            }
        }

        /// <summary>
        /// True for the names a client gives this machine: localhost, "." and its own names.
        /// </summary>
        static bool IsThisMachine(string serverName)
        {
            return string.Equals(serverName, "localhost", StringComparison.OrdinalIgnoreCase)
                || serverName == "."
                || string.Equals(serverName, System.Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(serverName, System.Net.Dns.GetHostName(), StringComparison.OrdinalIgnoreCase);
        }

        static AgentConfigurator current = null;

        public static AgentConfigurator GetInstance()
        {
            if (current == null)
                current = new AgentConfigurator();
            return current;
        }

        public string AgentLocalInstallPath
        {
            get
            {
                return Funcs.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles), StringResolver.axq(1787385980), AgentName);
            }
        }


        public string AgentRegistryKey
        {
            get
            {
                return Funcs.Combine(StringResolver.axq(1787385954), StringResolver.axq(1787385980), AgentName);
            }
        }

        public string AgentLocalSharePath
        {
            get
            {
                string systemRoot = AgentRoot != null ? Funcs.Combine(AgentRoot, "SystemRoot") : System.Environment.GetEnvironmentVariable(StringResolver.axq(1787389839));
                return Funcs.Combine(systemRoot, StringResolver.axq(1787385980), AgentName);
            }
        }

        public string GetAgentRemoteSharePath(string serverName)
        {
            // Puts a resolved prefix before the server name, then adds the same trailing segments
            // and AgentName as the other agent paths. With the agent root set, this machine's share
            // is its local share folder.
            if (AgentRoot != null && IsThisMachine(serverName))
                return AgentLocalSharePath;
            return Funcs.Combine(StringResolver.axq(1787413120) + serverName, StringResolver.axq(1787389886), StringResolver.axq(1787385980), AgentName);
        }

        public string AgentLocalRepository
        {
            get
            {
                // The default repository under common application data, also passed to
                // Registry.GetValue, which returns it when the key exists but the value does not,
                // and null when the key is missing.
                string commonData = AgentRoot != null ? Funcs.Combine(AgentRoot, "ProgramData") : System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                string result = Funcs.Combine(commonData, StringResolver.axq(1787385980), AgentName);
                // Registry errors are swallowed, so the property still yields the default path.
                try
                {
                    string tmpstr = (string)Registry.GetValue(AgentRegistryKey, StringResolver.axq(1787389869), result);
                    if (tmpstr != null)
                        return tmpstr;
                }
               catch (Exception) { }
                
                return result;
            }
        }

        public string AgentLocalMessagesDirectory
        {
            get
            {
                return Funcs.Combine(AgentLocalSharePath,StringResolver.axq(1787389915));
            }
        }

        public string GetAgentRemoteMessagesDirectory(string serverName)
        {
            return Funcs.Combine(GetAgentRemoteSharePath(serverName), StringResolver.axq(1787389915));
        }

        public string OperationDataPath
        {
            get
            {
                return Funcs.Combine(AgentLocalRepository, StringResolver.axq(1787389896));
            }
        }


        public string PersistentDataPath
        {
            get
            {
                return Funcs.Combine(AgentLocalRepository, StringResolver.axq(1787389924));
            }
        }

        public AgentConfig CurrentAgentConfig
        {
            get
            {
                if (config == null)
                    return null;
                // Returns a copy, so changes made by callers do not reach the shared configuration
                // until they assign it back.
                return config.Clone();
            }

            set
            {
                if (value != null)
                {
                    // Stores a copy, then persists it; if saving fails, the in-memory value stays
                    // set.
                    config = value.Clone();
                    try
                    {
                        SaveAgentConfig();
                    }
                    catch (Exception e)
                    {
                        Tracer.TraceFormatInfo(StringResolver.axq(1787389715),e);
                    }
                }
                else
                {
                    // Null clears only the in-memory configuration and leaves the saved file as it
                    // was.
                    config = null;
                }
            }
        }

        public string AgentConfigPath
        {
            get
            {
                return Funcs.Combine(AgentLocalRepository,StringResolver.axq(1787389752), StringResolver.axq(1787389743));
            }
        }

        /// <summary>
        /// Returns null on any failure, so a missing file and an unreadable one look the same to
        /// callers.
        /// </summary>
        public AgentConfig LoadAgentConfig(string path)
        {
            AgentConfig result = null;
            try
            {
                result = Funcs.LoadFromXml<AgentConfig>(path);
            }
            catch(Exception)
            { }
            
            return result;
        }

        public AgentConfig LoadAgentConfig()
        {
            return LoadAgentConfig(AgentConfigPath);
        }

        public bool SaveAgentConfig(string path)
        {
            try
            {
                // Creates the parent folder first, so the first save on a fresh machine can write
                // the file.
                Funcs.CreateDirectory(Path.GetDirectoryName(path));
                // Writes a clone taken through CurrentAgentConfig rather than the field itself.
                Funcs.SaveToXml(CurrentAgentConfig, path);
            }
            catch(Exception e)
            {
                System.Diagnostics.Trace.TraceInformation(StringResolver.axq(1787389765) + e.ToString());
                // Failures are traced and reported through the return value instead of an
                // exception.
                return false;
            }
            return true;
        }

        public bool SaveAgentConfig()
        {
            return SaveAgentConfig(AgentConfigPath);
        }

        public AgentConfig GetDefaultAgentConfig()
        {
            // Uses field defaults only, so TraceLevel starts at 0.
            AgentConfig result = new AgentConfig();
            
            return result;
        }

    }
}
