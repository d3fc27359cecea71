using System;

namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// A rule's display text for one raw value of a property (e.g. "2" shown as "Automatic").
    /// </summary>
    [Serializable]
    public class PropertyValue
    {
        public string value;
        public string displayValue;
    }
}
