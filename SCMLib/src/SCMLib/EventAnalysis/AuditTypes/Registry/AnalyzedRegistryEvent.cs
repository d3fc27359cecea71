/*
 * Turns one registry audit event into change records. AnalyzeEvent classifies the access mask as
 * modify, create, remove or open, and may attach access details. ConvertToChange then builds a
 * change element from that result, rewriting kernel registry roots into hive names and adding
 * value details for event id 4657. The static prefix table is shared by all instances and is only
 * read after the static constructor fills it.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using SCMLib.DataCollecting;
using SCMLib.EventAnalysis.ObjectAccess;
using SCMLib.Properties;

namespace SCMLib.EventAnalysis.AuditTypes.Registry
{
    [Serializable]
    public class AnalyzedRegistryEvent : AnalyzedEventBase<RegistryEvent>
    {
        public AnalyzedRegistryEvent(RegistryEvent ee) : base(ee)
        {
        }

        /// <summary>
        /// Maps kernel-style registry roots to hive names; the case-insensitive comparer matches
        /// the case-insensitive StartsWith used in ConvertToChange.
        /// </summary>
        private static Dictionary<string, string> registryPrefixes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static AnalyzedRegistryEvent()
        {
            registryPrefixes.Add(@"\REGISTRY\MACHINE", "HKEY_LOCAL_MACHINE");
            registryPrefixes.Add(@"\REGISTRY\USER", "HKEY_USERS");
        }
        protected override void AnalyzeEvent()
        {
            // Write-type rights are tested before DELETE, so a mask holding both KEY_SET_VALUE and
            // DELETE is recorded as a change, not a removal; a zero mask leaves ChangeTypeValue
            // untouched.
            if (Funcs.HasAnyOfFlags((REGSAM)someEvent.EffectiveMask, REGSAM.KEY_CREATE_SUB_KEY, REGSAM.KEY_SET_VALUE, REGSAM.WRITE_DAC, REGSAM.WRITE_OWNER))
            {
                //key is Modified
                if (someEvent.EtValue == EllaVanLib.DataBase.FS.EventType.Success)
                {
                    // Only a successful write counts as Modify; any other event result falls to
                    // the else branch and is recorded as Create.
                    this.ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;

                    // WRITE_DAC is tested first, so a mask with both WRITE_DAC and WRITE_OWNER
                    // gets only the object access details, never the owner details.
                    if (Funcs.HasAnyOfFlags((REGSAM)someEvent.EffectiveMask, REGSAM.WRITE_DAC))
                    {
                        AddDetails(CommandTemplates.CreateObjectAccessDetails(), someEvent.Time);
                    }
                    else if (Funcs.HasAnyOfFlags((REGSAM)someEvent.EffectiveMask, REGSAM.WRITE_OWNER))
                    {
                        AddDetails(CommandTemplates.CreateOwnerAccessDetails(), someEvent.Time);
                    }

                }
                else
                {
                    this.ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Create;
                }
            }
            else if (Funcs.HasAnyOfFlags((REGSAM)someEvent.EffectiveMask, REGSAM.DELETE))
            {
                this.ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Remove;
            }
            else if (someEvent.EffectiveMask != 0)
            {
                ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Open;
            }
        }
        /// <summary>
        /// Returns the name as logged, still escaped; ConvertToChange unescapes it and maps its
        /// root prefix.
        /// </summary>
        public override string ObjectPath
        {
            get
            {
                return someEvent.ObjectName;
            }
        }
        /// <summary>
        /// The returned list holds either zero or one element, so an event that yields no change
        /// simply contributes nothing.
        /// </summary>
        public List<EllaVanLib.DataBase.SC.SCChangeElem> ConvertToChange()
        {
            List<SCChangeElem> list = new List<SCChangeElem>();
            EllaVanLib.DataBase.SC.SCChangeElem changeElem = new EllaVanLib.DataBase.SC.SCChangeElem();
            string objWhoChanged = Funcs.UnescapeString(someEvent.Domain + SCMLib.Properties.Resources.DomainUserDelimiter + someEvent.User);
            // The key is the unescaped domain and user joined by the resource delimiter, mapped to
            // the event time.
            changeElem.hWhoChanged[objWhoChanged] = someEvent.Time;
            changeElem.strObjectPath = Funcs.UnescapeString( ObjectPath);
            if (changeElem.strObjectPath != null)
            {
                // Example: "\registry\machine\SOFTWARE\Foo" becomes
                // "HKEY_LOCAL_MACHINE\SOFTWARE\Foo"; the break stops after the first matching
                // root.
                foreach(string shortVariant in registryPrefixes.Keys)
                {
                    if (changeElem.strObjectPath.StartsWith(shortVariant, StringComparison.OrdinalIgnoreCase))
                    {
                        changeElem.strObjectPath = changeElem.strObjectPath.Remove(0, shortVariant.Length);
                        changeElem.strObjectPath = registryPrefixes[shortVariant] + changeElem.strObjectPath;
                        break;
                    }
                }
            }
            
            changeElem.ctChangeType = ChangeTypeValue;
            changeElem.strObjectType = ObjectTypeValue;

            changeElem.when = someEvent.Time;
            // For this event id, details are built from the parsed base event rather than from
            // DetailsList, so the cast requires GetBaseEvent to return an ObjectAccessEventParser.
            if (someEvent.EventId == 4657)
            {
                ObjectAccessEventParser regmodifEvent = (ObjectAccessEventParser)someEvent.GetBaseEvent();
                // When both strings are equal, the detail keeps GetRequestedMask as old value and
                // GetExtraData as new value, with a header formatted from the object type and
                // GetUsedMask.
                if (regmodifEvent.GetUsedMask() == regmodifEvent.GetProperty())
                {
                    EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                    details.strOldVal = regmodifEvent.GetRequestedMask();
                    details.strNewVal = regmodifEvent.GetExtraData();
                    details.strPropName =  string.Format( Resources.RegDetailsEntryHeaderValueChange, regmodifEvent.GetObjectType(), regmodifEvent.GetUsedMask());
                    details.when = regmodifEvent.Time;
                    changeElem.arrDetails.Add(details);
                }
                else if (regmodifEvent.GetProperty() == "(value not set)")
                {
                    // GetProperty holds the placeholder text here, so only an old value is
                    // recorded.
                    EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                    details.strOldVal = regmodifEvent.GetRequestedMask();
                    details.strPropName = string.Format(Resources.RegDetailsEntryHeaderValueChange, regmodifEvent.GetObjectType(), regmodifEvent.GetUsedMask());
                    details.when = regmodifEvent.Time;
                    changeElem.arrDetails.Add(details);
                }
                else if (regmodifEvent.GetUsedMask() == "(value not set)")
                {
                    // GetUsedMask holds the placeholder text here, so only a new value is recorded
                    // and the header names GetProperty instead.
                    EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
                    details.strNewVal = regmodifEvent.GetExtraData();
                    details.strPropName = string.Format(Resources.RegDetailsEntryHeaderValueChange, regmodifEvent.GetObjectType(), regmodifEvent.GetProperty());
                    details.when = regmodifEvent.Time;
                    changeElem.arrDetails.Add(details);
                }
                // The element is added for this event id even when none of the three cases matched
                // and it carries no details.
                list.Add(changeElem);
            }
            else if( someEvent.EventId!= 4663
                || DetailsList.Count != 0)
            {
                // Every other event id is emitted; event id 4663 is dropped unless DetailsList has
                // entries.
                changeElem.arrDetails.AddRange(DetailsList);
                list.Add(changeElem);
            }
            return list;
        }
    }
}
