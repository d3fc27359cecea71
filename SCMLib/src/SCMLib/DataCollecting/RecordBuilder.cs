/*
 * Turns WMI-style management objects into flat record strings and parses text output back into
 * typed records. RecordBuilder collects escaped property values and an ordered list of key pairs,
 * then ToString writes one line: an escaped object path, then a "#name~value" pair for each
 * property. IsMatch tests a built record against object masks, using regular expressions on the
 * class name and on each property value. RecordInfo goes the other way: EnumRecords splits raw
 * output on a header marker, and each block is parsed into a string map. That map is then enriched
 * with type, parent type, description and location fields taken from an RpcNode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using EllaVanLib;
using SCMLib.EventAnalysis;

namespace SCMLib.DataCollecting
{
    public class RecordBuilder
    {
        /// <summary>
        /// When non-null, ToString uses this verbatim as the path prefix; only the path constructor
        /// and the three-argument SetKeyProperty set it.
        /// </summary>
        private string _path;

        /// <summary>
        /// Property name to stored value; AddProperty and the indexer store escaped strings, while
        /// AddPropertyWithUnescapedValue stores values as given.
        /// </summary>
        private Dictionary<string, object> _eProps = new Dictionary<string, object>();
        /// <summary>
        /// Ordered key pairs that ToString appends to the path as ,name='value'.
        /// </summary>
        private LinkedList<KeyValuePair<string, string>> _keyList = new LinkedList<KeyValuePair<string, string>>();

        private string _computerName = string.Empty;
        private string _nameSpace = string.Empty;
        private string _className = string.Empty;
        private bool _isFailed;

        public RecordBuilder(string path)
        {
            _path = path;
            // For \\PC\root\cimv2:Win32_Service.Name='x' the greedy groups give computer
            // "PC\root", namespace "cimv2" and class "Win32_Service.Name='x'"; with no match all
            // three become empty strings.
            GroupCollection groups = Regex.Match(path, "\\\\\\\\(.+)\\\\(.+):(.+)").Groups;
            _className = groups[3].Value;
            _computerName = groups[1].Value;
            _nameSpace = groups[2].Value;
        }

        public RecordBuilder(string computer, string nameSpace, string className)
            : this(computer, nameSpace, className, false)
        {
        }

        public RecordBuilder(string computer, string nameSpace, string className, bool isFailed)
        {
            _computerName = computer;
            _nameSpace = nameSpace;
            _className = className;
            _isFailed = isFailed;
        }

        /// <summary>
        /// Needs every entry to match; an empty list returns true. Property names are compared
        /// case-insensitively by scanning the keys.
        /// </summary>
        private bool PropertiesMatch(IEnumerable<ObjectMask.PropertyEntry> propertyList)
        {
            try
            {
                foreach (ObjectMask.PropertyEntry entry in propertyList)
                {
                    string upper = null;
                    foreach (string key in _eProps.Keys)
                    {
                        if (string.Compare(key, entry.propName, true) == 0)
                        {
                            upper = key;
                            break;
                        }
                    }
                    // A missing property fails the mask; values are unescaped before the
                    // unanchored, case-insensitive regex test.
                    if (upper == null || !Regex.IsMatch(AD_Utils.UnescapeString(_eProps[upper].ToString()), entry.propValue, RegexOptions.IgnoreCase))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                Trace.TraceError("RecordBuilder.PropertiesMatch raised the error: {0}", exc);
                // An exception, such as a bad pattern, is logged and counted as a match.
                return true;
            }
        }

        public bool IsMatch(IEnumerable<ObjectMask> objMasks)
        {
            try
            {
                foreach (ObjectMask mask in objMasks)
                {
                    // "root\cimv2:Win32_Service" yields "Win32_Service"; with no colon the whole
                    // name is used, and with two colons only the middle segment.
                    var objectArray = mask.objectName.Split(new[] { ':' });
                    string objectValue = objectArray.Length > 1 ? objectArray[1] : objectArray[0];
                    // Returns true on the first mask whose class pattern and properties both
                    // match; no masks gives false.
                    if (Regex.IsMatch(_className, objectValue, RegexOptions.IgnoreCase) && PropertiesMatch(mask.propertyList))
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception exc)
            {
                Trace.TraceError("RecordBuilder.IsMatch (objMasksArray, censoredValues) raised the error: {0} ", exc);
                // Errors are logged and treated as a match, like PropertiesMatch.
                return true;

            }
        }

        public static explicit operator RecordBuilder(EditableManagementObject obj)
        {
            return RecordBuilder.FromBaseObj(obj.ClassPath, obj.ToString(), obj.Properties);
        }

        public static explicit operator RecordBuilder(ManagementBaseObject obj)
        {
            return RecordBuilder.FromBaseObj(obj.ClassPath, obj.ToString(), obj.Properties);
        }

        private static RecordBuilder FromBaseObj(ManagementPath path, string recordPath, PropertyDataCollection props)
        {
            // A path is built from the FriendlyName property if the class is __NAMESPACE (any
            // case) or the object's own text is empty; otherwise that text becomes the path and is
            // parsed by the path constructor.
            RecordBuilder builder = new RecordBuilder(((string.Compare(path.ClassName, "__NAMESPACE", true) != 0) && !string.IsNullOrEmpty(recordPath)) ? recordPath : string.Format(@"\\{0}\{1}:{2}.FriendlyName = '{3}'", new object[] { path.Server, path.NamespacePath, path.ClassName, props["FriendlyName"].Value }));
            foreach (PropertyData data in props)
            {
                // Properties go through AddProperty, so a repeated name throws from
                // Dictionary.Add.
                builder.AddProperty(data.Name, data.Value);
            }
            return builder;
        }

        /// <summary>
        /// The getter throws for an unknown key; the setter escapes like AddProperty but overwrites
        /// instead of throwing.
        /// </summary>
        public object this[string key]
        {
            get
            {
                return _eProps[key];
            }
            set
            {
                _eProps[key] = (object)ObjectToString(value);
            }
        }

        public IEnumerable<string> Keys
        {
            get
            {
                return _eProps.Keys;
            }
        }

        public bool IsFailed
        {
            get
            {
                return _isFailed;
            }
            set
            {
                _isFailed = value;
            }
        }

        /// <summary>
        /// Replaces all key pairs with this single pair.
        /// </summary>
        public void SetKeyProperty(string name, string value)
        {
            _keyList.Clear();
            AddKeyProperty(name, value);
        }

        public void AddKeyProperty(string name, string value)
        {
            // A null value is stored as the no-value marker so the pair still appears in the path.
            _keyList.AddLast(new KeyValuePair<string, string>(name, value == null ? "&#x{{novalue}}" : value.ToString()));
        }

        /// <summary>
        /// Replaces the whole path prefix; the key list is left alone and is still appended after
        /// it.
        /// </summary>
        public void SetKeyProperty(string name, string value, string classPath)
        {
            _path = string.Format(@"{0}.{1}='{2}'", (object)classPath, (object)name, (object)value);
        }

        /// <summary>
        /// Joins element texts with commas; TrimEnd removes every trailing comma, so {1, "", ""}
        /// gives "1".
        /// </summary>
        private static string ArrayToString(Array arr)
        {
            string str = string.Empty;
            foreach (object obj in arr)
            {
                str = str + obj.ToString() + ",";
            }
            return str.TrimEnd(",".ToCharArray());
        }

        private static string ArrayToQuotedString(Array arr)
        {
            string str = string.Empty;
            foreach (object obj in arr)
            {
                // Each element is escaped separately, and null elements become the no-value
                // marker.
                str = str + AD_Utils.EscapeString((obj != null) ? obj.ToString() : "&#x{{novalue}}", false) + ",";
            }
            return str.TrimEnd(",".ToCharArray());
        }

        /// <summary>
        /// Arrays become escaped comma lists, other values their escaped text, and null the
        /// no-value marker.
        /// </summary>
        private static string ObjectToString(object obj)
        {
            object obj2 = obj;
            if (obj2 is Array)
            {
                return ArrayToQuotedString(obj as Array);
            }
            if (obj != null)
            {
                return AD_Utils.EscapeString(obj.ToString(), false);
            }
            return "&#x{{novalue}}";
        }

        public void AddProperty(string name, object value)
        {
            // Throws if the name is already present.
            _eProps.Add(name, (object)ObjectToString(value));
        }

        public void AddPropertyWithUnescapedValue(string name, object value)
        {
            if (value is Array)
            {
                // Arrays are joined without escaping; other values are stored unchanged, not
                // converted to strings.
                value = ArrayToString(value as Array);
            }
            _eProps.Add(name, value);
        }

        /// <summary>
        /// Clears only properties; the path, key list and failed flag remain.
        /// </summary>
        public void Clear()
        {
            _eProps.Clear();
        }

        public override string ToString()
        {
            StringBuilder stringBuilder = new StringBuilder();
            IEnumerator enumerator = _keyList.GetEnumerator();
            string path;
            if (_path == null)
            {
                // Gives \\PC\cimv2\Win32_Service.InternalFlags=0, then the first key, e.g.
                // ,Name='x'.
                path = string.Format(@"\\{0}\{1}\{2}.InternalFlags=0", _computerName, _nameSpace, _className);
                if (enumerator.MoveNext())
                {
                    path += string.Format(@",{0}='{1}'", ((KeyValuePair<string, string>)enumerator.Current).Key, ((KeyValuePair<string, string>)enumerator.Current).Value);
                }
            }
            else
            {
                path = _path;
            }

            // Continues the same enumerator, so no key repeats; with _path set, every key is
            // appended here.
            while (enumerator.MoveNext())
            {
                path += string.Format(@",{0}='{1}'", ((KeyValuePair<string, string>)enumerator.Current).Key, ((KeyValuePair<string, string>)enumerator.Current).Value);
            }

            // Only the path is escaped here, since property values were escaped when stored.
            path = AD_Utils.EscapeString(path, false);
            stringBuilder.Append(path);
            foreach (KeyValuePair<string, object> pair in _eProps)
            {
                stringBuilder.Append('#');
                stringBuilder.Append(pair.Key);
                stringBuilder.Append('~');
                stringBuilder.Append(pair.Value);
            }
            if (_isFailed)
            {
                // Failed records keep their full content behind the :FAILED: prefix.
                return ":FAILED:" + stringBuilder.ToString();
            }
            return stringBuilder.ToString();
        }
    }

    /// <summary>
    /// Read-only string map for one parsed record; missing keys throw on lookup.
    /// </summary>
    public class RecordInfo
    {
        private readonly Dictionary<string, string> _params = new Dictionary<string, string>();
        private RpcNode _parent;
        private string _typeString;

        /// <summary>
        /// Each node becomes one key/value pair via ParseProp; a repeated key throws from
        /// Dictionary.Add.
        /// </summary>
        private RecordInfo(string data, RpcNode parent)
        {
            SetParent(parent);
            OutputParser parser = new OutputParser(data, "EllaVan Event Log Manager,");
            foreach (var node in parser.NodeList)
            {
                string source = node;
                // Nodes holding "Invalid SID given" are kept whole instead of being trimmed.
                var outString = source.Contains("Invalid SID given") ? source : OutputParser.TrimWrongData(source);
                KeyValuePair<string, string> pair = OutputParser.ParseProp(outString);
                _params.Add(pair.Key, pair.Value);
            }
            // Greedy up to the last dot: a __RELPATH of Win32_X.Name="a" gives Win32_X; without a
            // dot it is empty.
            TypeString = Regex.Match(this["__RELPATH"], @"(.*)\.(.*)").Groups[1].Value;
            // Within one line, text before "class T : " stays as MofText and the rest of that line
            // is ParentType; the next line is Description. With no match, all three become empty.
            var typeMatch = Regex.Match(_params["MofText"], "(.*)class " + Regex.Escape(TypeString) + "\\s:\\s(.*)\n(.*)");
            _params["ParentType"] = typeMatch.Groups[2].Value;
            _params["Description"] = typeMatch.Groups[3].Value;
            _params["MofText"] = typeMatch.Groups[1].Value;
            _params["_Zone"] = _parent.Zone;
            _params["_FQDN"] = _parent.FQDN;
            // _Path joins the server name and node path with backslashes and ends with a
            // backslash.
            _params["_Path"] = _parent.Server.ServerName + "\\" + _parent.Path + "\\";
        }

        /// <summary>
        /// Lazy iterator, so parsing and its exceptions happen only as the caller enumerates.
        /// </summary>
        public static IEnumerable<RecordInfo> EnumRecords(string data, RpcNode parent)
        {
            string output = data;
            OutputParser parser = new OutputParser(output, "EllaVan Event Log Manager");
            foreach (string node in parser.NodeList)
            {
                // Drops each block's header line by skipping past the first newline, assuming a
                // two-character line break; with no newline only the first character is dropped.
                string recordData = node.Substring(node.IndexOf(Environment.NewLine) + 2);
                yield return new RecordInfo(recordData, parent);
            }
        }

        public RpcNode Parent
        {
            get
            {
                return _parent;
            }
        }

        private void SetParent(RpcNode node)
        {
            _parent = node;
        }

        public IEnumerable<string> Keys
        {
            get
            {
                return _params.Keys;
            }
        }

        public string RecordData
        {
            get
            {
                // Description is the line after the class declaration in MofText.
                return _params["Description"];
            }
        }

        public string TypeString
        {
            get
            {
                return _typeString;
            }
            set
            {
                _typeString = value;
            }
        }

        public override string ToString()
        {
            // Gives the parent type parsed from MofText, which is empty if that pattern did not
            // match.
            return _params["ParentType"];
        }

        private int Count()
        {
            return _params.Count;
        }

        public string this[string key]
        {
            get
            {
                return _params[key];
            }
        }
    }
}
