using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.DNS_Api;
using SCMLib.Properties;

/// <summary>
/// Base wmi class of dns record
/// </summary>
internal abstract class WmiObjectNode
{
	#region Fields

	private string _server;
	private EditableManagementObject _mo;
	protected bool isFailed;
	/// <summary>
	/// A function deletgate for retrieving information for each DNS item which was enumerated by a WMI query
	/// </summary>
	protected ErrorHandlerWithPredefinedProvider errorHandler;
	private readonly WmiObjectNode _parent;
	private string _customKey;

	#endregion
	#region Construct
	protected WmiObjectNode(WmiObjectNode parent)
	{
		_parent = parent;
		if (parent != null)
		{
			SetParentPath(parent.GetParentPath());
		}
	}

	/// <summary>
	/// Get the machine name of the ManagementObject
	/// </summary>
	///<returns></returns>
	protected string GetObjectKey()
	{
		return _server;
	}

	/// <summary>
	/// Get the custom key of the ManagementObject
	/// </summary>
	///<returns></returns>
	protected string GetParentPath()
	{
		return _customKey;
	}

	/// <summary>
	/// Set the custom key of the ManagementObject
	/// </summary>
	protected void SetParentPath(string pcsCostomKey)
	{
		_customKey = pcsCostomKey;
	}
	#endregion
	#region Instances

	/// <summary>
	/// Get the "ClassName" property of the ManagementObject
	/// </summary>
	///<returns> The property value of the ManagementObject</returns>
	public virtual string GetClassName()
	{
		return _mo.ClassName;
	}

	/// <summary>
	/// Set the "ClassName" property of the ManagementObject
	/// </summary>
	public virtual void SetClassName(string value)
	{
		_mo.ClassName = value;
	}

	/// <summary>
	/// Return all "DnsType" names for enumerating
	/// </summary>
	///<returns>AllDnsTypes</returns>
	public static string[] GetDnsTypeNames()
	{
		string[] enumValues = Enum.GetNames(typeof(DnsType));
		List<string> lisEnumValues = new List<string>(enumValues.Length);
		foreach (string item in enumValues)
		{
			lisEnumValues.Add(String.Format("StartDnsType={0}", item));
		}

		return lisEnumValues.ToArray();
	}

	/// <summary>
	/// Set the error flag
	/// </summary>
	///<param name="flag">error flag</param>
	public void SetIsFailed(bool flag)
	{
		isFailed = flag;
	}

	#endregion

	#region Methods

	/// <summary>
	/// A static function for creating a node by WMI class path
	/// </summary>
	///<param name="wmiClassPath"> wmi paths </param>
	///<param name="query"> query which supplies the error handler </param>
	///<param name="pcsCostomKey"> used to make uid</param>
	///<returns>WmiObjectNode</returns>
	public static WmiObjectNode CreateFromPath(string wmiClassPath, WmiQueryBase query, string pcsCostomKey)
	{
		var inst = new ManagementObject(wmiClassPath);
		string csClassName = inst.ClassPath.ClassName.ToUpper();

		WmiObjectNode ret = null;

		switch (csClassName)
		{
			case "MICROSOFTDNS_RESOURCERECORD":
			case "MICROSOFTDNS_ZONE":
			case "MICROSOFTDNS_TYPEZONE":
				ret = new DnsRecordSource(wmiClassPath, query);
				break;
			case "MICROSOFTDNS_AORECORDTYPE":
				ret = new DnsRecordSourceBase(wmiClassPath, query);
				break;
			default:
				return null;
		}

		ret.errorHandler = query.errorHandler;
		ret.SetParentPath(pcsCostomKey);
		return ret;
	}

	/// <summary>
	/// to construct a Record
	/// </summary>
	///<returns>RecordBuilder</returns>
	public virtual RecordBuilder SetUpRecordBuilder()
	{
		RecordBuilder builder = (RecordBuilder)GetManagementObject();
		builder.SetKeyProperty("ItemName", GetFullPath(), GetObjectKey() + GetManagementObject().ClassPath.ClassName);
		builder.AddProperty("ItemName", GetFullPath());
		builder.IsFailed = isFailed;

		return builder;
	}

	/// <summary>
	/// Get the "Path" property of the ManagementObject
	/// </summary>
	///<returns></returns>
	protected string GetPropertyValue()
	{
		foreach (PropertyData p in _mo.Properties)
		{
			if (p.Name == "Path")
			{
				return p.Value.ToString();
			}
		}
		return String.Empty;
	}

	/// <summary>
	/// to get the "Caption" property of the ManagementObject
	/// </summary>
	///<returns>the property value</returns>
	public virtual string GetName()
	{
		if ((GetManagementObject()["Caption"] != null))
		{
			return GetManagementObject()["Caption"].ToString();
		}
		else
		{
			return String.Empty;
		}
	}

	/// <summary>
	/// Get the resource name of the ManagementObject
	/// </summary>
	///<returns>the resource name</returns>
	protected string GetFullPath()
	{
		WmiObjectNode stack = _parent;
		StringBuilder pathName = new StringBuilder(GetName());
		for (; stack != null; stack = stack._parent)
		{
			pathName.Insert(0, "\\");
			pathName.Insert(0, stack.GetName());
		}

		return pathName.ToString();
	}

	/// <summary>
	/// Get the ManagementObject 
	/// </summary>
	///<returns> ManagementObject</returns>
	protected EditableManagementObject GetManagementObject()
	{
		return _mo;
	}

	/// <summary>
	/// Set the ManagementObject 
	/// </summary>
	///<param name="newValue"> ManagementObject </param>
	protected void SetManagementObject(EditableManagementObject newValue)
	{
		_mo = newValue;
		_server = Regex.Match(GetManagementObject().ToString(), "[(\\\\)dD][(\\\\)1-9a-zA-Z]*").Value;
	}

	/// <summary>
	/// Override the ToString method
	/// </summary>
	///<returns> current converted ManagementObject to  string </returns>
	public override string ToString()
	{
		string ret = _mo.ToString();
		if (!string.IsNullOrEmpty(ret))
		{
			return ret;
		}
		return _mo.ClassPath.ToString();
	}

	/// <summary>
	/// Enumerates the items of a collection, reporting the items which fail
	/// </summary>
	///<param name="source">items</param>
	///<returns>items of the requested type</returns>
	protected IEnumerable<T> EnumerateItems<T>(IEnumerable source)
	{
		IEnumerator enumerator = source.GetEnumerator();
		while (enumerator.MoveNext())
		{
			T item;
			try
			{
				item = (T)enumerator.Current;
			}
			catch (Exception e)
			{
				if (errorHandler(string.Format(Resources.DNSItemsEnumeratorFailed, this, e.Message), ServerInfoProvider.GetVaildErrorCodeFromException(e)))
				{
					Trace.TraceError("{0}DNS item enumeration failed for {1}: {2}", Environment.NewLine, this, e);
				}
				continue;
			}
			yield return item;
		}
	}
	#endregion
}
