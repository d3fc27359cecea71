using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using EllaVanLib;
using EllaVanLib.DataBase.SC;

/// <summary>
/// AuditRecord for SCAudit
/// </summary>
internal sealed class AuditItem
{
	#region Members
	/// <summary>
	/// Path, optionally followed by a suffix after a dot
	/// </summary>
	protected string Path = null;

	/// <summary>
	/// Section
	/// </summary>
	protected string Section = null;

	/// <summary>
	/// Key
	/// </summary>
	protected string Key = null;

	/// <summary>
	/// Label
	/// </summary>
	protected string Label = null;

	/// <summary>
	/// Default value
	/// </summary>
	protected string DefaultValue = null;

	/// <summary>
	/// Values
	/// </summary>
	public ArrayList Values = null;

	/// <summary>
	/// WMI obtains the value of the operation
	/// </summary>
	public WMISCMValueType ValueType = WMISCMValueType.String;

	/// <summary>
	/// WMI parser
	/// </summary>
	public WMIAuditParser Parser = null;

	/// <summary>
	/// WMI parser
	/// </summary>
	protected WMIAuditParser parserOverride = null;

	/// <summary>
	/// Whether the item is enabled
	/// </summary>
	public bool IsEnabled = false;

	/// <summary>
	/// Items by name
	/// </summary>
	protected Dictionary<string, NamedEntryCollection> Items = new Dictionary<string, NamedEntryCollection>();

	#endregion
    #region Contructs
	/// <summary>
	/// Ctr
	/// </summary>
    public AuditItem() { }

	/// <summary>
	/// Ctr
	/// </summary>
	/// <param name="_path"></param>
    public AuditItem(string _path)
    {
        Path = _path;
    }

	/// <summary>
	/// Copy constructor
	/// </summary>
	/// <param name="right"></param>
    public AuditItem(AuditItem right)
    {
        Path            = right.Path;
        Section         = right.Section;
        Key             = right.Key;
        Label           = right.Label;
        DefaultValue    = right.DefaultValue;

        Items.Clear();
        if (right.Values == null)
            Values = null;
        else
            Values = new ArrayList(right.Values);

        NamedEntryCollection node;
        foreach (KeyValuePair<string, NamedEntryCollection> item in right.Items)
        {
            node = new NamedEntryCollection(item.Value);
            Items.Add(item.Key, node);
        }
    }
    #endregion
    #region Accessors
	/// <summary>
	/// Get Parser
	/// </summary>
	/// <returns></returns>
    public WMIAuditParser GetParser()
    {
        return parserOverride;
    }

	/// <summary>
	/// Set Parser 
	/// </summary>
	/// <param name="parser"></param>
    public void SetParser(WMIAuditParser parser)
    {
        parserOverride = parser;
    }

	/// <summary>
	/// Get Path
	/// </summary>
	/// <returns></returns>
    public string GetPath()
    {
        return Path;
    }

	/// <summary>
	/// Get Items
	/// </summary>
	/// <returns></returns>
    public Dictionary<string, NamedEntryCollection> GetItems()
    {
        return Items;
    }

	/// <summary>
	/// Get Section
	/// </summary>
	/// <returns></returns>
    public string GetSection()
    {
        return Section;
    }

	/// <summary>
	/// Set Section
	/// </summary>
	/// <param name="_section"></param>
    public void SetSection(string _section)
    {
        Section = _section;
    }

	/// <summary>
	/// Get Key
	/// </summary>
	/// <returns></returns>
    public string GetKey()
    {
        return Key;
    }

	/// <summary>
	/// Set Key
	/// </summary>
	/// <param name="_key"></param>
    public void SetKey(string _key)
    {
        Key = _key;
    }

	/// <summary>
	/// Get Label
	/// </summary>
	/// <returns></returns>
    public string GetLabel()
    {
        return Label;
    }

	/// <summary>
	/// Set Label
	/// </summary>
	/// <param name="_label"></param>
    public void SetLabel(string _label)
    {
        Label = _label;
    }

	/// <summary>
	/// Get DefaultValue
	/// </summary>
	/// <returns></returns>
    public string GetDefaultValue()
    {
        return DefaultValue;
    }

