/*
 * Holds a profile's audit settings in the newer form. Audited servers come from the EntryList
 * entries, and audited data kinds come from the Configuration.Audit report flags. SMTP, history
 * and repository settings sit alongside them. As a ConfigVersion converter, it builds itself from
 * a Version1.CTaskInfo by copying fields and mapping the old Mon_Info bits to report flags. Static
 * helpers answer whether a configuration needs registry or DNS collection. strError and lstError
 * are static and shared by all instances.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using System;

namespace SCMLib.TaskInfo.Version2
{
    public class CTaskInfo : SCMLib.ConfigVersion.IConverter
    {
        #region variables
        private bool configureAuditOnServers;
        public bool bTaskScheduled = true;
        public bool bSaveHistory = false;
        public bool bSaveToDB = true;
        public bool bUseAgents;
        public int iMonthsToSave;
        /// <summary>
        /// Starts with the defaults of the running edition; UpgradeConfigurationByMi clears these
        /// flags before refilling them.
        /// </summary>
        public Configuration Configuration = new Configuration( Globals.Edition );       
        public string profileName = "Current"; 

        public List<string> lstAdminAddrs = new List<string>();

        private List<BaseEntry> entryList = new List<BaseEntry>();
        private string m_strLocalSavePath = string.Empty;
        public string strDomainName;
        private int m_nSmtpPort;
        private string m_strSmtpServer = string.Empty;
        private string m_strSmtpUser;
        private string m_strSmtpUserName = string.Empty;
        private string m_strSmtpPass = string.Empty;
        private bool m_smtpAuth;
        private bool m_smtpUseSSL;
        private bool m_useSSLImplicit;
        private Impl.ThreadLimits threadLimits;
        private Impl.TimeLimits timeLimits;
        #endregion

        /// <summary>
        /// Globals.Edition is read here, so the default repository path reflects the edition
        /// current at construction.
        /// </summary>
        public CTaskInfo()
        {
            bSaveToDB = true;
            bTaskScheduled = true;
            m_nSmtpPort = 25;
            bSaveHistory = false;
            iMonthsToSave = 24;           
            strLocalSavePath = GetDefaultRepositoryPath( Globals.Edition );
            strDomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
            if (!string.IsNullOrEmpty(strDomainName))
            {
                strDomainName = strDomainName.ToLower();
                // Outside a domain, the SMTP server stays an empty string and the sender falls
                // back to a fixed default address instead of user@domain.
                m_strSmtpServer = strDomainName;
            }
            m_strSmtpUser = !string.IsNullOrEmpty(strDomainName) ? Environment.UserName + '@' + strDomainName : "audit_results@company.example";
        }
        
        public static string strError = "";
        public static List<string> lstError = new List<string>();
        
        public bool ConfigureAuditOnServers
        { 
            // Reports false whenever agents are off but keeps the stored value, so turning
            // bUseAgents back on restores the earlier choice.
            get { return this.bUseAgents ? this.configureAuditOnServers : false; }
            set { this.configureAuditOnServers = value; }
        }
        
        public string UnescapedProfileName
        {
            get { return UnenscapeProfileName( this.profileName ); }                        
        }

        public static string UnenscapeProfileName( string  profileName )
        {
            return Shared_Methods.ConvertEncodedManObjNameToNormal(profileName);
        }

        /// <summary>
        /// Gathers every entry's servers in entry order, duplicates included. An entry whose
        /// ServerList throws adds no servers. Instead, one Error with the local machine name and a
        /// message naming the entry's source and the exception goes into errorList, and the loop
        /// continues. errorList must therefore be non-null whenever an entry can fail.
        /// </summary>
        public List<string> GetServers(List<ServerSessions.Error> errorList)
        {
            List<string> retList = new List<string>();

            foreach( BaseEntry be in this.EntryList )
            {
                try
                {
                    retList.AddRange(be.ServerList);
                }
                catch (Exception ex)
                {
                    string sSource = null;
                    try
                    {
                        // Describing the source can fail too. The message is then formatted with a
                        // null source, so the original error is still recorded.
                        sSource = be.ObjectSource.ToStringEx();
                    }
                    catch { }
                    // The template takes the source as {0} and the exception message as {1}. The
                    // trace receives the whole exception.
                    string msg = SCMLib.Properties.Resources.ComputerSourceDiscoveryError;
                    errorList.Add(new ServerSessions.Error(ServerSessions.SeverityLevel.Error, Environment.MachineName,
                        string.Format(msg, sSource, ex.Message)));
                    Tracer.TraceFormatInfo(msg, sSource, ex);
                }
            }

            return retList;
        }
        
        public List<BaseEntry> EntryList
        {
            get { return entryList; }
            set { entryList = value; }
        }
        
        public string strLocalSavePath
        {
            get { return m_strLocalSavePath; }
            set { m_strLocalSavePath = value; }
        }

        private static string LegacyRepository
        {
            get { return Funcs.Combine(Funcs.GetProcessDirectory(), CommandTemplates.ahf()); }
        }

        /// <summary>
        /// The full edition uses the console's default repository; every other edition uses a
        /// folder under the SCMLib directory.
        /// </summary>
        public static string GetDefaultRepositoryPath( EditionType edition )
        {
            if( edition == EditionType.FullEdition )
                return Shared_Methods.GetConsoleDefaultRepositaryPath();
            else
                return Funcs.Combine(Funcs.GetSCMLibDirectory(), CommandTemplates.ahf());            
        }

        public bool IsRegistryNeed()
        { 
            return IsRegistryNeed( this.Configuration );
        }
        
        public static bool IsRegistryNeed(Configuration configuration)
        {
            // True when General, Hardware or Services data is audited, or when Audit combined with
            // Configuration.RegistryAudit evaluates as true.
            return configuration.Audit[ReportFlags.General] || configuration.Audit[ReportFlags.Hardware] || 
                configuration.Audit[ReportFlags.Services] || (configuration.Audit & Configuration.RegistryAudit);
        }

        public bool IsDNSNeed()
        { 
            return IsDNSNeed(this.Configuration);
        }
        
        public static bool IsDNSNeed(Configuration configuration)
        {
            // Either DNS report kind is enough.
            return configuration.Audit[ReportFlags.DNSConfiguration] || configuration.Audit[ReportFlags.DNSResource];
        }

        /// <summary>
        /// Writes these three settings to false in place on the given instance and leaves all other
        /// settings, agents and SMTP included, as they are.
        /// </summary>
        public static void ConvertStateInstanceToFree(CTaskInfo fullVersionInstance)
        {
            fullVersionInstance.bSaveToDB = false;
            fullVersionInstance.bSaveHistory = false;
            fullVersionInstance.ConfigureAuditOnServers = false;
        }

        public string SmtpServer
        {
            get { return m_strSmtpServer; }
            set { m_strSmtpServer = value; }
        }
        public int SmtpPort
        {
            get { return m_nSmtpPort; }
            set { m_nSmtpPort = value; }
        }
        public string SmtpUserFrom
        {
            get { return m_strSmtpUser; }
            set { m_strSmtpUser = value; }
        }

        public bool SmtpAuth
        {
            get { return m_smtpAuth; }
            set { m_smtpAuth = value; }
        }

        public bool SmtpUseSSL
        {
            get { return m_smtpUseSSL; }
            set { m_smtpUseSSL = value; }
        }

        public bool UseSSLImplicit
        {
            get { return m_useSSLImplicit; }
            set { m_useSSLImplicit = value; }
        }

        public string SmtpUserName
        {
            get { return m_strSmtpUserName; }
            set { m_strSmtpUserName = value; }
        }
        public string SmtpPass
        {
            get { return m_strSmtpPass; }
            set { m_strSmtpPass = value; }
        }
        /// <summary>
        /// SmtpPass holds the encrypted form that gets serialized. This property decrypts it on
        /// each read and is itself skipped by the XML serializer. A null or empty value passes
        /// through unchanged.
        /// </summary>
        [XmlIgnore]
        public string UnencryptedSmtpPass
        {
            get
            {
                if (!string.IsNullOrEmpty(m_strSmtpPass))
                    return EllaVanEncription.Decrypt(m_strSmtpPass);
                return m_strSmtpPass;
            }
        }
        public Impl.ThreadLimits ThreadLimits
        {
            get { return threadLimits; }
            set { threadLimits = value; }
        }
        public Impl.TimeLimits TimeLimits
        {
            get { return timeLimits; }
            set { timeLimits = value; }
        }

        #region IConverter Members

        /// <summary>
        /// Only Version1 profiles are accepted; ConvertFrom returns null for anything else.
        /// </summary>
        public System.Collections.Generic.ICollection<System.Type> CanConvertFrom()
        {
            return new List<Type>( new Type[] { typeof(Version1.CTaskInfo) } );
        }

        /// <summary>
        /// Builds a new instance with this type's defaults, then copies the Version1 values over
        /// it. Settings the old profile does not carry, such as thread and time limits, keep the
        /// values the constructor gave them.
        /// </summary>
        public object ConvertFrom(object config)
        {
            if( !(config is Version1.CTaskInfo) )
                return null;

            Version1.CTaskInfo config1 = (Version1.CTaskInfo)config;

            CTaskInfo fullVersionInstance = new CTaskInfo();

            fullVersionInstance.strLocalSavePath = config1.strLocalSavePath;
            fullVersionInstance.EntryList = new List<BaseEntry>();

            foreach( DiscoverySharedObject dso in config1.SharedObjectList )
            {
                try
                {
                    // Each shared object becomes a WindowsEntry. One that fails to convert is
                    // traced and left out, so the new list can be shorter than SharedObjectList.
                    BaseEntry be = new WindowsEntry(dso);
                    fullVersionInstance.EntryList.Add(be);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("", ex);
                }
            }

            fullVersionInstance.bSaveHistory = config1.bSaveHistory;
            fullVersionInstance.bSaveToDB = config1.bSaveToDB;
            fullVersionInstance.bTaskScheduled = config1.bTaskScheduled;
            // bUseAgents is copied first because ConfigureAuditOnServers matters only when agents
            // are on; without agents it is stored as false.
            fullVersionInstance.bUseAgents = config1.bUseAgents;
            if( fullVersionInstance.bUseAgents )
                fullVersionInstance.ConfigureAuditOnServers = config1.ConfigureAuditOnServers;
            else
                fullVersionInstance.ConfigureAuditOnServers = false;

            fullVersionInstance.iMonthsToSave = config1.iMonthsToSave;

            fullVersionInstance.lstAdminAddrs = new List<string>();

            foreach( string addr in config1.lstAdminAddrs )
                fullVersionInstance.lstAdminAddrs.Add( addr );

            // Replaces the edition defaults in Configuration.Audit with flags derived from the old
            // profile's Mon_Info bits.
            fullVersionInstance.UpgradeConfigurationByMi( config1 );

            fullVersionInstance.profileName = config1.profileName;
            fullVersionInstance.strDomainName = config1.strDomainName;
            fullVersionInstance.SmtpPort = config1.SmtpPort;
            fullVersionInstance.SmtpServer = config1.SmtpServer;
            fullVersionInstance.SmtpPass = config1.SmtpPass;
            fullVersionInstance.SmtpUserFrom = config1.SmtpUserFrom;
            fullVersionInstance.SmtpAuth = config1.SmtpAuth;
            fullVersionInstance.SmtpUserName = config1.SmtpUserName;
            fullVersionInstance.SmtpPass = config1.SmtpPass;
            fullVersionInstance.SmtpUseSSL = config1.SmtpUseSSL;
            fullVersionInstance.UseSSLImplicit = config1.UseSSLImplicit;
            
            return fullVersionInstance;
        }

        void UpgradeConfigurationByMi(Version1.CTaskInfo ti)
        {
            // Clearing first gives an old profile exactly the kinds it monitored, with none of the
            // edition's default flags left over.
            this.Configuration.Audit.Flags.Clear();
            this.Configuration.Audit[ReportFlags.General] = ti.IsMonInfo( Version1.Mon_Info.miGeneral );
            this.Configuration.Audit[ReportFlags.Hardware] = ti.IsMonInfo( Version1.Mon_Info.miHardware );
            this.Configuration.Audit[ReportFlags.LUG] = ti.IsMonInfo( Version1.Mon_Info.miLUG );
            this.Configuration.Audit[ReportFlags.ScheduledTasks] = ti.IsMonInfo( Version1.Mon_Info.miScheduledTasks );
            this.Configuration.Audit[ReportFlags.Services] = ti.IsMonInfo( Version1.Mon_Info.miDrivServ );
            this.Configuration.Audit[ReportFlags.Software] = ti.IsMonInfo( Version1.Mon_Info.miInsPr );
            
            // The single old registry bit expands to all six registry report flags. When that bit
            // is off, the six flags stay cleared from the first step.
            if( ti.IsMonInfo( Version1.Mon_Info.miRegistry ) )
                this.Configuration.Audit |= (AuditType)ReportFlags.RegistryGeneral | ReportFlags.RegistryPatches | ReportFlags.RegistryRemoteDesktop | ReportFlags.RegistrySecurity | 
                    ReportFlags.RegistryStartupAutorun | ReportFlags.RegistryWindowsFirewall;
            
            this.Configuration.Audit[ReportFlags.Startup] = ti.IsMonInfo( Version1.Mon_Info.miStartup );
            this.Configuration.Audit[ReportFlags.IIS] = ti.IsMonInfo( Version1.Mon_Info.miIIS );
        }

        #endregion
    }
}
