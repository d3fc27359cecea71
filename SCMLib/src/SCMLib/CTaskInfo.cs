/*
 * Holds one monitoring profile: the watched kinds of information (mi), the report mail addresses
 * and SMTP account, the history and save-path settings, and the chosen servers. The parameterless
 * constructor derives defaults from the environment, and the bool constructor runs it first and
 * then puts the derived SMTP user into both address lists. Setting strLocalSavePath also writes
 * the static strSavePath, so the last instance to set it decides the path for all of them.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace SCMLib
{
	/// <summary>
	/// CTaskInfo class contains all information about profile
	/// </summary>
    public class CTaskInfo
    {
		/// <summary>
		/// Starts with five watched kinds, the same five IsCommonInfo tests, so a new profile
		/// counts as collecting common information.
		/// </summary>
		public Mon_Info mi		= Mon_Info.miGeneral | Mon_Info.miInsPr | Mon_Info.miStartup | Mon_Info.miDrivServ | Mon_Info.miHardware;
        public Mon_Info mi_changes;
        public bool ConfigureAuditOnServers;
		public bool		bMinimizeNetworkTraffic = true;
		public  string	strDomainName;
		public  bool	useAdminShares;
		public  ArrayList lstAdminAddrs;
		public  ArrayList lstPolicyAdminAddrs;
		public  bool	bSaveHistory;
		public  int		iMonthsToSave;

		public  string	strSmtpServer;
		public  int		nSmtpPort;
		public  string	strSmtpUser;
		public  string	strSmtpPass;

		public  bool		bTopmost;

		public bool bSaveToDB;
        public bool bUseAgents;

		public string		strErrorGP = string.Empty;

		public  static string	strSavePath = dumpDirCommon;
		public  static string	strError = string.Empty;
		/// <summary>Name of the count of changes a run with minimized network traffic answers with ("CountChanges=1").</summary>
		public const string strCountChanges = "CountChanges";
        public static string _dumpDirCommon;
        public bool bTaskScheduled;

		/// <summary>
		/// Choosen computers by user
		/// </summary>
		public List<string> ServerList = new List<string>();

		/// <summary>
		/// Backup list of computers.
		/// </summary>
		[XmlIgnore]
		public List<string> backupListServers = new List<string>();
		string _strLocalSavePath = string.Empty;

        public static string dumpDirCommon
        {
            get
            {
                // The path is rebuilt from the application base directory on every read and stored
                // into _dumpDirCommon; for example C:\App\ gives C:\App\Dumps\ once the trailing
                // slash is trimmed.
                _dumpDirCommon = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
                _dumpDirCommon += @"\Dumps\";
                return _dumpDirCommon;
            }
            set
            {
                _dumpDirCommon = value;
            }
        }

		public string strLocalSavePath
		{
			get
			{
				return _strLocalSavePath;
			}

			set
			{
				_strLocalSavePath = value;
				strSavePath = value;
			}
		}

		public string profileName = "default";
        public CTaskInfo()
        {

            lstAdminAddrs = new ArrayList();
            lstPolicyAdminAddrs = new ArrayList();
            bSaveToDB = true;
            this.bTaskScheduled = true;
            nSmtpPort = 25;
            bSaveHistory = false;
            iMonthsToSave = 24;
            this.strLocalSavePath = dumpDirCommon;
            strDomainName = System.Environment.GetEnvironmentVariable("USERDOMAIN");
            if (!String.IsNullOrEmpty(strDomainName))
                strDomainName = strDomainName.ToLower();
            // The SMTP server defaults to the lower-cased domain name, and stays null when
            // USERDOMAIN is not set.
            strSmtpServer = strDomainName;
            // The SMTP user is the user name at the domain, or the bare user name when there is no
            // domain.
            if (!String.IsNullOrEmpty(strDomainName))
                strSmtpUser = System.Environment.UserName + "@" + strDomainName;
            else
                strSmtpUser = System.Environment.UserName;

        }

        public CTaskInfo(bool def)
            : this()
        {
            lstAdminAddrs = new ArrayList(new string[] { strSmtpUser });
            lstPolicyAdminAddrs = new ArrayList(new string[] { strSmtpUser });
        }

		public bool IsMonInfo(Mon_Info mInfoFlag)
		{
			// True only when every bit of the given flag is set in mi, so a combined flag needs
			// all its parts; a flag with no bits always counts as set.
			return mInfoFlag == (mInfoFlag & mi);
		}

        public bool IsReportMon(Mon_Info mInfoFlag)
        {
            if (this.IsMonInfo(mInfoFlag))
            {
                // A watched kind is reported only when none of its bits appear in mi_changes.
                return (mi_changes & mInfoFlag) == 0 ? true : false;
            }
            return false;
        }
		public bool IsCommonInfo()
		{
			return IsMonInfo(Mon_Info.miDrivServ) || IsMonInfo(Mon_Info.miGeneral) ||
				IsMonInfo(Mon_Info.miHardware) || IsMonInfo(Mon_Info.miInsPr) ||
				IsMonInfo(Mon_Info.miStartup);
		}
    }

   
}
