/*
 * Turns a system start or stop event into one change of the fixed "Computer state" object.
 * AnalyzeEvent sets the type, the change type Modify and a single detail holding the old and new
 * state. BuildComputerStateChange then packs these into an SCChangeElem stamped with the event
 * time.
 */
using System;
using SCMLib.EventAnalysis.ObjectAccess;

namespace SCMLib.EventAnalysis.AuditTypes.ComputerState
{
    [Serializable]
    internal sealed class AnalyzedEvent : AnalyzedEventBase<SystemStartStopEvent>
    {
        public AnalyzedEvent(SystemStartStopEvent ee) : base(ee)
        {
        }

        protected override void AnalyzeEvent()
        {

            ObjectTypeValue = "Computer state";
            ChangeTypeValue = EllaVanLib.DataBase.ChangeType.Modify;
            EllaVanLib.DataBase.SC.SCChangeDetails details = new EllaVanLib.DataBase.SC.SCChangeDetails();
            details.strPropName =  "Computer state";
            string newVal = null;
            string oldVal = null;
            // 6005 means started and 6006 means stopped, with the opposite text as the old value;
            // for any other id both values stay null and the detail is still added.
            if (someEvent.EventId == 6005)
            {
                newVal = "Service has been started";
                oldVal = "Service has been stopped";
            }
            else if (someEvent.EventId == 6006)
            {
                newVal = "Service has been stopped";
                oldVal = "Service has been started";
            }
            details.strNewVal = newVal;
            details.strOldVal = oldVal;
            details.when = someEvent.Time;
            detailsList.Add(details);

        }
        public EllaVanLib.DataBase.SC.SCChangeElem BuildComputerStateChange()
        {
            
            EllaVanLib.DataBase.SC.SCChangeElem changeElem = new EllaVanLib.DataBase.SC.SCChangeElem();                       
            // No account is recorded for this change; the Not applicable text is the who-changed
            // key, mapped to the event time.
            string whoChanged =  Properties.Resources.NotApplicable;
            changeElem.hWhoChanged[whoChanged] = someEvent.Time;
            changeElem.strObjectPath = ObjectPath;
            changeElem.ctChangeType = ChangeTypeValue;
            changeElem.strObjectType = ObjectTypeValue;
           
            changeElem.when = someEvent.Time;
            changeElem.arrDetails.AddRange(detailsList);
            return changeElem;
        }
        public override string ObjectPath
        {
            get
            {
                // Constant path, so every start and stop event is recorded against the same
                // object.
                return "Computer state";
            }
        }
    }
}
