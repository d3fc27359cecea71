/*
 * Holds the audit selection for a task. The static RegistryAudit set lists every registry flag and
 * is used both here and by AuditType.DefaultSettings. The edition constructor fills Audit with
 * that edition's defaults, while the parameterless constructor leaves it empty.
 */
using System;
using System.Xml.Serialization;

namespace SCMLib.TaskInfo.Version2
{
    [Serializable]
    public class Configuration
    {
        public static AuditType RegistryAudit;

        static Configuration()
        {
            RegistryAudit = new AuditType() | ReportFlags.RegistryFileSharing | ReportFlags.RegistryGeneral | ReportFlags.RegistryImportantServices | ReportFlags.RegistryOSSecurity |
                ReportFlags.RegistryPatches | ReportFlags.RegistryRemoteDesktop | ReportFlags.RegistrySecurity | ReportFlags.RegistryStartupAutorun |
                ReportFlags.RegistryUSBDevices | ReportFlags.RegistryWindowsFirewall;
        }

        private Configuration(){}

        public Configuration(EditionType edition)
        {

            audit = AuditType.DefaultSettings(edition);
        }


        private AuditType audit = new AuditType();
        /// <summary>
        /// Defines what audit data should be collected
        /// </summary>
        public AuditType Audit
        {
            get { return audit; }
            set { audit = value; }
        }

        public bool IsRegistryAudit
        {
            get
            {
                return HasRegistryAudit( audit );
            }
        }

        public static bool HasRegistryAudit( AuditType a )
        {
            // The intersection is converted implicitly to bool, so this is true when at least one
            // registry flag is present in a.
            return (a & RegistryAudit);
        }

        public bool IsSomethingEnabled()
        { 
            // Counts list entries, so any flag present, duplicates included, makes this true.
            return ( this.Audit.Flags.Count > 0 );
        }
    }
}
