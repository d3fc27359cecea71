/*
 * XML-serializable description of properties to omit from changes after an upgrade. Each
 * UpgradeAction names the versions it applies to and holds a list of OmitEntry rules. The versions
 * are kept as strings and exposed as Version objects. UpgradeOmits holds the full list, which
 * OmitUpgradeFilter reads from the embedded resource. OmitEntry.Mangle matches a change's object
 * type and path as case-insensitive regular expressions and removes matching properties.
 */
using System;

using System.Collections;
using System.Collections.Generic;

using System.Xml.Serialization;
using System.Text.RegularExpressions;
using EllaVanLib.DataBase.SC;


namespace SCMLib.Impl
{
[Serializable]
    public class UpgradeAction
    {
        [Serializable]
        public class OmitEntry
        {
            public string objectType;
            public string resourcePath;
            public string propertyName;
            public bool Mangle(ref SCChangeElem scce)
            {
                // A change whose type or path does not match is kept unchanged.
                if (!Regex.IsMatch(scce.strObjectType, objectType, RegexOptions.IgnoreCase) ||
                    !Regex.IsMatch(scce.strObjectPath, resourcePath, RegexOptions.IgnoreCase)
                    )
                    return true;
                List<SCChangeDetails> newDetails = new List<SCChangeDetails>();
                foreach (SCChangeDetails scd in scce.arrDetails)
                {
                    if (!Regex.IsMatch(scd.strPropName, propertyName, RegexOptions.IgnoreCase))
                    {
                        newDetails.Add(scd);
                    }
                }

                // Example: details {Description, Member} with propertyName "^Member$" leave
                // {Description}, so arrDetails is replaced. With propertyName "." every non-empty
                // name matches, nothing is left and the change is omitted. A matching change with
                // no details is also omitted.
                if (newDetails.Count == 0)
                {
                    return false;
                }
                if (newDetails.Count < scce.arrDetails.Count)
                {
                    scce.arrDetails = new ArrayList(newDetails);
                }

                return true;
            }

        }
        /// <summary>
        /// FromVersionString is the form the serializer reads and writes; FromVersion is ignored by
        /// XmlSerializer and converts on each access.
        /// </summary>
        List<string> fromVersion = new List<string>();

        public UpgradeAction()
        {
        }

        [XmlIgnore]
        public List<Version> FromVersion
        {
            get
            {
                // Builds a new list on each read, so adding to the result does not change the
                // action. A malformed string throws from the Version constructor.
                List<Version> res = new List<Version>();
                foreach (string ver in fromVersion)
                {
                    res.Add(new Version(ver));
                }
                return res;
            }
            set
            {
                List<string> res = new List<string>();
                foreach (Version v in value)
                {
                    res.Add(v.ToString());
                }
                fromVersion = res;
            }
        }

        public List<string> FromVersionString
        {
            get { return fromVersion; }
            set { fromVersion = value; }
        }

         List<OmitEntry> entries = new List<OmitEntry>();

        public List<OmitEntry> Entries
        {
            get
            {	
				// Recreated if it was set to null.
				if (entries == null)
                    entries = new List<OmitEntry>();
                return entries;
            }
            set { entries = value; }
        }
    }
    public class UpgradeOmits
    {
		public List<UpgradeAction> upgradeList = new List<UpgradeAction>();

        /// <summary>
        /// Builds a sample document with two versions and one entry and returns it as XML. The
        /// resource path goes through Regex.Escape so it is matched literally. string.Format with
        /// "{0}" returns its argument unchanged.
        /// </summary>
        public static string GenerateSample()
        {
            UpgradeOmits oo = new UpgradeOmits();
            UpgradeAction action = new UpgradeAction();
            {
                action.FromVersion = new List<Version>(new Version[] { new Version("3.0.195.3"), new Version("3.0.195.4") });
                action.Entries = new List<UpgradeAction.OmitEntry>();
                UpgradeAction.OmitEntry entry = new UpgradeAction.OmitEntry();
				{
						entry.objectType = "Forms";
						entry.propertyName = string.Format(@"{0}", "Unknown property: MSExchEdgeSyncRecipientsContainer");
						entry.resourcePath = string.Format(@"{0}", Regex.Escape(@"<DomainName>/System/Microsoft Exchange System Objects"));
				}
				action.Entries.Add(entry);
            }
            oo.upgradeList.Add(action);
            return Funcs.XmlSerialize(oo);
        }
    }
}
