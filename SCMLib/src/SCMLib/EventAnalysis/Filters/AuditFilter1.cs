/*
 * Assigns audit categories to changes that have none yet and never drops a change. The categories
 * come from the audit set deserialized at construction. The part of the path before the first dot
 * is matched as a case-insensitive regex against each category's object masks. A mask with no
 * property conditions adds the category's flags directly. Otherwise the object is looked up in the
 * WMI dump, and each property whose unescaped value matches its pattern adds the flags.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Streams;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.EventAnalysis.Filters
{
    public class AuditFilter1 : AlteringFilter<ExtChange>
    {
        private readonly AuditSet auditSet;
        private readonly WMIDump _wmiDump;
        private readonly List<ObjectMask> objFilterList = new List<ObjectMask>();

        public AuditFilter1(WMIDump dmp)
        {
            _wmiDump = dmp;
            auditSet = Funcs.XmlDeserialize<AuditSet>(AuditSet.GetAuditString());
        }

        protected override void Flush() { }

        protected override void Reset() { }

        protected override bool Mangle(ref ExtChange t)
        {
            // Changes that already have audit flags pass through unchanged.
            if (t.Audit != AuditType.None)
            {
                return true;
            }
            string str = t.Change.strObjectPath;
            // Split always yields at least one part, so str becomes the text before the first dot;
            // for example, "A.B" gives "A".
            string[] strArrays = t.Change.strObjectPath.Split(new char[] { '.' });
            if (strArrays.Length > 0)
            {
                str = strArrays[0];
            }
            WMIObject wMIObject = null;
            foreach (AuditSet.Category category in auditSet.Categories)
            {
                foreach (ObjectMask mask in category.masks)
                {
                    // objectName is used as a regex pattern, so unless the pattern is anchored it
                    // matches anywhere in the class name.
                    if (!Regex.IsMatch(str, mask.objectName, RegexOptions.IgnoreCase))
                    {
                        continue;
                    }
                    if (mask.propertyList.Count == 0)
                    {
                        t.Audit |= (AuditType)category.flags;
                    }
                    else
                    {
                        // The WMI object is looked up once per change, at the first matching mask
                        // with property conditions, and is reused for later masks.
                        if (wMIObject == null)
                        {
                            wMIObject = _wmiDump.FindObject(Funcs.EscapeString(t.Change.strObjectPath, false));
                        }
                    }
                    foreach (ObjectMask.PropertyEntry propertyEntry in mask.propertyList)
                    {
                        WMIObjectProperty wMIObjectProperty = wMIObject.FindPropertyNoCase(propertyEntry.propName);
                        if (!Regex.IsMatch(Funcs.UnescapeString(wMIObjectProperty.GetStrValue()), propertyEntry.propValue, RegexOptions.IgnoreCase))
                        {
                            continue;
                        }
                        t.Audit |= (AuditType)category.flags;
                    }
                }
            }
            // When Configuration.HasRegistryAudit reports true for the flags other than
            // RegistryGeneral, the RegistryGeneral bit is cleared.
            if (Configuration.HasRegistryAudit(t.Audit & ~(AuditType)ReportFlags.RegistryGeneral))
            {
                t.Audit &= ~(AuditType)ReportFlags.RegistryGeneral;
            }
            return true;
        }
    }
}
