using System;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;

using System.DirectoryServices ;

using EllaVanLib;
using RepositoryLib;
using SCMLib.Properties;


namespace SCMLib
{
	/// <summary>
	/// Application's global storage
	/// </summary>
	public static class Globals
	{
		public static readonly string AgentServiceDisplayName = StringResolver.axq(1787394257);

		public static readonly string AgentRegistrySubKey = StringResolver.axq(1787389805);

		/// <summary>
		/// DWORD values under the agent's registry key that keep the event collection's handling of
		/// backup logs between runs.
		/// </summary>
		public const string AgentRegistryCleanAutoBackupLogsValue = "CleanAutoBackupLogs";
		public const string AgentRegistryProcessBackuplogsValue = "ProcessBackupLogs";

		public const string ARG_PROFILE = "-profileName";

		public const int ProductId = 8;

		public const int DBVersion = 13;

		public const char DUMP_DELIM_FIELD = '#' ;

		public const char DUMP_DELIM_FIELDNAME = '~' ;

		public const char DUMP_DELIM_PROPS = ';' ;

		public const char DUMP_DELIM_SDDL1 = '=';

		public const char DUMP_DELIM_SDDL2 = '*';

		// Separator of the values of a multi-valued property in a snapshot, and the extended one.
		public const string sdsSeperatorSZ = ";";

		public const string sdsSeperatorSZEx = "|";

		// Names under which the parts of a security descriptor are reported.
		public static readonly System.Collections.Generic.Dictionary<WMISDPart, string> WMISDStoDisplayNameMapping =
			new System.Collections.Generic.Dictionary<WMISDPart, string>
			{
				{ WMISDPart.WMISDP_ACLNonSD, "Owner" },
				{ WMISDPart.WMISDAccessPermission, "Permissions" },
				{ WMISDPart.WMISDP_SACL, "Auditing" }
			};

		public const string DUMP_FILE_EXT = ".sccr";

		public const string DUMP_FILE_EXT_FREE = ".sccrf";

		public const string DUMP_FILE_EXT_NOSORT = ".nsrt";

		public const string DUMP_FILE_EXT_TMPSORT = ".srt";

		public const string DUMP_FILE_EXT_ERR = "_errors.txt";

		public const string DUMP_FILE_EXT_DNS = ".addns" ;

		public static Encoding EncodingDumpFile = Encoding.Unicode;

		public static Encoding EncodingDumpFileNosrt = Encoding.Unicode;

		public static Encoding EncodingDumpErrorFile = Encoding.Unicode;

		public const string AgentServiceName = "WscrAgent" ;

		public const string AgentFile = "SCMAgentService.exe" ;

		// Null where the hidden string's text is no version.
		public static readonly Version Sccr30 = Version.TryParse( StringResolver.axq(1787406974), out Version sccr30 ) ? sccr30 : null ;

		// Required strings
		public const string ProductCode = "Windows Server Change Reporter";
		public const string ProductName = "EllaVan Windows Server Change Reporter";

		public const string OlDProductName = "scm";

		/// <summary>
		/// Folder of the repository that holds one folder per managed object (profile).
		/// </summary>
		public const string ServerRepositoriesDirName = "ServerRepositories";

		/// <summary>
		/// Folder of a managed object that holds its run-level sessions.
		/// </summary>
		public const string SessionsDirName = "Sessions";

		/// <summary>
		/// Extension added to a snapshot file name to name its error file.
		/// </summary>
		public const string ErrorFile = ".err";

		/// <summary>
		/// Extension (with the dot) of the per-server dump files of the older snapshot (SCSnapshot).
		/// </summary>
		public static string DumpFileExt()
		{
			return "." + SCSnapshot.GetSnapshotFileExt();
		}

		private static EditionType ed;
		private static EditionType agentEdition;
		private static bool edIsSet = false;
		private static bool agentEditionIsSet = false;
		private static EllaVanLib.LicenseHelper licenseUI;
		private static EllaVanLib.LicenseHelper license;

		/// <summary>
		/// Edition of the server side
		/// </summary>
		public static EditionType Edition
		{
			get
			{
				if( !edIsSet )
				{
					ed = Funcs.DetectEdition();
					edIsSet = true;
				}
				return ed;
			}
		}

		/// <summary>
		/// Agent edition
		/// </summary>
		public static EditionType AgentEdition
		{
			get
			{
				if( !agentEditionIsSet )
				{
					agentEdition = Funcs.GetAgentEdition();
					agentEditionIsSet = true;
				}
				return agentEdition;
			}
		}

		/// <summary>
		/// Edition of the server side
		/// </summary>
		public static bool m_bFullVersion
		{
            get { return Edition == EditionType.FullEdition; }
            // The edition always follows the licence: setting it makes the next read detect it again.
            set { edIsSet = false; }
		}

        private static int licensedUsers = int.MaxValue;

        /// <summary>
        /// Current license licensed user count returned by License Server
        /// </summary>
        public static int LicensedUsers
        {
            get { return licensedUsers; }
            set { licensedUsers = value; }
        }

        /// <summary>
        /// Creates singleton instance of LicenseHelper
        /// </summary>
        public static EllaVanLib.LicenseHelper LicenseHelper( bool showUI )
        {
            if (showUI)
            {
                if (licenseUI == null)
                {
                    licenseUI = new EllaVanLib.LicenseHelper(
                          StringResolver.axq(1787412874),
                          StringResolver.axq(1787423188),
                          new string[] { StringResolver.axq(1787394417) },
                          showUI,
                          Edition == EditionType.FullEdition,
                          Funcs.GetFileVersion().FileMajorPart,
                          Funcs.GetFileVersion().FileMinorPart
                      );
                    if (Edition == EditionType.FullEdition)
                        licenseUI.CheckLicense();
                }

                return licenseUI;
            }
            else
            {
                if (license == null)
                {
                    license = new EllaVanLib.LicenseHelper(
                          StringResolver.axq(1787412874),
                          StringResolver.axq(1787423188),
                          new string[] { StringResolver.axq(1787394417) },
                          showUI,
                          Edition == EditionType.FullEdition, 
                          Funcs.GetFileVersion().FileMajorPart, 
                          Funcs.GetFileVersion().FileMinorPart

                      );
                  license.CheckLicense();
                }
                return license;
            }
        }
        
		/// <summary>
		/// SnapshotFileExtension
		/// </summary>
		public static string SnapshotFileExtension(EditionType edition)
		{
			string str;
            if (edition == EditionType.FullEdition)
                str = StringResolver.axq(1787394426);
            else
                str = StringResolver.axq(1787394414);
			return str;
		}

		/// <summary>
		/// SessionFileExtension
		/// </summary>
		public static string SessionFileExtension
		{
			get
			{
				return StringResolver.axq(1787394205);
			}
		}

        /// <summary>
        /// ChangesFileExtension
        /// </summary>
		public static string ChangesFileExtension( EditionType edition )
		{
			if ( edition == EditionType.FullEdition )
			{
				return StringResolver.axq(1787394190);
			}

			return StringResolver.axq(1787394234);
		}
	}
}
