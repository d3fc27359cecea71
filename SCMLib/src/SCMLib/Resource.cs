/*
 * Spellings of the rule file's markers. Those ending in a colon carry their value on the same
 * line, and each END_ marker closes the section its BEGIN_ marker opened. A change to any string
 * here changes which lines of existing rule files are recognised.
 */
namespace SCMLib
{
    /// <summary>
    /// The markers of a text rule file (read by RuleFileParser). A file holds object sections:
    /// <code>
    /// BEGIN_OBJECT: Win32_Service.Name
    /// OBJECT_HEADER: Service
    /// AUDITWMI: SERVICE
    /// BEGIN_CLASS: win32_service
    /// BEGIN_PROP: startmode
    /// auto = Automatic
    /// END_PROP
    /// END_CLASS
    /// END_OBJECT
    /// </code>
    /// </summary>
    public static class Resource
    {
        public const string OBJ_PATTERN = "BEGIN_OBJECT:";
        public const string END_OBJ_PATTERN = "END_OBJECT";
        public const string MESSAGE_PATTERN = "OBJECT_HEADER:";
        public const string AUDIT_WMI_PATTERN = "AUDITWMI:";
        public const string PROP_TYPE_PATTERN = "VALUE_TYPE:";
        public const string BOOL_PATTERN = "TYPE_BOOL";
        public const string INT_PATTERN = "TYPE_INT";
        public const string DATETIME_PATTERN = "TYPE_DATETIME";
        public const string FLAGS_PATTERN = "TYPE_FLAGS";
        public const string AUDIT_PATTERN = "AUDIT:";
        public const string AUDIT_REGISTRY_PATTERN = "AUDIT_REGISTRY:";
        public const string END_AUDIT_PATTERN = "END_AUDIT";
        public const string ACTIONOBJ_CATEGORY_PATTERN = "ACTION_LABEL:";
        public const string ACTION_CATEGORY_PATTERN = "ACTION_CATEGORY:";
        public const string SELECT_PATTERN = "SELECT_PROPS:";
        public const string SELECT_PATTERN_PARENT = "SELECT_PARENT:";
        public const string SELECT_PATTERN_CHILD = "SELECT_CHILD:";
        public const string SEPARATOR = ",";
        public const string PROPERTY_CATEGORY_PATTERN = "BEGIN_CLASS:";
        public const string END_PROPERTY_CATEGORY_PATTERN = "END_CLASS";
        public const string PROPERTY_PATTERN = "BEGIN_PROP:";
        public const string END_PROPERTY_PATTERN = "END_PROP";
        /// <summary>
        /// Splits a property line inside a BEGIN_PROP section. In the example "auto = Automatic",
        /// the text before it is "auto" and the text after it is "Automatic".
        /// </summary>
        public const string PROPERTYNAME_VALUE_SEPARATOR = "=";
    }
}
