using System;
using System.Collections.Generic;
using SCMLib.TaskInfo.Version0;

namespace SCMLib
{
    /// <summary>
    /// class CmdLineParser - parsing params line
    /// </summary>
    public class CmdLineParser
    {
        private EditionType m_Edition = EditionType.FullEdition;

        #region Task constructors

        public CmdLineParser( EditionType edition )
        {
            m_Edition = edition;
        }

        #endregion

        /// <summary>
        /// It is not recommended to use this attribute in the future because its values will be generated internally and are not compatible with older versions
        /// </summary>
        protected static string OPTION_SEVERLIST = "SEVER"; //List of servers separated by ;

        /// <summary>
        /// SMTP settings
        /// </summary>
        protected static string OPTION_SMTP_SRV = "SSERV";
        protected static string OPTION_SMTP_SRV_PORT = "SPORT";
        protected static string OPTION_SMTP_SRV_USER = "SUSR";
        protected static string OPTION_SMTP_SRV_PASS = "SPASS";
        protected static string OPTION_SMTP_NOTIFY_ADMIND = "SNOT";
        /// <summary>List of email addresses of recipients</summary>
        protected static string OPTION_ADMINS = "EMAL"; //List of addresses separated by ;

        /// <summary>List of email addresses of policy administrators</summary>
        protected static string OPTION_POLICY_ADMINS = "PADM"; //List of addresses separated by ;

        //
        // Hisory settings
        //
        /// <summary>
        /// Path where the history is saved (URL-encoded)
        /// </summary>
        protected static string OPTION_SAVE_PATH = "HSTP";

        /// <summary>
        /// Boolean value: whether the history is stored
        /// </summary>
        protected static string OPTION_STORE_ON = "HSTO";

        protected static string OPTION_AGENTS = "HSAG";
        protected static string OPTION_STORE_MONTHS = "HSTM";

        protected static string OPTION_SAVE_TODB = "HSTD";

        /// <summary>
        /// PROF - The name of profile used
        /// </summary>
        public static string OPTION_PROFILE = "PROF";

        public string GenerateCmdLine( TaskInfo.Version2.CTaskInfo ti )
        {
            string str = "-" + OPTION_PROFILE + "=";
            return str + ti.profileName;
        }

        public string GetXmlConfigPath( string profileName )
        {
            return Funcs.Combine( Funcs.GetXmlPath( m_Edition ), profileName + ".xml" );
        }

        public bool IsXmlConfig( string paramsLine )
        {
            paramsLine = paramsLine.Trim();
            if( paramsLine.StartsWith( "-" + CmdLineParser.OPTION_PROFILE ) )
                return true;

            return false;
        }

        /// <summary>
        /// Parse parameters string and filling task fields
        /// </summary>
        /// <param name="strParams">Command line with parameters</param>
        /// <param name="ti">Task used for filling data</param>
        /// <returns>True if operation is sussessful</returns>
        public bool ConvertParamsLineToTaskInfo( string strParams, TaskInfo.Version0.CTaskInfo ti )
        {
            // Only a separator that starts the next "-NAME=" splits, so server and address lists keep theirs.
            string[] targs = System.Text.RegularExpressions.Regex.Split( strParams, SEPARATOR + "(?=-)" );
            return ParseParams( targs, ti );
        }

