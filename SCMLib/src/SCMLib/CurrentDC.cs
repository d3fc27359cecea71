using System;
using System.Management;

namespace SCMLib
{
    /// <summary>
    /// Tells whether a computer is a domain controller, from its Win32_ComputerSystem.DomainRole
    /// (4 backup, 5 primary domain controller) read over WMI.
    /// </summary>
    public static class CurrentDC
    {
        public static bool IsComputerDC(string server)
        {
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", server));
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT DomainRole FROM Win32_ComputerSystem")))
            {
                foreach (ManagementObject computer in searcher.Get())
                {
                    int role = Convert.ToInt32(computer["DomainRole"]);
                    return role == 4 || role == 5;
                }
            }
            return false;
        }
    }
}
