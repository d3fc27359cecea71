using System;
using EllaVanLib.DataBase.SC;
using SCMLib.Properties;

namespace SCMLib.EventAnalysis.AuditTypes.ScheduledTasks
{
    [Serializable]
    internal sealed class AnalyzedTaskEvent : AnalyzedEventBase<ScheduledTaskEvent>
    {
        public AnalyzedTaskEvent(ScheduledTaskEvent ee) : base(ee)
        {
        }

        protected string taskName = null;
        protected override void AnalyzeEvent()
        {
            objectTypeValue = Resources.TS;
            // Example: "\Folder\Task" becomes "Folder\Task"; backslashes inside the path are kept.
            this.taskName = someEvent.SubjectValue().TrimStart('\\');

            // Ids not listed leave ChangeTypeValue unchanged.
            switch (someEvent.EventId)
            {
                case 106://addition
                case 4698://addition
                    ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Create;
                    break;
                case 141://deletion
                case 4699://deletion
                    ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Remove;
                    break;

                case 140:
                case 142:
                case 4700:
                case 4701:
                case 4702:
                    ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
                    break;
            }
        }
        public override string ObjectPath
        {
            get
            {
                return string.Format("{0}://{1}", ObjectTypeValue, this.taskName);
            }
        }
        public SCChangeElem BuildScheduledTaskChange()
        {
            EllaVanLib.DataBase.SC.SCChangeElem changeElem = new EllaVanLib.DataBase.SC.SCChangeElem();
            string objWhoChanged = Funcs.UnescapeString(someEvent.Domain + SCMLib.Properties.Resources.DomainUserDelimiter + someEvent.User);
            if (!string.IsNullOrEmpty(someEvent.ObjectValue()))
            {
                objWhoChanged = someEvent.ObjectValue();
            }
            changeElem.hWhoChanged[objWhoChanged] = someEvent.Time;
            changeElem.strObjectPath = Funcs.UnescapeString(ObjectPath);
            changeElem.ctChangeType = ChangeTypeValue;
            changeElem.strObjectType = ObjectTypeValue;

            changeElem.when = someEvent.Time;

            return changeElem;
        }
    }
}
