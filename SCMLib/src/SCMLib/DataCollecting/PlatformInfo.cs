using System;
using System.Management;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Windows version of a computer as major*10+minor (52, 60, 61, ...) and the address width of
    /// its processor (32 or 64).
    /// </summary>
    [Serializable]
    public class PlatformInfo
    {
        private readonly int version;
        private readonly int addressWidth;

        public PlatformInfo(int version, int addressWidth)
        {
            this.version = version;
            this.addressWidth = addressWidth;
        }

        public int Version
        {
            get { return version; }
        }

        public int AddressWidth
        {
            get { return addressWidth; }
        }

        /// <summary>
        /// Asks the computer (null for this one) over WMI for its Windows version and address width.
        /// </summary>
        public static PlatformInfo GetComputerPlatforom(string computerName)
        {
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", string.IsNullOrEmpty(computerName) ? "." : computerName));
            int version = 0, width = 32;
            using (ManagementObjectSearcher os = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT Version FROM Win32_OperatingSystem")))
            {
                foreach (ManagementObject m in os.Get())
                {
                    string[] parts = Convert.ToString(m["Version"]).Split('.');
                    version = int.Parse(parts[0]) * 10 + int.Parse(parts[1]);
                }
            }
            using (ManagementObjectSearcher cpu = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT AddressWidth FROM Win32_Processor")))
            {
                foreach (ManagementObject m in cpu.Get())
                    width = Convert.ToInt32(m["AddressWidth"]);
            }
            return new PlatformInfo(version, width);
        }
    }
}
