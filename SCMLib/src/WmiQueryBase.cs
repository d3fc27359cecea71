/*
 * Base class for WMI query nodes, each bound to one WMI object path. Children share their parent's
 * scope; a root opens its own scope. Subclasses supply their children and record builders by
 * calling QueryInstances or QueryObjects. Those calls turn each matching WMI object into a child
 * node through CreateChild.
 */
using System;
using System.Collections.Generic;
using System.Management;

internal abstract class WmiQueryBase : WmiObjectNode
{
    /// <summary>
    /// A query over the WMI object at the path, in the connection of its parent query (none for a root).
    /// </summary>
    protected WmiQueryBase(string wmiClassPath, WmiQueryBase parent)
        : base(parent)
    {
        ManagementPath path = new ManagementPath(wmiClassPath);
        // For a root, the scope string has the form \\server\namespace, taken from the parsed
        // path, so the path must name a server.
        ManagementScope scope = parent != null
            ? parent.GetManagementObject().Scope
            : new ManagementScope(string.Format(@"\\{0}\{1}", path.Server, path.NamespacePath));
        this.SetManagementObject(new SCMLib.DataCollecting.EditableManagementObject(scope, path, null));
    }

    public abstract WmiObjectNode[] GetChildren();
    public abstract SCMLib.DataCollecting.RecordBuilder[] GetRecordBuilders();

    /// <summary>Every instance of the class that has a name (CreateChild names each child by it).</summary>
    protected WmiObjectNode[] QueryInstances(string name)
    {
        return this.QueryObjects(name, "Name IS NOT NULL");
    }

    protected virtual WmiObjectNode CreateChild(ManagementBaseObject mo)
    {
        // The child's full name is this node's key followed directly by the instance's Name.
        // QueryInstances's filter keeps Name non-null here.
        string fullName = this.GetObjectKey() + mo["Name"].ToString();
        return WmiObjectNode.CreateFromPath(fullName, this, this.GetParentPath());
    }

    protected WmiObjectNode[] QueryObjects(string name, string whereClause)
    {
        // The search target is this object's path string with its own key removed. The LIKE filter
        // below then matches any object whose path contains that remainder.
        return this.SearchObjects(name, whereClause, this.GetManagementObject().ToString().Replace(this.GetObjectKey(), string.Empty), new Converter<ManagementBaseObject, WmiObjectNode>(this.CreateChild));
    }

    protected WmiObjectNode[] SearchObjects(string name, string whereClause, string tarElementPath, Converter<ManagementBaseObject, WmiObjectNode> converterFunc)
    {
        WmiObjectNode[] result = null;
        // A node already marked failed returns an empty array without querying.
        if (this.isFailed)
        {
            return new WmiObjectNode[0];
        }
        // Single quotes are escaped so that the path fits inside the quoted LIKE pattern. If
        // tarElementPath is null, the pattern becomes '%%' and matches every object.
        string escapedPath = (tarElementPath == null) ? null : tarElementPath.Replace("'", "\\'");
        // For example, the filter "Name IS NOT NULL" and the path a'b give "Name IS NOT NULL and
        // __PATH like '%a\'b%'".
        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(this.GetManagementObject().Scope, new SelectQuery(name, string.Format("{0} and __PATH like '%{1}%'", whereClause, escapedPath))))
        {
            using (ManagementObjectCollection items = searcher.Get())
            {
                // All results are read into a list before conversion, while the searcher and
                // collection are still undisposed.
                result = Array.ConvertAll<ManagementBaseObject, WmiObjectNode>(new List<ManagementBaseObject>(this.EnumerateItems<ManagementBaseObject>(items)).ToArray(), converterFunc);
            }
        }
        return result;
    }
}
