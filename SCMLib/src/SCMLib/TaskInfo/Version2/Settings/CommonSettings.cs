/*
 * Base settings with an enabled flag and a changed-state marker. IsReport combines the two, and
 * subclasses such as RegistrySettings can override the virtual members.
 */
using System;
using System.Xml.Serialization;
using sessioninterfaces;

namespace SCMLib.TaskInfo.Version2.Settings
{
    [Serializable]
    [XmlInclude(typeof(RegistrySettings))]
    public class CommonSettings
    {
        private bool m_enabled;
        private bool m_changedState;

        public virtual bool Enabled
        {
            get { return m_enabled; }
            set{ m_enabled = value; }
        }

        public virtual bool ChangedState
        {
            get { return m_changedState; }
            set { m_changedState = value; }
        }

        public bool IsReport()
        {
            // True only for settings that are enabled and whose changed state is clear.
            return this.Enabled && !ChangedState;
        }

        public virtual void ClearChangeState()
        {
            ChangedState = false;
        }

        public virtual CommonSettings ReportSettingByName(string name)
        {
            // The base returns itself for any name, including null.
            return this;
        }
        
        public virtual void UpgradeSubSettingsConfiguration()
        {
            // The base version always throws, so only subclasses that override it support the
            // upgrade.
            throw new Exception( StringResolver.axq( 1787405993 ) );
        }
    }
}
