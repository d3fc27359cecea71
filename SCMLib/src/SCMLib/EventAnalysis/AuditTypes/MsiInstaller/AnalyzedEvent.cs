using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using SCMLib.Properties;

namespace SCMLib.EventAnalysis.AuditTypes.MsiInstaller
{
    [Serializable]
    internal sealed class AnalyzedEvent : AnalyzedEventBase<MsiInstallerEvent>
    {
        public AnalyzedEvent(MsiInstallerEvent ee) : base(ee)
        {
        }

        protected string programName = null;
        protected override void AnalyzeEvent()
        {
            ObjectTypeValue = Resources.Prog;
            this.programName = Funcs.UnescapeString(someEvent.GetProductName());

            // Example: "Tool v.2.1" becomes "Tool". The check is pos > 0, so a name that begins
            // with " v." is left whole.
            int pos = this.programName.IndexOf( " v.");
            if (pos > 0)
            {
                this.programName = this.programName.Remove(pos);
            }
            // if architecture exists in the name string, remove it
            int pos2 = this.programName.IndexOf(Resources.MSIarchSubstring);
            if (pos2 > 0)
            {
                // Everything from the first occurrence of Resources.MSIarchSubstring onward is
                // dropped, and Trim then removes the spaces left at the ends.
                this.programName = this.programName.Substring(0, pos2);
            }            
            this.programName = this.programName.Trim();

            // Any id other than 11707 or 11724 leaves the change type as it was.
            if (someEvent.EventId == 11707)//the event installation
            {
                changeTypeValue = EllaVanLib.DataBase.ChangeType.Create;
            }
            else if (someEvent.EventId == 11724)//the event uninstall
            {
                changeTypeValue = EllaVanLib.DataBase.ChangeType.Remove;
            }
        }
        public SCChangeElem BuildMsiChange()
        {
            SCChangeElem changeElem = new SCChangeElem();
            string who = Funcs.UnescapeString(someEvent.Domain + SCMLib.Properties.Resources.DomainUserDelimiter + someEvent.User);
            changeElem.hWhoChanged[who] = someEvent.Time;
            changeElem.strObjectPath = Funcs.UnescapeString(ObjectPath);
            changeElem.ctChangeType = ChangeTypeValue;
            changeElem.strObjectType = ObjectTypeValue;
            changeElem.when = someEvent.Time;

            return changeElem;
        }
        public override string ObjectPath
        {
            get
            {
                // Example: with the name "Tool", the path is the Prog type text, then "://", then
                // "Tool".
                return string.Format("{0}://{1}", ObjectTypeValue, this.programName);
            }
        }
    }
}