        /// <summary>
        /// Parse prfile name from parameters string
        /// </summary>
        /// <param name="strParams">Command line with parameters</param>
        /// <param name="profileName">profileName used for filling data</param>
        /// <returns>True if operation is sussessful</returns>
        public bool ExtractProfileName( string strParams, out string profileName )
        {
            profileName = null;
            strParams = strParams.Trim();

            if( strParams.StartsWith( "-" + CmdLineParser.OPTION_PROFILE ) )
            {
                try
                {
                    profileName = strParams.Split( '=' )[1];
                }
                catch( Exception )
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        //Defines a delimiter character
        public const string SEPARATOR = ";";

        /// <summary>
        /// Keeps the entered server list as the backup list and leaves in ServerList each IP
        /// address or (fully qualified) name once, trimmed, without empty entries.
        /// </summary>
        public static void ParseIPsAndFQND( CTaskInfo ti )
        {
            ti.backupListServers = new List<string>( ti.ServerList );
            List<string> servers = new List<string>();
            foreach( string entry in ti.ServerList )
            {
                string server = entry.Trim();
                if( server.Length > 0 && !servers.Exists( s => string.Equals( s, server, StringComparison.OrdinalIgnoreCase ) ) )
                    servers.Add( server );
            }
            ti.ServerList = servers;
        }

        /// <summary>
        /// The scheduled command line of the profile: one "-NAME=value" argument per option, in
        /// the form ParseParams reads back; arguments holding spaces are quoted.
        /// </summary>
        public static string GenerateCmdLine( CTaskInfo ti )
        {
            List<string> args = new List<string>();
            args.Add( "-" + OPTION_SEVERLIST + "=" + string.Join( SEPARATOR, ti.ServerList.ToArray() ) );
            args.Add( "-" + OPTION_SMTP_SRV + "=" + ti.strSmtpServer );
            args.Add( "-" + OPTION_SMTP_SRV_PORT + "=" + ti.nSmtpPort );
            args.Add( "-" + OPTION_SMTP_SRV_USER + "=" + ti.strSmtpUser );
            args.Add( "-" + OPTION_SMTP_SRV_PASS + "=" + ti.strSmtpPass );
            args.Add( "-" + OPTION_ADMINS + "=" + string.Join( SEPARATOR, (string[])ti.lstAdminAddrs.ToArray( typeof( string ) ) ) );
            args.Add( "-" + OPTION_SAVE_PATH + "=" + System.Web.HttpUtility.UrlEncode( ti.strLocalSavePath ) );
            args.Add( "-" + OPTION_STORE_ON + "=" + ti.bSaveHistory );
            args.Add( "-" + OPTION_STORE_MONTHS + "=" + ti.iMonthsToSave );
            args.Add( "-" + OPTION_SAVE_TODB + "=" + ti.bSaveToDB );

            for( int i = 0; i < args.Count; i++ )
                if( args[i].IndexOf( ' ' ) != -1 )
                    args[i] = "\"" + args[i] + "\"";
            return string.Join( " ", args.ToArray() );
        }

        /// <summary>
        /// Reads the command line that GenerateCmdLine made (one "-NAME=value" per argument) into
        /// the profile; options the line does not hold keep the profile's values. False when an
        /// argument is not an option this parser knows, and then the profile is left unchanged.
        /// </summary>
        public static bool ParseParams( string[] args, ref CTaskInfo ti )
        {
            TaskInfo.Version0.CTaskInfo parsed = new TaskInfo.Version0.CTaskInfo();
            parsed.ServerList = ti.ServerList;
            parsed.strSmtpServer = ti.strSmtpServer;
            parsed.nSmtpPort = ti.nSmtpPort;
            parsed.strSmtpUser = ti.strSmtpUser;
            parsed.strSmtpPass = ti.strSmtpPass;
            parsed.lstAdminAddrs = ti.lstAdminAddrs;
            parsed.strLocalSavePath = ti.strLocalSavePath;
            parsed.bSaveHistory = ti.bSaveHistory;
            parsed.iMonthsToSave = ti.iMonthsToSave;
            parsed.bSaveToDB = ti.bSaveToDB;

            if( !new CmdLineParser( Globals.Edition ).ParseParams( args, parsed ) )
                return false;

            ti.ServerList = parsed.ServerList;
            ti.strSmtpServer = parsed.strSmtpServer;
            ti.nSmtpPort = parsed.nSmtpPort;
            ti.strSmtpUser = parsed.strSmtpUser;
            ti.strSmtpPass = parsed.strSmtpPass;
            ti.lstAdminAddrs = parsed.lstAdminAddrs;
            ti.strLocalSavePath = parsed.strLocalSavePath;
            ti.bSaveHistory = parsed.bSaveHistory;
            ti.iMonthsToSave = parsed.iMonthsToSave;
            ti.bSaveToDB = parsed.bSaveToDB;
            return true;
        }

        #region Private methods

        private bool ParseParams( string[] args, TaskInfo.Version0.CTaskInfo theTask )
        {
            bool bRes = true;

            // Enumerate all params
            foreach( string arg in args )
            {
                if( arg.Length > 0 && arg[0] != '-' )
                {
                    bRes = false;
                    break;
                }

                int eq = arg.IndexOf( '=' );
                if( eq == -1 || eq == 0 ) // no '=' or first char is '='
                {
                    bRes = false;
                    break;
                }

                // Cut opening '-'
                string strName = arg.Substring( 1, eq - 1 );
                string strVal = "";

                int cchVal = arg.Length - eq - 1;
                if( cchVal > 0 )
                {
                    strVal = arg.Substring( eq + 1, arg.Length - eq - 1 );
                }

                bRes = ParseParameter( strName, strVal, theTask );
                if( !bRes )
                    break;
            }

            return bRes;
        }

        private bool ParseParameter( string val, string param, TaskInfo.Version0.CTaskInfo ti )
        {
            bool bRes = true;

            if( OPTION_SEVERLIST == val )
            {
                ti.ServerList = new List<string>( param.Split( ';' ) );
            }
            else if( OPTION_SMTP_SRV == val )
            {
                ti.strSmtpServer = param;
            }
            else if( OPTION_SMTP_SRV_PORT == val )
            {
                ti.nSmtpPort = Int32.Parse( param );
            }
            else if( OPTION_SMTP_SRV_USER == val )
            {
                ti.strSmtpUser = param;
            }
            else if( OPTION_SMTP_SRV_PASS == val )
            {
                ti.strSmtpPass = param;
            }
            else if( OPTION_ADMINS == val )
            {
                ti.lstAdminAddrs = new System.Collections.ArrayList( param.Split( ';' ) );
            }
            else if( OPTION_SAVE_PATH == val )
            {
                ti.strLocalSavePath = System.Web.HttpUtility.UrlDecode( param );
            }
            else if( OPTION_STORE_ON == val )
            {
                if( Globals.m_bFullVersion )
                {
                    ti.bSaveHistory = System.Convert.ToBoolean( param );
                }
            }
            else if( OPTION_STORE_MONTHS == val )
            {
                if( Globals.m_bFullVersion )
                {
                    ti.iMonthsToSave = System.Convert.ToInt32( param );
                }
            }
            else if( OPTION_SAVE_TODB == val )
            {
                if( Globals.m_bFullVersion )
                {
                    ti.bSaveToDB = System.Convert.ToBoolean( param );
                }
            }
            else
                bRes = false;

            return bRes;
        }
        #endregion
    }
}
