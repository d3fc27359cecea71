using System;
using System.Collections;

using EllaVanLib.DataBase.SC;

using SCMLib.EventAnalysis;
using SCMLib.TaskInfo.Version2;

namespace SCMLib
{
    /// <summary>
    /// Расширенная информация об изменениях, причиной которых явилось какое-либо изменение
    /// </summary>
    [Serializable()]
    public class ExtChange
    {
        public ExtChange()
        {
        }
        public ExtChange(SCChangeDetails sccd)
        {
            Change = new SCChangeElem();
            Change.arrDetails = new ArrayList();
            Change.arrDetails.Add(sccd);
        }
        SCChangeElem change;
        Rule rule;
        AuditType audit = new AuditType();
        #region properties
        object payload;
        /// <summary>
        /// available change of a servers
        /// </summary>
        public SCChangeElem Change 
        {
            get { return change; }
            set { change = value; }
        }
        /// <summary>
        /// the rule that it was matched to
        /// </summary>
        public Rule Rule 
        {
            get { return rule; }
            set { rule = value; }
        }
        public AuditType Audit
        {
            get { return audit; }
            set { audit = value; }
        }
        public object Payload
        {
            get { return payload; }
            set { payload = value; }
        }
        #endregion
    }
}
