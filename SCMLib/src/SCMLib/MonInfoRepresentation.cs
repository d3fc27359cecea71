/*
 * Renders the audit selection of a version-2 configuration as readable text with one category
 * label per line. ToString checks each report flag through the Audit indexer and passes the result
 * to FormatItem, which turns a set flag into its label plus a newline and an unset flag into
 * nothing. Registry labels sit under a "Registry Settings" heading that is written only when the
 * audit flags overlap the registry audit set. A null configuration gives an empty string, and
 * trailing line breaks are trimmed from the result.
 */
using System;

namespace SCMLib
{
    public class MonInfoRepresentation
    {
        /// <summary>
        /// May be null; ToString then returns an empty string instead of reading Audit.
        /// </summary>
        private SCMLib.TaskInfo.Version2.Configuration configuration;

        public MonInfoRepresentation(SCMLib.TaskInfo.Version2.Configuration _configuration)
        {
            configuration = _configuration;
        }

        public override string ToString()
        {
            string r = string.Empty;
            if (configuration != null)
            {
                // Labels are appended in this fixed order, not in flag order, so reordering these
                // lines changes the output text.
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.DNSConfiguration], @"DNS Configuration");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.DNSResource], @"DNS Server Resource Records");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.General], @"General Computer Information");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.Hardware], @"Hardware");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.LUG], @"Local Groups and Members");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.ScheduledTasks], @"Scheduled Tasks");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.Services], @"Services");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.Software], @"Software");
                // Intersects the selected audit with the registry audit set; the heading and its
                // group are written only when that intersection holds at least one flag.
                if ((configuration.Audit & SCMLib.TaskInfo.Version2.Configuration.RegistryAudit).Flags.Count > 0)
                {
                    r += @"Registry Settings";
                    // True with empty text yields a bare newline, which ends the heading line
                    // before the registry labels follow.
                    r += FormatItem(true, string.Empty);
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryFileSharing], @"File Sharing Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryImportantServices], @"Important Services Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryOSSecurity], @"OS Security Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryPatches], @"Patches Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryRemoteDesktop], @"Remote Desktop Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistrySecurity], @"Security Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryStartupAutorun], @"Startup/Autorun Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryUSBDevices], @"USB Devices Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryWindowsFirewall], @"Windows Firewall Registry Settings");
                    r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.RegistryGeneral], @"General Registry Settings");
                }
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.Startup], @"Autoruns");
                r += FormatItem(configuration.Audit[SCMLib.TaskInfo.Version2.ReportFlags.IIS], @"Internet Information Services");

            }
            // TrimEnd removes every trailing CR or LF character, so "Hardware\r\nServices\r\n"
            // becomes "Hardware\r\nServices"; with no flags set the result stays empty.
            return r.TrimEnd(Environment.NewLine.ToCharArray());
        }

        /// <summary>
        /// Returns the text followed by a newline when enabled and an empty string otherwise, so
        /// disabled items leave no blank line.
        /// </summary>
        private string FormatItem(bool enabled, string text)
        {
            if (!enabled)
            {
                return string.Empty;
            }

            return text + Environment.NewLine;
        }
    }
}
