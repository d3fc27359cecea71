using System;

namespace SCMLib
{
    /// <summary>
    /// One property of a WMI object read from a snapshot line (<c>name~value</c>), with the value
    /// it had in the earlier snapshot when the two differ.
    /// </summary>
    [Serializable]
    public class WMIObjectProperty
    {
        protected string m_strName;
        protected string m_strValue;
        protected string m_strOldValue;

        public WMIObjectProperty()
        {
        }

        public WMIObjectProperty(string strName, string strValue)
        {
            m_strName = strName;
            m_strValue = strValue;
        }

        public WMIObjectProperty(WMIObjectProperty prop)
        {
            m_strName = prop.m_strName;
            m_strValue = prop.m_strValue;
            m_strOldValue = prop.m_strOldValue;
        }

        public string GetStrName()
        {
            return m_strName;
        }

        public string GetStrValue()
        {
            return m_strValue;
        }

        public string GetStrOldValue()
        {
            return m_strOldValue;
        }

        public void SetStrOldValue(string strOldValue)
        {
            m_strOldValue = strOldValue;
        }
    }
}
