/*
 * Holds a Version1 task profile: the enabled Mon_Info flags, scheduling and history retention,
 * agent and database options, SMTP mail settings, the dump storage path and the shared objects
 * (servers) to scan. The object is XML-serialized; members marked XmlIgnore, the static fields and
 * the getter-less ServerList stay out of the XML. The Is* helpers test the flag set mi to decide
 * which kinds of access a run needs. ConvertFrom builds a Version1 profile from a Version0 one,
 * filling every field that is not copied with the constructor's defaults.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using sessioninterfaces;
using sessioninterfaces.ComputerCollectionTypes;
using EllaVanLib;
using EllaVanLib.Collection;
using SCMLib.ConfigVersion;

namespace SCMLib.TaskInfo.Version1
{

    /// <summary>
    /// ISMTPSettings is met by the SMTP properties in the region below, and IConverter by
    /// CanConvertFrom and ConvertFrom.
    /// </summary>
    public class CTaskInfo : ISMTPSettings, IConverter
    {
        #region Properties

        //--------------- Profile ---------------//
        public Mon_Info mi = Mon_Info.miGeneral | 
            Mon_Info.miInsPr | 
            Mon_Info.miDrivServ |
            Mon_Info.miHardware |
            Mon_Info.miLUG |
            Mon_Info.miScheduledTasks;


        /// <summary>
        /// A flag that is set both here and in mi makes IsReportMon return false for it. The field
        /// starts with no flags set.
        /// </summary>
        public Mon_Info mi_changes;

        public bool bMinimizeNetworkTraffic = true;
        //по умолчанию устанавливаем флаг  false предотвращаем пропадани атрибутов при отсутствии гп у целевых серверов
        public bool ConfigureAuditOnServers;
        public bool bTaskScheduled;
        public string strDomainName;
        //--------------- eMail ---------------//

        public bool bUseAgents;

        /// <summary>
        /// Each constructor creates this list, and ConvertFrom fills a new list of its own, so a
        /// converted profile does not share this list with its source.
        /// </summary>
        public List<string> lstAdminAddrs;
        public bool bSaveHistory;
        public bool bTopmost;

        public int iMonthsToSave;
        /// <summary>
        /// These backing fields are serialized through the public SMTP properties below; the
        /// XmlElement attributes on three of those properties keep the element names equal to these
        /// field names.
        /// </summary>
        private string strSmtpServer;
        private int nSmtpPort;
        private string strSmtpUser;

        private string strSmtpUserName = string.Empty;
        private string strSmtpPass = string.Empty;
        private bool smtpAuth;
        private bool smtpUseSSL;
        private bool useSSLImplicit;

        //--------------- Database ---------------//	
        /// <summary>
        /// Производится-ли работа в локальной БД, или же в SCM Технологии (SCMT)
        /// </summary>
        public bool bSaveToDB;

        private bool isFullVersion;

        //Для информирования о произошедших изменениях необходимо для сохранения изменений
        [XmlIgnore] public bool upgrade;

        /// <summary>
        /// Used as the last path segment in PathManagedObjectServers.
        /// </summary>
        public string profileName = Resources.ProfileDefaultFileName;

        /// <summary>
        /// Список общих папок
        /// </summary>
        private List<DiscoverySharedObject> _sharedObjectList = new List<DiscoverySharedObject>();

        public List<DiscoverySharedObject> SharedObjectList
        {
            get { return _sharedObjectList; }
            set { _sharedObjectList = value; }
        }

        /// <summary>
        /// Путь директории дампов для записи
        /// </summary>
        private string _strLocalSavePath = string.Empty;
        public string strLocalSavePath
        {
          get {return _strLocalSavePath;}
          set{_strLocalSavePath = value; }
        }
	
        private string changesFileDate = string.Empty;
        public string strChangesFileDate
        {
                get { return changesFileDate; }
                set { changesFileDate = value; }
        }

        /// <summary>
        /// ConvertFrom assigns this field directly from the Version0 profile.
        /// </summary>
        public EllaVanLib.Collection.SerializableDictionary<string, bool> _ProviderFailure = new SerializableDictionary<string, bool>();

        public bool IsFullVersion
        {
            get { return isFullVersion; }
            set { isFullVersion = value; }
        }

        /// <summary>
        /// Builds the path under the common application data folder, and falls back to the storage
        /// path Shared_Methods returns for "Data" if that step throws.
        /// </summary>
        public static string GetDefaultRepositoryPath()
        {
            string lsRepositoryPath = string.Empty;
            try
            {
                lsRepositoryPath = System.IO.Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), Resources.ManagedObjectPropertiesFolder );
            }
            catch
            {
                lsRepositoryPath = Shared_Methods.GetConfigurationStoragePath( "Data" );
            }
            return lsRepositoryPath;
        }

        /// <summary>
        /// The getter has a side effect: it creates the directory when it is missing. If
        /// strLocalSavePath does not contain the changes name, the result is
        /// strLocalSavePath/changesName/profileName. If it does contain it, even as a substring
        /// anywhere, strLocalSavePath is returned unchanged.
        /// </summary>
        [XmlIgnore] public string PathManagedObjectServers
        {
          get
          {
              string sPath = string.Empty;

              if( !strLocalSavePath.Contains( Funcs.GetChangesName( Globals.Edition ) ) )
                  sPath = Path.Combine( Path.Combine( strLocalSavePath, Funcs.GetChangesName( Globals.Edition ) ), profileName );
              else
                  sPath = strLocalSavePath;
              if( !Directory.Exists( sPath ) )
                  Directory.CreateDirectory( sPath );

              return sPath;
          }
        }

        /// <summary>
        /// Write-only. Replaces SharedObjectList with a new list that has one entry per name, in
        /// order, with duplicates kept. Each name is trimmed, and every entry uses platform entry 4
        /// of the default collection. A null list throws in the foreach.
        /// </summary>
        [XmlIgnore]
        public List<string> ServerList
        {
            set
            {
                _sharedObjectList = new List<DiscoverySharedObject>();
                foreach( string s in value )
                {
                    ComputerNameSource source = new ComputerNameSource( s.Trim() );
                    Platform platform = PlatformCollection.DefaulCollection[4];
                    DiscoverySharedObject discObj = new DiscoverySharedObject( platform, source );
                    _sharedObjectList.Add( discObj );
                }
            }
        }

        #endregion

        #region Construct

        /// <summary>
        /// Список серверов, которые были указаны в строке запуска "agent.exe" при создании managed объекта.
        /// нужно для того чтоб вернуть такие сервера при функции GetServerList, несмотря на то
        /// что они и не помещены в профайл при сериализации, за ненадобностью.
        /// </summary>
        [XmlIgnore]
        public List<string> backupListServers = new List<string>();

        /// <summary>
        /// These are static, so every CTaskInfo instance shares them and XmlSerializer does not
        /// write them.
        /// </summary>
        public static string strError = string.Empty;
        public static List<string> lstError = new List<string>();

        /// <summary>
        /// The domain comes from USERDNSDOMAIN, lowercased, and also serves as the SMTP server, so
        /// the server is null when the variable is unset. The from address is the user name, '@'
        /// and the domain, or just "@" when there is no domain.
        /// </summary>
        public CTaskInfo()
        {
            lstAdminAddrs = new List<string>();

            bSaveToDB = true;
            bTaskScheduled = true;

            nSmtpPort = 25;
            bSaveHistory = false;
            iMonthsToSave = 24;

            // GetDefaultRepositoryPath already catches failures of its first step; this catch
            // covers a failure of its fallback.
            try
            {
                this.strLocalSavePath = GetDefaultRepositoryPath();
            }
            catch
            {
                this.strLocalSavePath = string.Empty;
                this.strLocalSavePath = Shared_Methods.GetConfigurationStoragePath( "Data" );
            }
            strDomainName = Environment.GetEnvironmentVariable( "USERDNSDOMAIN" );
            if( !String.IsNullOrEmpty( strDomainName ) )
            {
                strDomainName = strDomainName.ToLower();
            }
            strSmtpServer = strDomainName;

            if( !String.IsNullOrEmpty( strDomainName ) )
                strSmtpUser = Environment.UserName + "@" + strDomainName;
            else
                strSmtpUser = "@";
        }

        /// <summary>
        /// After the parameterless constructor runs, this sets the admin list to exactly one
        /// address: the computed from address, or "@" when no domain was found.
        /// </summary>
        public CTaskInfo( bool def )
            : this()
        {
            this.lstAdminAddrs = new List<string>();
            this.lstAdminAddrs.Add( this.strSmtpUser );
        }

        #endregion

        #region Functions

        /// <summary>
        /// True only when every bit of the flag is set in mi. For example, with mi =
        /// miGeneral|miHardware, miGeneral gives true but miGeneral|miRegistry gives false. A zero
        /// flag always gives true.
        /// </summary>
        public bool IsMonInfo( Mon_Info mInfoFlag )
        {
            return ( mInfoFlag == ( mInfoFlag & mi ) );
        }

        /// <summary>
        /// True only for a flag that is fully enabled in mi and shares no bit with mi_changes.
        /// </summary>
        public bool IsReportMon(Mon_Info mInfoFlag)
        {
            if(IsMonInfo(mInfoFlag))
            {
                return (mi_changes & mInfoFlag) == 0;
            }
            return false;
        }

	    /// <summary>
	    /// True when any one of the five listed flags is enabled. The default mi includes
	    /// miGeneral, so a fresh profile returns true.
	    /// </summary>
	    public bool IsCommonInfo()
	    {
            if( IsMonInfo( Mon_Info.miDrivServ ) || IsMonInfo( Mon_Info.miGeneral ) ||
             IsMonInfo( Mon_Info.miHardware ) || IsMonInfo( Mon_Info.miInsPr ) ||
              IsMonInfo( Mon_Info.miStartup ) )
                return true;
            return false;
	    }

        public bool IsObjectAccess()
        {
            // Applies exactly the same flag test as IsRegistryNeed.
            return IsRegistryNeed();
        }

        public bool IsRegistryNeed()
	    {
            if( IsMonInfo( Mon_Info.miGeneral ) || IsMonInfo( Mon_Info.miHardware ) ||
                IsMonInfo( Mon_Info.miRegistry ) || IsMonInfo( Mon_Info.miDNS ) )
                return true;
            return false;
	    }

        

        /// <summary>
        /// Same any-of rule over six flags; it includes miScheduledTasks and miIIS but not miDNS,
        /// unlike IsRegistryNeed.
        /// </summary>
        public bool IsObjAccessNeed()
        {
            if( IsMonInfo( Mon_Info.miGeneral ) || IsMonInfo( Mon_Info.miDrivServ ) ||
                IsMonInfo( Mon_Info.miHardware ) || IsMonInfo( Mon_Info.miRegistry ) ||
                IsMonInfo( Mon_Info.miScheduledTasks ) || IsMonInfo( Mon_Info.miIIS ) )
                return true;
            return false;
        }


        /// <summary>
        /// This changes the argument, not this instance, by switching off agents, database saving,
        /// history and server audit configuration. All other settings are left as they are.
        /// </summary>
        public void ConvertStateInstanceToFree(CTaskInfo fullVersionInstance)
        {            
            fullVersionInstance.bUseAgents = false;
            fullVersionInstance.bSaveToDB = false;
            fullVersionInstance.bSaveHistory = false;
            fullVersionInstance.ConfigureAuditOnServers = false;

        }
        #endregion

        #region ISMTPSettings

        /// <summary>
        /// Host name or ip address for SMTP server
        /// </summary>
        [XmlElement(ElementName="strSmtpServer")]
        public string SmtpServer
        {
            get { return strSmtpServer; }
            set { strSmtpServer = value; }
        }

        /// <summary>
        /// SMTP port
        /// </summary>
        [XmlElement( ElementName = "nSmtpPort" )]
        public int SmtpPort
        {
            get { return nSmtpPort; }
            set { nSmtpPort = value; }
        }
        /// <summary>
        /// From/user
        /// </summary>
        [XmlElement( ElementName = "strSmtpUser" )]
        public string SmtpUserFrom
        {
            get { return strSmtpUser; }
            set { strSmtpUser = value; }
        }

        /// <summary>
        /// Отправлять письмо от имени указанного пользователя
        /// </summary>
        [XmlElement( ElementName = "SmtpAuth" )]
        public bool SmtpAuth
        {
            get { return smtpAuth; }
            set { smtpAuth = value; }
        }

        [XmlElement( ElementName = "SmtpUseSSL" )]
        public bool SmtpUseSSL
        {
            get { return smtpUseSSL; }
            set { smtpUseSSL = value; }
        }

        [XmlElement( ElementName = "UseSSLImplicit" )]
        public bool UseSSLImplicit
        {
            get { return useSSLImplicit; }
            set { useSSLImplicit = value; }
        }

        /// <summary>
        /// This property has no XmlElement attribute, so it is serialized under its own property
        /// name, and so is SmtpPass.
        /// </summary>
        public string SmtpUserName
        {
            get { return strSmtpUserName; }
            set { strSmtpUserName = value; }
        }

        public string SmtpPass
        {
            get { return strSmtpPass; }
            set { strSmtpPass = value; }
        }

        #endregion

        #region IConverter Members

        /// <summary>
        /// Lists only Version0, which is the only type ConvertFrom accepts.
        /// </summary>
        public ICollection<Type> CanConvertFrom()
        {
            return new List<Type>( new Type[] { typeof( Version0.CTaskInfo ) } );
        }

        /// <summary>
        /// Returns null for any other type, and for null, because the is test fails for null. The
        /// result starts as a new instance, so the constructor has already read the environment and
        /// set defaults before the copying begins.
        /// </summary>
        public object ConvertFrom( object config )
        {
            if( !( config is Version0.CTaskInfo ) )
                return null;
            var convertedObject = ( Version0.CTaskInfo )config;
            var v1 = new CTaskInfo();
            
            v1.strLocalSavePath = convertedObject.strLocalSavePath;
            v1._ProviderFailure = convertedObject._ProviderFailure;
            // Assigning through the setter rebuilds SharedObjectList from the Version0 server
            // names.
            v1.ServerList = convertedObject.ServerList;

            v1.bMinimizeNetworkTraffic = convertedObject.bMinimizeNetworkTraffic ;
            v1.bSaveHistory = convertedObject.bSaveHistory ;
            v1.bSaveToDB = convertedObject.bSaveToDB ;
            v1.bTaskScheduled = convertedObject.bTaskScheduled ;
            v1.bTopmost = convertedObject.bTopmost ;
            v1.bUseAgents = convertedObject.bUseAgents ;
            v1.ConfigureAuditOnServers = convertedObject.ConfigureAuditOnServers ;
            v1.iMonthsToSave = convertedObject.iMonthsToSave ;
            v1.lstAdminAddrs = new List<string>();
            foreach( string s in convertedObject.lstAdminAddrs )
                v1.lstAdminAddrs.Add( s );
            // The cast keeps the numeric value, so each flag carries over bit for bit.
            v1.mi = ( Mon_Info ) convertedObject.mi;
            v1.mi_changes = ( Mon_Info ) convertedObject.mi_changes;
            v1.profileName = convertedObject.profileName ;
            v1.strDomainName = convertedObject.strDomainName ;

            v1.SmtpPort = convertedObject.nSmtpPort;
            v1.SmtpServer = convertedObject.strSmtpServer;
            v1.SmtpPass = convertedObject.strSmtpPass;
            v1.SmtpUserFrom = convertedObject.strSmtpUser;
            // Whatever Version0 held, the new profile ends with SMTP authentication and both SSL
            // options off and with an empty user name and password.
            v1.SmtpAuth = false;
            v1.SmtpUserName = string.Empty;
            v1.SmtpPass = string.Empty;
            v1.SmtpUseSSL = false;
            v1.UseSSLImplicit = false;
            return v1;
        }

        #endregion

    }
}
