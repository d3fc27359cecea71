/*
 * Reports which Windows system the process runs on, from Environment.OSVersion read into a field
 * when the object is created. GetOSName turns the platform and the major and minor version numbers
 * into a display name. Any combination it does not match keeps a generic NT default.
 * IsVistaOrLater tests for the NT platform with major version 6 or higher. Both methods trace an
 * error and return their default when reading the version throws.
 */
using System;

namespace SCMLib
{
    /// <summary>
    /// Contains operting system description
    /// </summary>
    public class CurrentOS
    {
        private OperatingSystem os = Environment.OSVersion;
        /// <summary>
        /// default constructor
        /// </summary>
        public CurrentOS()
        {
        }

        /// <summary>
        /// Returns marketing name od Win system; e.g.: Microsoft Windows XP
        /// </summary>
        /// <returns>Windows name</returns>
        public string GetOSName()
        {
            // Kept for every case not matched below, e.g. Win32NT major 10 returns this string,
            // trailing space included.
            string myos = "Microsoft Windows NT "; // default value
            try
            {
                switch( os.Platform )
                {
                    case PlatformID.Win32Windows:
                        // The Win9x family is told apart by minor version alone; minors other than
                        // 0, 10 and 90 keep the default.
                        switch( os.Version.Minor )
                        {
                            case 0:
                                myos = "Microsoft Windows 95";
                                break;
                            case 10:
                                // Only the low 16 bits of the build number are compared, so build
                                // 2222 selects Second Edition and any other build plain 98.
                                if( ( os.Version.Build & 0xFFFF ) == 2222 )
                                    myos = "Microsoft Windows 98 Second Edition";
                                else
                                    myos = "Microsoft Windows 98";
                                break;
                            case 90:
                                myos = "Microsoft Windows Me";
                                break;
                        }
                        break;

                    case PlatformID.Win32NT:
                        switch( os.Version.Major )
                        {
                            case 3:
                                myos = "Microsoft Windows NT 3.51";
                                break;
                            case 4:
                                myos = "Microsoft Windows NT 4.0";
                                break;
                            case 5:
                                // Major 5 with a minor above 2 matches none of these branches and
                                // keeps the default.
                                if( os.Version.Minor == 0 )
                                    myos = "Microsoft Windows 2000";
                                else if( os.Version.Minor == 1 )
                                    myos = "Microsoft Windows XP";
                                else if( os.Version.Minor == 2 )
                                    myos = "Windows Server 2003; Windows XP x64 Edition";
                                break;
                            case 6:
                                // Any minor above 2, e.g. 3, falls through to the last branch.
                                if( os.Version.Minor == 0 )
                                    myos = "Windows Vista, Windows Server 2008";
                                else if( os.Version.Minor == 1 )
                                    myos = "Windows 7, Windows Server 2008 R2";
                                else if( os.Version.Minor == 2 )
                                    myos = "Windows 8, Windows Server 2012";
                                else
                                    myos = "Windows 8.1, Windows Server 2012 R2";
                                break;
                        }
                        break;
                }
            }
            catch( Exception e )
            {
                System.Diagnostics.Trace.TraceError( "Get OS version error" + e.ToString() );
            }
            return myos;
        }

        public bool IsVistaOrLater()
        {
            try
            {
                // True for every NT major version from 6 up, e.g. 10, although GetOSName names
                // only 6.x.
                return ( os.Platform == PlatformID.Win32NT && os.Version.Major >= 6 );
            }
            catch( Exception e )
            {
                System.Diagnostics.Trace.TraceError( "Get OS version error" + e.ToString() );
            }

            return false;
        }
    }
}
