/*
 * Holds a profile's settings as public fields: which data kinds to monitor, as Mon_Info bit flags
 * in mi, plus SMTP and recipients, history keeping, storage paths and the servers to audit. The
 * constructor fills defaults from the environment. The Is... methods test mi to decide which
 * collection steps a run needs. The write path strLocalSavePath also feeds the static read path
 * strSavePath, which all instances share.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using sessioninterfaces;
using EllaVanLib.Collection;
using System.Diagnostics;
using System.Windows.Forms;

namespace SCMLib.TaskInfo.Version0
{
    public class CTaskInfo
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
        /// Bits set here keep a monitored kind out of the change report; IsReportMon reads them.
        /// </summary>
        public Mon_Info mi_changes;
        public bool bMinimizeNetworkTraffic = true;
        //по умолчанию устанавливаем флаг  false предотвращаем пропадани атрибутов при отсутствии гп у целевых серверов
        public bool ConfigureAuditOnServers;
        public bool bTaskScheduled;
        public string strErrorGP = string.Empty;
        public string strDomainName;
        //--------------- eMail ---------------//
        public bool useAdminShares;
        public bool bUseAgents = true;
        public ArrayList lstAdminAddrs;
        public ArrayList lstPolicyAdminAddrs;
        public bool bSaveHistory;
        public int iMonthsToSave;
        public string strSmtpServer;
        public int nSmtpPort;
        public string strSmtpUser;
        public string strSmtpPass;

        //--------------- Memory ---------------//
        public bool bTopmost;
        //--------------- Data storage ---------------//
        public bool bSaveToDB;
 
        //Для информирования о произошедших изменениях необходимо для сохранения изменений
        [XmlIgnore] public bool upgrade;

        /// <summary>
        /// Resolved from the resource file each time an instance is created; it is null if the
        /// resource lacks the name.
        /// </summary>
        public string profileName = Resources.ProfileDefaultFileName;

        /// <summary>
        /// Путь до директории дампов для чтения
        /// </summary>
        public static string strSavePath = dumpDirCommon;
        public static string _dumpDirCommon;
        /// <summary>
        /// Each read recomputes the value as the application base directory with trailing slashes
        /// removed and one backslash added, and stores it in _dumpDirCommon. For example, "C:\App/"
        /// becomes "C:\App\".
        /// </summary>
        public static string dumpDirCommon
        {
            get
            {
                _dumpDirCommon = AppDomain.CurrentDomain.BaseDirectory.TrimEnd( '\\', '/' );
                _dumpDirCommon += @"\";
                return _dumpDirCommon;
            }
            set
            {
              _dumpDirCommon = value;
            }
        }

        /// <summary>
        /// Путь директории дампов для записи
        /// </summary>
        private string _strLocalSavePath = string.Empty;
        /// <summary>
        /// The constructor goes through this setter, so creating any instance resets the static
        /// strSavePath to the base directory.
        /// </summary>
        public string strLocalSavePath
        {
          get{ return _strLocalSavePath; }
          set
          {
            _strLocalSavePath = value;
            strSavePath = value;
          }
        }

        public List<string> ServerList = new List<string>();

        public EllaVanLib.Collection.SerializableDictionary<string, bool> _ProviderFailure = new SerializableDictionary<string, bool>();
        //Список серверов для которых был задан запрос и который необходимо добавить в вернувщийся список при продолжении работы
        [XmlIgnore]
        public List<string> backupListServers = new List<string>();

        #endregion

        #region Construct

        public static string strError = string.Empty;

        public CTaskInfo()
        {
            lstAdminAddrs = new ArrayList();
            lstPolicyAdminAddrs = new ArrayList();

            bSaveToDB = true;
            bTaskScheduled = true;

            nSmtpPort = 25;
            bSaveHistory = false;
            iMonthsToSave = 24;

            strLocalSavePath = dumpDirCommon;

            // USERDNSDOMAIN is unset outside a domain, so the lower-casing and the sender address
            // below both check for null or empty first.
            strDomainName = Environment.GetEnvironmentVariable( "USERDNSDOMAIN" );
            if( !String.IsNullOrEmpty( strDomainName ) )
            {
                strDomainName = strDomainName.ToLower();
            }
            // The domain doubles as the default SMTP server, so the server is null when no domain
            // is found.
            strSmtpServer = strDomainName;

            if( !String.IsNullOrEmpty( strDomainName ) )
                strSmtpUser = Environment.UserName + "@" + strDomainName;
            else
                strSmtpUser = "@";
        }

        public CTaskInfo( bool def )
            : this()
        {
            // Replaces the empty lists from the chained constructor with one-item lists holding
            // the default sender. That sender is the user name, "@" and the lower-cased domain, or
            // just "@" outside a domain.
            lstAdminAddrs = new ArrayList( new string[] { strSmtpUser } );
            lstPolicyAdminAddrs = new ArrayList( new string[] { strSmtpUser } );
        }

        #endregion

        #region Functions

        public bool IsMonInfo( Mon_Info mInfoFlag )
        {
            // True only when every bit of mInfoFlag is set in mi, so a combined flag needs all its
            // parts and a zero flag is always true. For example, with mi = miGeneral | miLUG,
            // asking for miGeneral | miHardware gives false.
            return ( mInfoFlag == ( mInfoFlag & mi ) );
        }

        public bool IsReportMon(Mon_Info mInfoFlag)
        {
            if(IsMonInfo(mInfoFlag))
            {
                // A monitored kind is reported unless any of its bits is also set in mi_changes.
                return (mi_changes & mInfoFlag) == 0;
            }
            return false;
        }

        public bool IsCommonInfo()
        {
          if( IsMonInfo( Mon_Info.miDrivServ ) || IsMonInfo( Mon_Info.miGeneral ) ||
           IsMonInfo( Mon_Info.miHardware) || IsMonInfo( Mon_Info.miInsPr )||
            IsMonInfo( Mon_Info.miStartup ) )
            return true;
          return false;
        }

        public bool IsRegistryNeed()
        {
          // General or Hardware monitoring counts as needing the registry, as does Registry
          // itself.
          if( IsMonInfo( Mon_Info.miGeneral ) || IsMonInfo( Mon_Info.miHardware )||
            IsMonInfo( Mon_Info.miRegistry ) )
            return true;
          return false;
        }

        public bool IsObjAccessNeed()
        {
          if( IsMonInfo( Mon_Info.miGeneral ) || IsMonInfo( Mon_Info.miDrivServ ) || 
            IsMonInfo( Mon_Info.miHardware ) || IsMonInfo( Mon_Info.miRegistry ) || 
            IsMonInfo( Mon_Info.miScheduledTasks ) )
            return true;
          return false;
        }
        
        public List<string> GetServerList()
        {
            // Case-insensitive keys drop names that differ only in case, and the first spelling
            // seen is kept. For example, "SRV1", "srv1", "Srv2" give "SRV1" and "Srv2". ServerList
            // itself is left unchanged.
            Dictionary<string, int> d = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            foreach (string s in ServerList)
            {
                d[s] = 0;
            }
            return new List<string>(d.Keys);
        }

        /// <summary>
        /// Keeps only the ServerList entries that also appear in servers, ignoring case, in their
        /// order and with any duplicates. An empty servers list empties ServerList. A new list
        /// replaces the old one instead of the old one being edited.
        /// </summary>
        public void RemoveOddServers(List<string> servers)
        {
            List<string> newServers = new List<string>();
            foreach(string server in this.ServerList)
            {
                bool found = false;
                foreach (string canExistServer in servers)
                {
                    if ( server.Equals( canExistServer, StringComparison.OrdinalIgnoreCase ) )
                    {
                        found = true;
                        break;
                    }
                }
                if(found)
                    newServers.Add(server);
            }
            this.ServerList = newServers;
        }
        #endregion
    }
}
