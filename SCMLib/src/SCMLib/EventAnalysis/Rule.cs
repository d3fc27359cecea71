/*
 * Describes how one object property is audited and displayed. The copy constructor deep-copies the
 * display template and the value display list through Funcs.DeepCopy and assigns the other fields
 * directly.
 */
using EllaVanLib.DataBase.FS;
using EllaVanLib.DataBase.SC;
using SCMLib.TaskInfo.Version2;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;


namespace SCMLib.EventAnalysis
{
    [Serializable]
    [XmlInclude(typeof(RegistryLinkRule))]
    public class Rule
    {
        public string ObjectName;
        public string PropertyName;
        public string PropertyDisplayName;
        public StringTemplate DisplayTemplate;
        public List<PropertyValue> valueDisplayNames = new List<PropertyValue>();
        public string dbObjectType;
        public WMIAuditType auditType;
        public WMISCMValueType propertyType;
        public AuditType flags;

        public Rule() { }

        /// <summary>
        /// A null rule throws NullReferenceException.
        /// </summary>
        public Rule(Rule rule)
        {
            this.ObjectName = rule.ObjectName;
            this.PropertyName = rule.PropertyName;
            this.PropertyDisplayName = rule.PropertyDisplayName;
            this.flags = rule.flags;
            this.valueDisplayNames = Funcs.DeepCopy<List<PropertyValue>>(rule.valueDisplayNames);
            this.DisplayTemplate = Funcs.DeepCopy<StringTemplate>(rule.DisplayTemplate);
            this.dbObjectType = rule.dbObjectType;
            this.auditType = rule.auditType;
            this.propertyType = rule.propertyType;
        }
    }
}
