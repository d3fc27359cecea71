/*
 * One audited item counted against a licence: its name and the kind of object it is. Stored in the
 * licence-enforcement file by LicEnforcementHelper through ProductLicInfo.
 */
using System;

namespace sessioninterfaces
{
    [Serializable]
    public class LicensedItem
    {
        private string _name;
        private string _type;

        public LicensedItem(string name, string type)
        {
            _name = name;
            _type = type;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Type
        {
            get { return _type; }
        }
    }
}