	/// <summary>
	/// Set DefaultValue
	/// </summary>
	/// <param name="_defaultValue"></param>
    public void SetDefaultValue(string _defaultValue)
    {
        DefaultValue = _defaultValue;
    }

	/// <summary>
	/// Get Values
	/// </summary>
	/// <returns></returns>
    public ArrayList GetValues()
    {
        return Values;
    }

	/// <summary>
	/// Add an item to the item map
	/// </summary>
	/// <param name="f"></param>
    public void AddItem(NamedEntryCollection f)
    {
        try
        {
            Items.Add(f.GetName(), f);
        }
        catch (Exception e)
        {
            Trace.TraceWarning("AddPropertyFilter() failed. item name: " + 
                f.GetName() + " resourceName = " 
                + GetPath()
                + Environment.NewLine + e.ToString());
            throw e;
        }
    }

	/// <summary>
	/// Find and return one by name of item in the map
	/// </summary>
	///<param name="name"> item name </param>
	///<param name="filterMap"> Map of items </param>
    ///<returns> item</returns>
    public NamedEntryCollection FindItemByPrefix(string name, Dictionary<string, NamedEntryCollection> filterMap)
    {
        name = name.ToLower();
        string[] name_array = name.Split(".".ToCharArray());
        if (name_array.Length > 0) name = name_array[0];
        else return null;

        NamedEntryCollection ret = null;
        if (filterMap.TryGetValue(name, out ret))
        {
            return ret;
        }
        else
        {
            return null;
        }
    }

	/// <summary>
	/// Get the entry of an item by name
	/// </summary>
	///<param name="f"> item </param>
	///<param name="name"> entry name </param>
	///<returns> entry </returns>
    public static AuditRuleSet GetItemValue(NamedEntryCollection f, string name)
    {
        NamedEntryCollection filter = f;

        if (filter != null)
            return filter.FindEntry(name);

        return null;
    }
    
	/// <summary>
	/// Whether an item whose name starts with the given prefix was added
	/// </summary>
	///<param name="name"> prefix </param>
	///<returns> true/false </returns>
    public bool HasItemWithPrefix(string name)
    {
        name = name.ToLower();
        
        foreach (KeyValuePair<string, NamedEntryCollection> item in Items)
        {
            NamedEntryCollection entry = item.Value;

            string[] _name_array_2 = entry.GetName().Split(".".ToCharArray());
            if (_name_array_2.Length > 1)
            {
                string filter_name = _name_array_2[0];

                if (filter_name.CompareTo(name) == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

	/// <summary>
	/// Bulid real path which contained requied property
	/// </summary>
	///<param name="getPropertyObj"> WMI object </param>
	///<remarks> i.e.  replace %ComputerSystem% with the real one </remarks>
	///<returns> completed path </returns>
    public string ResolvePath(SCMLib.WMIObject getPropertyObj)
    {
        string[] names = Path.Split(".".ToCharArray());
        if (names.Length > 0)
        {
            string path = names[0];
            do
            {
                try
                {
                    int index1 = path.IndexOf("%");
                    if (index1 >= 0)
                    {
                        string pName = path.Substring(index1 + 1);
                        int index2 = pName.IndexOf("%");
                        if (index2 > 0)
                        {
                            pName = pName.Substring(0, index2);
                            if (getPropertyObj != null)
                            {
                                SCMLib.WMIObjectProperty p = getPropertyObj.FindPropertyNoCase(pName);
                                if (p != null)
                                {
                                    path = path.Replace(string.Format("%{0}%", pName), AD_Utils.UnescapeString(p.GetStrValue()));
                                }
                                else
                                {
                                    path = string.Empty;
                                }
                            }
                            else
                                break;

                        }
                        else
                            break;
                    }
                    else break;
                }
                catch
                {
                    break;
                }
            } while (path.IndexOf("%") >= 0);
            return path;
        }
        return "ERROR";
    }

	/// <summary>
	/// Get the suffix of the path
	/// </summary>
	///<returns> suffix </returns>
    public string GetSuffix()
    {
        string[] names = Path.Split(".".ToCharArray());
        if (names.Length>1)
            return names[1];

        return "ERROR";
    }
    #endregion
}
