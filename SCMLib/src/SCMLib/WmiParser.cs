/*
 * Turns WMI object snapshots and property changes into display-ready change records driven by a
 * Rule. ParseObject builds an object's display name from the rule's template and, for
 * registry-link rules, fills in each registry record's key and value templates.
 * ParsePropertyModified picks a diff strategy from the rule's property type: key=>value lists,
 * delimited multisets, security descriptors or a plain single value. It then maps names and values
 * through the rule's display names and wraps each detail in an ExtChange that carries its own copy
 * of the rule. The translator and previous version given at construction are used only by the
 * security-descriptor diff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using System.Text.RegularExpressions;

using System.Security.AccessControl;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using SCMLib.EventAnalysis;
using SCMLib.DataCollecting;

namespace SCMLib
{
    public partial class WMIParser
    {
        /// <summary>
        /// Passed to every SDDLVisualizer built in ParseObjDacl.
        /// </summary>
        IIdentityTranslator _iiTranslator;
        /// <summary>
        /// Chooses how the old security descriptor string is parsed: when it equals Globals.Sccr30
        /// the old value is read as SDDL text, otherwise as hex-encoded binary.
        /// </summary>
        Version _prevVersion;

        public WMIParser(IIdentityTranslator iit, Version prevVersion)
        {
            _iiTranslator = iit;
            _prevVersion = prevVersion;
        }

        /// <summary>
        /// Returns false when rule is null or the display name cannot be generated, and then leaves
        /// strObjName, strDBObjectType and Multu unchanged. On success those three are set from
        /// rule. Registry templates on rule_ are filled in even when some of them fail; such
        /// failures are only traced and do not change the result.
        /// </summary>
        public bool ParseObject(WMIObject curObj, Rule rule, ref string strObjName, ref string strDBObjectType, ref WMISCMValueType Multu, ref Rule rule_)
        {
            if (rule == null)
                return false;
            List<string> list = new List<string>();
            try
            {
                // Values are unescaped and collected in propertyList order so the array handed to
                // Generate lines up with the template's property list.
                foreach (string propert in rule.DisplayTemplate.propertyList)
                {
                    list.Add(Funcs.UnescapeString(curObj.FindPropertyNoCase(propert).GetStrValue()));
                }
                strObjName = rule.DisplayTemplate.Generate(list.ToArray()) ;
            }
            catch (Exception e)
            {
                // Any exception while reading properties or generating the name is traced with the
                // template text and aborts the whole parse.
                string templ = null;
                if (rule.DisplayTemplate != null)
                    templ = rule.DisplayTemplate.template;
                Tracer.TraceFormatInfo("Failed to generate object display name for WMI objects [{0} and {1}]", templ, e);
                return false;
            }
            strDBObjectType = rule.dbObjectType;
            Multu = rule.propertyType;
            // The registry step tests rule_, not rule, so registry templates are filled only when
            // the caller passes a RegistryLinkRule in that argument.
            if (rule_ is RegistryLinkRule)
            {
                RegistryLinkRule ru = (RegistryLinkRule)rule_;
                // Each record's key and value templates are overwritten in place with the
                // generated strings, so the results reach the caller through rule_.
                foreach (RegistryRecord reg in ru.registryRecords)
                {
                    list = new List<string>();
                    if (reg.registryKey != null)
                    {
                        try
                        {
                            foreach (string propert in reg.registryKey.propertyList)
                            {
                                // Regex.Escape stops characters in property values from acting as
                                // regex metacharacters in the generated key text.
                                list.Add(Regex.Escape(curObj.FindPropertyNoCase(propert).GetStrValue()));
                            }
                            reg.registryKey.template = reg.registryKey.Generate(list.ToArray());
                        }
                        catch (Exception e)
                        {
                            string templ = null;
                            if (reg.registryKey != null)
                                templ = reg.registryKey.template;
                            Tracer.TraceFormatInfo("Failed to generate object display name for Registry Keys [{0} and {1}]", templ, e);
                            // A failed key also skips this record's value and moves on to the next
                            // record.
                            continue;
                        }
                    }
                    if (reg.registryValue != null)
                    {
                        // The list is reused, so it is cleared before the value's properties are
                        // collected.
                        list.Clear();
                        try
                        {
                            foreach (string propert in reg.registryValue.propertyList)
                            {
                                list.Add(Regex.Escape(curObj.FindPropertyNoCase(propert).GetStrValue()));
                            }
                            reg.registryValue.template = reg.registryValue.Generate(list.ToArray());
                        }
                        catch (Exception e)
                        {
                            string templ = null;
                            if (reg.registryValue != null)
                                templ = reg.registryValue.template;
                            // A failed value is only traced; the loop goes on and the method still
                            // returns true.
                            Tracer.TraceFormatInfo("Failed to generate object display name for Registry Values [{0} and {1}]", templ, e);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns one ExtChange per difference found between strOldValue and strNewValue for
        /// strPropName, or an empty list when rule is null. splitMultiValue matters only for the
        /// two delimited multi-string types, and ct only for security descriptors.
        /// </summary>
        public List<ExtChange> ParsePropertyModified(Rule rule, string strPropName, string strOldValue, string strNewValue, bool splitMultiValue, ChangeType ct)
        {
            List<ExtChange> ch = new List<ExtChange>();
            List < SCChangeDetails > details = new List<SCChangeDetails>();
            if (rule == null)
                return ch;

            // Template detail holding the raw values; each branch below either uses it directly or
            // derives its own details from it.
            SCChangeDetails details_ = new SCChangeDetails();
            details_.strPropName = strPropName;
            details_.strNewVal = strNewValue;
            details_.strOldVal = strOldValue;

            switch (rule.propertyType)
            {
                case WMISCMValueType.srISMultyString:
                    // Only the raw strings are passed, because keys and values are unescaped
                    // inside ParseMultiSZ; this branch and the ACL branch apply no display-name
                    // mapping.
                    details = ParseMultiSZ(details_.strOldVal, details_.strNewVal);
                    break;
                case WMISCMValueType.srIsMultyString:
                    // The two multi-string variants differ only in the delimiter; display names
                    // are applied after the split, so each value is mapped on its own.
                    details = SameTypeParseMulti(details_, Globals.sdsSeperatorSZ, splitMultiValue);
                    ProcessValueDisplayName(details, rule);
                    break;
                case WMISCMValueType.srIsMultyStringEx:
                    details = SameTypeParseMulti(details_, Globals.sdsSeperatorSZEx, splitMultiValue);
                    ProcessValueDisplayName(details, rule);
                    break;
                case WMISCMValueType.srISObjAcl:
                    details = ParseObjDacl(details_, _iiTranslator);
                    break;
                default:
                    // Single values are unescaped before display mapping, so valueDisplayNames are
                    // compared against unescaped text.
                    details_.strNewVal = Funcs.UnescapeString(details_.strNewVal);
                    details_.strOldVal = Funcs.UnescapeString(details_.strOldVal);
                    ProcessValueDisplayName(details_, rule);
                    details.Add(details_);
                    break;
            }

            if (rule.propertyType == WMISCMValueType.srISObjAcl)
            {
                foreach (SCChangeDetails scval in details)
                {
                    var e = new ExtChange(scval);
                    // Each change gets its own deep copy of the rule, so setting auditType below
                    // affects only that change and not the shared rule.
                    e.Rule = Funcs.DeepCopy(rule);
                    // Only the SACL detail of a Modified change is marked as a Read audit; the
                    // access and owner/group details keep the rule's audit type.
                    if (scval.strPropName == Globals.WMISDStoDisplayNameMapping[WMISDPart.WMISDP_SACL] && ct == ChangeType.Modified)
                    {
                        e.Rule.auditType = WMIAuditType.Read;
                    }
                    ch.Add(e);
                }
            }
            else
            {
                foreach (SCChangeDetails scval in details)
                {
                    var e = new ExtChange(scval);
                    e.Rule = Funcs.DeepCopy(rule);
                    ch.Add(e);
                }

            }
            return ch;
        }

        private void ProcessValueDisplayName(List<SCChangeDetails> ls, Rule rule)
        {
            foreach(var d in ls)
            {
                ProcessValueDisplayName(d, rule);
            }    
        }

        /// <summary>
        /// Replaces the property name with the rule's display name when one is set, then maps the
        /// old and new values through valueDisplayNames. Entries are checked in order against the
        /// current value, so a value already replaced can be replaced again by a later entry whose
        /// value matches it.
        /// </summary>
        private void ProcessValueDisplayName(SCChangeDetails det, Rule rule)
        {
            if (rule.PropertyDisplayName != null)
            {
                det.strPropName = rule.PropertyDisplayName;
            }

            foreach (var vdn in rule.valueDisplayNames)
            {
                if (vdn.value == det.strNewVal)
                    det.strNewVal = vdn.displayValue;
                if (vdn.value == det.strOldVal)
                    det.strOldVal = vdn.displayValue;
            }
        }

        /// <summary>
        /// With reverseText the string is parsed as SDDL. Otherwise a non-empty string is decoded
        /// from hex into binary form read from offset 0, and an empty string is parsed as empty
        /// SDDL.
        /// </summary>
        private static RawSecurityDescriptor RawSDParse(string strval, bool reverseText)
        {
            if (reverseText)
            {
                return new RawSecurityDescriptor(strval);
            }
            else if (!string.IsNullOrEmpty(strval))
            {
                return new RawSecurityDescriptor(SoapHexBinary.Parse(strval).Value, 0);
            }
            else
                return new RawSecurityDescriptor(string.Empty);
        }

        /// <summary>
        /// Diffs two security descriptors section by section. Each old value is rendered from old
        /// minus new and each new value from new minus old, using LocalizableRegistryRights for
        /// that section's parts. A section yields a detail only if either rendering is non-empty.
        /// For example, if the Access rendering of old minus new is empty and that of new minus old
        /// is not, one detail named for access permissions results, with a null old value.
        /// </summary>
        private List<SCChangeDetails> ParseObjDacl(SCChangeDetails details, IIdentityTranslator iiTranslator)
        {
            // Maps each reported display name to the descriptor sections rendered for it; owner
            // and group share one entry.
            Dictionary<string, AccessControlSections> dict = new Dictionary<string, AccessControlSections>();
            dict[Globals.WMISDStoDisplayNameMapping[WMISDPart.WMISDP_ACLNonSD]] = AccessControlSections.Owner | AccessControlSections.Group;
            dict[Globals.WMISDStoDisplayNameMapping[WMISDPart.WMISDAccessPermission]] = AccessControlSections.Access;
            dict[Globals.WMISDStoDisplayNameMapping[WMISDPart.WMISDP_SACL]] = AccessControlSections.Audit;
            List<SCChangeDetails> list = new List<SCChangeDetails>();

            string strOldRawSD = Funcs.UnescapeString(details.strOldVal);
            if (strOldRawSD == null)
                strOldRawSD = string.Empty;
            string strNewRawSD = Funcs.UnescapeString(details.strNewVal);
            if (strNewRawSD == null)
                strNewRawSD = string.Empty;

            // Only the old value depends on the previous version's format; the new value is always
            // parsed as hex binary.
            RawSecurityDescriptor rsdOld = RawSDParse(strOldRawSD, _prevVersion == Globals.Sccr30);
            RawSecurityDescriptor rsdNew = RawSDParse(strNewRawSD, false);

            SDDLVisualizer v1 = new SDDLVisualizer(iiTranslator, rsdOld) - new SDDLVisualizer(iiTranslator, rsdNew);
            SDDLVisualizer v2 = new SDDLVisualizer(iiTranslator, rsdNew) - new SDDLVisualizer(iiTranslator, rsdOld);

            foreach (string s in dict.Keys)
            {
                SCChangeDetails ch = new SCChangeDetails();
                ch.strPropName = s;
                ch.strOldVal = v1.ToString(typeof(LocalizableRegistryRights), dict[s]);
                ch.strNewVal = v2.ToString(typeof(LocalizableRegistryRights), dict[s]);
                // Empty renderings become null, so the check below treats missing and empty alike
                // as no difference.
                if (ch.strOldVal != null && ch.strOldVal.Length == 0)
                    ch.strOldVal = null;
                if (ch.strNewVal != null && ch.strNewVal.Length == 0)
                    ch.strNewVal = null;
                if (ch.strOldVal != null || ch.strNewVal != null)
                {
                    ch.bMulti = true;
                    list.Add(ch);
                }
            }            
            return list;
        }

        /// <summary>
        /// Compares old and new as multisets of delimited, unescaped values, so order is ignored
        /// and duplicates count. For example, old a,b,b and new b,c give counts {a:1,b:2} and
        /// {b:1,c:1}, so a and one b are removed and c is added. With bSplitDetails each removed or
        /// added occurrence becomes its own detail. Otherwise removals and additions are joined
        /// with the delimiter into one detail, here old holding a and b and new c. Without the
        /// split, one detail is returned even when nothing differs, with both values null.
        /// </summary>
        private List<SCChangeDetails> SameTypeParseMulti(SCChangeDetails details, String strDelimiter, bool bSplitDetails)
        {
            List<SCChangeDetails> ret = new List<SCChangeDetails>();
            string[] oldvals = new string[] { };
            string[] newvals = new string[] { };
            if (details.strOldVal != null)
                oldvals = details.strOldVal.Split(new string[] { strDelimiter }, StringSplitOptions.None);
            if (details.strNewVal != null)
                newvals = details.strNewVal.Split(new string[] { strDelimiter }, StringSplitOptions.None);

            int i;
            string unescapedVal;
            Dictionary<string, int> dicTmpOld = new Dictionary<string, int>();
            foreach (string _Val in oldvals)
            {
                unescapedVal = Funcs.UnescapeString(_Val);
                if (!dicTmpOld.ContainsKey(unescapedVal))
                    dicTmpOld[unescapedVal] = 0;
                dicTmpOld[unescapedVal]++;
            }

            Dictionary<string, int> dicTmpNew = new Dictionary<string, int>();
            foreach (string _Val in newvals)
            {
                unescapedVal = Funcs.UnescapeString(_Val);
                if (!dicTmpNew.ContainsKey(unescapedVal))
                    dicTmpNew[unescapedVal] = 0;
                dicTmpNew[unescapedVal]++;
            }

            string sOld = null, sNew = null;
            foreach (var pair in dicTmpOld)
            {
                int cnt;
                if (!dicTmpNew.TryGetValue(pair.Key, out cnt))
                    cnt = 0;
                // Runs only when the old count exceeds the new one and adds the surplus; a zero or
                // negative difference adds nothing.
                for (i = 0; i < pair.Value - cnt; i++)
                {
                    if (bSplitDetails)
                    {
                        SCChangeDetails ch = new SCChangeDetails();
                        ch.strPropName = details.strPropName;
                        ch.strOldVal = pair.Key;
                        ch.strNewVal = null;
                        ch.bMulti = true;
                        ret.Add(ch);
                    }
                    else
                    {
                        // sOld stays null until the first removal, so no removals means a null old
                        // value; each later item is prefixed with the delimiter.
                        if (sOld == null)
                            sOld = string.Empty;
                        else
                            sOld += strDelimiter;
                        sOld += pair.Key;
                    }
                }
            }

            foreach (var pair in dicTmpNew)
            {
                int cnt;
                if (!dicTmpOld.TryGetValue(pair.Key, out cnt))
                    cnt = 0;
                for (i = 0; i < pair.Value - cnt; i++)
                {
                    if (bSplitDetails)
                    {
                        SCChangeDetails ch = new SCChangeDetails();
                        ch.strPropName = details.strPropName;
                        ch.strOldVal = null;
                        ch.strNewVal = pair.Key;
                        ch.bMulti = true;
                        ret.Add(ch);
                    }
                    else
                    {
                        if (sNew == null)
                            sNew = string.Empty;
                        else
                            sNew += strDelimiter;
                        sNew += pair.Key;
                    }
                }
            }
            if (!bSplitDetails)
            {
                SCChangeDetails ch = new SCChangeDetails();
                ch.strPropName = details.strPropName;
                ch.strOldVal = sOld;
                ch.strNewVal = sNew;
                ch.bMulti = true;
                ret.Add(ch);
            }
            return ret;
        }


        /// <summary>
        /// Diffs semicolon-separated key=&gt;value lists, dropping empty segments and unescaping
        /// keys and values; a later duplicate key overwrites an earlier one. Results come in three
        /// groups: keys only in old (old value only), keys in both with different values, then keys
        /// only in new (new value only). Equal pairs produce nothing. For example, old
        /// A=&gt;1;B=&gt;2 and new B=&gt;3;C=&gt;4 give A removed, B changed from 2 to 3, and C
        /// added, with each key used as the property name.
        /// </summary>
        List<SCChangeDetails> ParseMultiSZ(string strOldVal, string strNewVal)
        {
            List<SCChangeDetails> ret = new List<SCChangeDetails>();

            string[] oldvals = new string[] { };
            string[] newvals = new string[] { };
            if (strOldVal != null)
                oldvals = strOldVal.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (strNewVal != null)
                newvals = strNewVal.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            Dictionary<string, string> dictOld = new Dictionary<string, string>();
            Dictionary<string, string> dictNew = new Dictionary<string, string>();

            string[] keyVal;
            foreach (string _Val in oldvals)
            {
                keyVal = _Val.Split(new string[] { "=>" }, StringSplitOptions.None);
                dictOld[Funcs.UnescapeString(keyVal[0])] = Funcs.UnescapeString(keyVal[1]);
            }


            foreach (string _Val in newvals)
            {
                keyVal = _Val.Split(new string[] { "=>" }, StringSplitOptions.None);
                dictNew[Funcs.UnescapeString(keyVal[0])] = Funcs.UnescapeString(keyVal[1]);
            }

            foreach (var pair in dictOld)
            {
                if (!dictNew.ContainsKey(pair.Key))
                {
                    SCChangeDetails ch = new SCChangeDetails();
                    ch.strPropName = pair.Key;
                    ch.strOldVal = pair.Value;
                    ret.Add(ch);
                }
                else if (dictNew[pair.Key] != dictOld[pair.Key])
                {
                    SCChangeDetails ch = new SCChangeDetails();
                    ch.strPropName = pair.Key;
                    ch.strOldVal = pair.Value;
                    ch.strNewVal = dictNew[pair.Key];
                    ret.Add(ch);
                }
            }

            foreach (var pair in dictNew)
            {
                if (!dictOld.ContainsKey(pair.Key))
                {
                    SCChangeDetails ch = new SCChangeDetails();
                    ch.strPropName = pair.Key;
                    ch.strNewVal = pair.Value;
                    ret.Add(ch);
                }
            }

            return ret;
        }

    }
}
