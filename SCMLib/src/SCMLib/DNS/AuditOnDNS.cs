/*
 * Checks and sets auditing on two DNS directory locations on one named server. It can also dump
 * everything beneath those locations to a text file with one object per line, which can be read
 * back as objects. Every operation first requires that the server runs the DNS service and is a
 * domain controller of the current domain. The DNSAuditing helper is created lazily and shared by
 * all calls. Errors in configuring, checking and collecting are traced rather than thrown.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.DirectoryServices.ActiveDirectory;
using EllaVanLib.Data;
using EllaVanLib.Data.CrossBarViewColumns;
using EllaVanLib.Data.SnapshotBasedViews;
using EllaVanLib.DataBase.AD;
using EllaVanLib.DataBase.AD.GP;
using EllaVanLib.DataBase.Common;
using EllaVanLib.DataBase.SCPreAudit;
using SCMLib.AuditConfigurator;
using SCMLib.DataCollecting;
using EllaVanLib;

namespace SCMLib.DNS {
    public class AuditOnDNS {

        AuditConfigurator.DNSAuditing dnsAuditing;
        private string dnsMachineName = String.Empty;

        public AuditOnDNS(string server) {
            dnsMachineName = server;
        }

        public AuditConfigurator.DNSAuditing DNSAuditing {
            get {
                // Created on first use and reused by all later calls.
                if (dnsAuditing == null)
                    dnsAuditing = new AuditConfigurator.DNSAuditing();
                return dnsAuditing;
            }
        }

        public void ConfigureAudit() {
            try {
                // For each of the two paths, audit settings are written only if the check reports
                // them missing; an exception on the first path skips the second.
                if (IsMachineSuitable()) {
                    if (DNSAuditing.CheckAuditConfiguration(DNSAuditing.LDAPPATH) == false)
                        DNSAuditing.SetAuditConfiguration(DNSAuditing.LDAPPATH);
                    if (DNSAuditing.CheckAuditConfiguration(DNSAuditing.LDAPPATH2) == false)
                        DNSAuditing.SetAuditConfiguration(DNSAuditing.LDAPPATH2);
                }
            } catch (Exception e) {
                Trace.TraceError(string.Format("Error occurred during setting audit to DNS structure on {0}. Error: {1}", dnsMachineName, e.ToString()));
            }
        }

        public bool CheckAudit() {
            // Starts true, so an unsuitable machine or an exception during checking both report
            // auditing as in place; false comes only from a completed check in which either path
            // fails.
            bool result = true;
            try {
                if (IsMachineSuitable()) {
                    result = (DNSAuditing.CheckAuditConfiguration(DNSAuditing.LDAPPATH) && DNSAuditing.CheckAuditConfiguration(DNSAuditing.LDAPPATH2));
                }
            } catch (Exception e) {
                Trace.TraceError(string.Format("Error occurred during checking audit to DNS structure on {0}. Error: {1}", dnsMachineName, e.ToString()));
            }
            return result;
        }

        /// <summary>
        /// Checks if the DNS service is running on the machine and if the machine is the DC 
        /// </summary>
        /// <returns>true if all conditions are true</returns>
        public bool IsMachineSuitable() {
            // The domain controller lookup runs only when the DNS service is running; its
            // exceptions are not caught here and reach the caller.
            return ifDNSServiceRunning() && ifMachineIsDC();
        }

        /// <summary>
        /// Collects DNS structure
        /// </summary>
        /// <param name="filename">file that should be created</param>
        public void CollectDNSObjectsFromAD(string filename) {

            // The file is opened outside the try, so a bad path throws to the caller; a failure
            // while walking leaves a partly written file, and if it happens in the first tree the
            // second is skipped.
            using (StreamWriter sw = new StreamWriter(filename, false, Globals.EncodingDumpFile)) {
                try {
                    writeDNSStructure(sw, DNSAuditing.LDAPPATH);
                    writeDNSStructure(sw, DNSAuditing.LDAPPATH2);
                } catch (Exception e) {
                    Trace.TraceError(string.Format("Error occurred while collecting DNS data to {0}. Error: {1}", filename, e.ToString()));
                }
            }
        }

        /// <summary>
        /// gets collected DNS structure from file
        /// </summary>
        /// <param name="filename">filename</param>
        /// <returns>list of DNS objects</returns>
        public List<ADDNSObject> GetCollectedDNSObjects(string filename) {
            List<ADDNSObject> retList = new List<ADDNSObject>();
            using (StreamReader sr = new StreamReader(filename, Globals.EncodingDumpFile)) {
                string s;
                while ((s = sr.ReadLine()) != null) {
                    // Each line is turned back into an object through ADDNSObject's explicit
                    // conversion from string, matching the ToString lines written by
                    // CollectDNSObjectsFromAD.
                    retList.Add((ADDNSObject)s);
                }
            }
            return retList;
        }

        // Gets objects recursively, level by level
        private void writeDNSStructure(StreamWriter sw, string DNSObject) {
            // Each child is written and then its whole subtree before the next sibling, so the
            // file lists objects depth-first; the starting object itself is not written.
            foreach (ADDNSObject resObj in DNSAuditing.GetChildObjects(DNSObject)) {
                sw.WriteLine(resObj.ToString());
                writeDNSStructure(sw, resObj.Path);
            }
        }

        private bool ifDNSServiceRunning() {
            bool returnValue = false;
            try {
                // Any failure here, such as an unknown service or an unreachable machine, leaves
                // the result false.
                using (ServiceController dnsService = new ServiceController("DNS", dnsMachineName)) {

                    returnValue = dnsService.Status == ServiceControllerStatus.Running;
                }
            } catch {
                //don't need any exceptions while getting status
            }
            Trace.TraceInformation(string.Format("DNS service on {0} is {1}", dnsMachineName, returnValue));
            return returnValue;
        }

        private bool ifMachineIsDC() {
            bool returnValue = false;
            using (System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetCurrentDomain()) {
                System.DirectoryServices.ActiveDirectory.DomainControllerCollection dcs = domain.DomainControllers;
                try {
                    foreach (DomainController dc in dcs) {
                        // A DC matches when its name equals the given name ignoring case, or when it
                        // contains that name, so a short host name matches its fully qualified DC name.
                        if (dc.Name.Equals(dnsMachineName, StringComparison.OrdinalIgnoreCase) || dc.Name.ToLower().Contains(dnsMachineName.ToLower())) {
                            returnValue = true;
                            break;
                        }
                    }
                } finally {
                    foreach (DomainController dc in dcs)
                        dc.Dispose();
                }
            }
            Trace.TraceInformation(string.Format("Server {0} is Domain controller: {1})", dnsMachineName, returnValue));
            return returnValue;
        }
    }
}
