/*
 * Loads a Unicode XML snapshot dump into a list of objects, each holding a path, a name and a
 * property dictionary, and finds entries by similarity score. Load reads the
 * SnapShot/Objects/Object nodes and two optional files beside the running executable: an ignore
 * list of path patterns and a name map. Nodes whose path matches an ignore pattern are parsed
 * first in group mode, and the rest afterwards. Find and FindMostSimilar rank candidates by
 * IDumpObject.Compare.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib
{
	public class DumpObjectsList
	{
		/// <summary>
		/// Load appends to this list, so calling it twice adds the file's patterns again.
		/// </summary>
		List<string> ignorelist=new List<string>();
		List<DumpObject> lDump=new List<DumpObject>();
		public DumpObjectsList(string filename)
		{
			Load(filename);
		}

		/// <summary>
		/// The file path is KnownNames.NameMapFile appended straight after the executable's
		/// directory; each line with exactly one colon maps a path pattern to the property key that
		/// will supply an object's name, with later lines overriding earlier ones.
		/// </summary>
		private static void LoadNameMap(out Dictionary<string, string> nameMap)
		{
			string strname=Process.GetCurrentProcess().MainModule.FileName;
			nameMap=new Dictionary<string, string>();
			strname=strname.Remove(strname.LastIndexOf("\\")) + KnownNames.NameMapFile;
			if (File.Exists(strname))
			{
				StreamReader sr=new StreamReader(strname, Encoding.Default);
				while (!sr.EndOfStream)
				{
					string text=sr.ReadLine();
					string[] parts=text.Split(new char[] {':'});
					if (parts.Length == 2)
						nameMap[parts[0]]=parts[1];
				}
				sr.Close();
			}
		}

		/// <summary>
		/// Returns the nearest Objects ancestor's path plus its name attribute, which is the string
		/// tested against the ignore patterns, or null when there is no such ancestor.
		/// </summary>
		private static string GetFullPathFromXmlNode(XmlNode xn)
		{
			XmlNode xmlNode=xn.ParentNode;
			while (xmlNode != null && xmlNode.Name != "Objects")
				xmlNode=xmlNode.ParentNode;

			if (xmlNode != null)
				return DumpObject.GetFullPath(xmlNode) + "\\" + ((XmlElement)xmlNode).GetAttribute(KnownNames.NameAttribute);
			return null;
		}

		private void fillData(XmlNode xn, bool bIgnore,Dictionary<string, string> dIgnoreList)
		{
			if (xn.FirstChild.InnerText.Length == 0 && xn.LastChild.InnerText.Length == 0)
				return;

			DumpObject item=new DumpObject(xn, bIgnore, dIgnoreList);
			// Contains relies on DumpObject.Equals, so an object equal to one already held is
			// dropped.
			if (!this.lDump.Contains(item))
				this.lDump.Add(item);
		}

		public void Load(string filename)
		{
			XmlDocument xd=new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched.
			xd.XmlResolver=null;
			using (StreamReader reader=new StreamReader(filename, System.Text.Encoding.Unicode))
				xd.Load(reader);
			List<XmlNode> nodes=new List<XmlNode>();

			XmlNodeList xnl = xd.SelectNodes("//SnapShot/Objects/Object");
			string strname=Process.GetCurrentProcess().MainModule.FileName;
			foreach (XmlNode node in xnl)
				nodes.Add(node);

			strname=strname.Remove(strname.LastIndexOf("\\")) + KnownNames.IgnoreListFile;
			if (File.Exists(strname))
			{
				ignorelist.AddRange(File.ReadAllText(strname, Encoding.Default).Split(new char[] {'\n', '\r'}, 
					StringSplitOptions.RemoveEmptyEntries));
			}

			Dictionary<string, string> ht;
			LoadNameMap(out ht);
			for (int i=0; i < nodes.Count; i++)
			{
				if (StringMatcher.FindMatch(this.ignorelist.ToArray(), GetFullPathFromXmlNode(nodes[i])) != null)
				{
					this.fillData(nodes[i], true, ht);
					// Decrementing i revisits the same index: if node 3 matches, it is removed, i
					// becomes 2, and the increment returns to 3, which now holds the former node
					// 4.
					nodes.Remove(nodes[i--]);
				}
			}

			foreach (XmlNode item in nodes)
				this.fillData(item, false, ht);
		}

		/// <summary>
		/// Search by Path for changing objects
		/// </summary>
		/// <param name="dO"></param>
		/// <param name="match"></param>
		/// <returns></returns>
		public IDumpObject Find(IDumpObject dO, double match)
		{ 
			foreach (IDumpObject item in lDump)
			{
				// The first object in list order scoring strictly above match wins, not the best
				// one.
				if (item.Compare(dO) > match)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Search by Path and Name for removing objects
		/// </summary>
		/// <param name="dO"></param>
		/// <returns></returns>
		public IDumpObject FindMostSimilar(IDumpObject dO)
		{
			double matchvalue=0D;
			IDumpObject result=null;

			foreach (IDumpObject dOTmp in lDump)
			{
				// A strict comparison starting from zero means a score of 0 is never chosen, and
				// ties keep the earlier object.
				if (dOTmp.Compare(dO) > matchvalue && dOTmp.Name.ToLower() == dO.Name.ToLower())
				{
					matchvalue = dOTmp.Compare(dO);
					result = dOTmp;
				}
			}
			return result;
		}

		public bool Remove(IDumpObject dO)
		{ 
			if (dO.GetType() != typeof(DumpObject)) 
				return false;

			return lDump.Remove((DumpObject)dO);
		}

		public IEnumerator GetEnumerator()
		{
			return lDump.GetEnumerator();
		}

		public IDumpObject this[int i]  
		{
			get
			{
				return lDump[i];
			}
		}

		public int Count
		{
			get
			{ 
				return this.lDump.Count;
			}
		}

		/// <summary>
		/// A node whose two children are a class-name element (keys) followed by a name element
		/// (values) is a property pair rather than an object of its own.
		/// </summary>
		private sealed class DumpObject : IDumpObject
		{
			private string fullPath;
			private string name;

			public DumpObject(XmlNode xn) : this(xn, false, null)
			{
			}

			private Dictionary<string, string> ht=new Dictionary<string, string>();
			private string[] keys={"CreationClassName", "SystemCreationClassName"};
			private string[] values={"Name", "SystemName"};

			/// <summary>
			/// Objects nodes read their own properties; a property pair reads its run of sibling
			/// pairs when ignored, and otherwise its parent's properties; other nodes take each
			/// child as a property. The NameKey property, then the first matching name-map pattern,
			/// can override the name.
			/// </summary>
			public DumpObject(XmlNode xn, bool bIgnore, Dictionary<string, string> dIgnoreList)
			{
				fullPath=GetFullPath(xn);
				name=xn.FirstChild.InnerText;
				if (xn.Name != "Objects")
				{
					if (xn.ChildNodes.Count == 2 && Array.IndexOf<string>(keys, xn.FirstChild.Name) != -1 && Array.IndexOf<string>(values, xn.LastChild.Name) != -1)
					{
						if (bIgnore)
							FillFromGroup(xn);
						else
							FillFromObject(xn);
					}
					else
					{
						FillFromChildren(xn);
					}
				}
				else
				{
					FillFromObject(xn);
				}

				if (ht.ContainsKey(KnownNames.NameKey))
					name=ht[KnownNames.NameKey];

				if (dIgnoreList == null)
					return;

				string match=StringMatcher.FindMatch(new List<string>(dIgnoreList.Keys).ToArray(), fullPath);
				if (match != null && ht.ContainsKey(dIgnoreList[match]))
					name=ht[dIgnoreList[match]];
			}

			private void AddProperty(string key, string value)
			{
				// A third key A is stored as A plus DuplicateKeySuffix twice; underscores become
				// spaces in keys and values.
				while (ht.ContainsKey(key.Replace('_', ' ')))
					key=key + KnownNames.DuplicateKeySuffix;
				ht[key.Replace('_', ' ')]=value.Replace('_', ' ');
			}

			private void FillFromChildren(XmlNode xn)
			{
				foreach (XmlNode child in xn.ChildNodes)
					AddProperty(child.Name, child.InnerText);
			}

			private void FillFromGroup(XmlNode xn)
			{
				XmlNode[] group=GetSiblingGroup(xn);
				name=group[0].LastChild.InnerText;
				foreach (XmlNode node in group)
					AddProperty(node.FirstChild.InnerText, node.LastChild.InnerText);
			}

			private void FillFromObject(XmlNode xn)
			{
				XmlNode xmlNode=xn;
				if (xmlNode.Name != "Objects")
				{
					xmlNode=xmlNode.ParentNode;
					// The parent is read instead, so the last path segment is cut to give the
					// parent's path.
					fullPath=fullPath.Remove(fullPath.LastIndexOf('\\'));
				}

				XmlNodeList properties=xmlNode.SelectNodes(KnownNames.PropertyNodeName);
				name=((XmlElement)xmlNode).GetAttribute(KnownNames.NameAttribute);
				foreach (XmlNode property in properties)
					AddProperty(property.FirstChild.InnerText, property.LastChild.InnerText);
			}

			private static int GetIndexInParent(XmlNode xn)
			{
				for (int index=0; index < xn.ParentNode.ChildNodes.Count; index++)
				{
					if (xn.ParentNode.ChildNodes[index] == xn)
						return index;
				}
				return -1;
			}

			private static XmlNode[] GetSiblingGroup(XmlNode xn)
			{
				int index=GetIndexInParent(xn);
				XmlNodeList siblings=xn.ParentNode.ChildNodes;

				int first=index;
				// The run spreads over adjacent PropertyNodeName siblings with some non-empty
				// first or last child text: for [empty P, P, start P, P, X] from index 2 it spans
				// indexes 1 to 3.
				while (first > 0 && (siblings[first - 1].FirstChild.InnerText.Length > 0 || siblings[first - 1].LastChild.InnerText.Length > 0) && siblings[first - 1].Name == KnownNames.PropertyNodeName)
					first--;

				int last=index;
				while (last < siblings.Count - 1 && (siblings[last + 1].FirstChild.InnerText.Length > 0 || siblings[last + 1].LastChild.InnerText.Length > 0) && siblings[last + 1].Name == KnownNames.PropertyNodeName)
					last++;

				int count=last - first + 1;
				XmlNode[] group=new XmlNode[count];
				for (int i=0; i < count; i++)
					group[i]=siblings[i + first];
				return group;
			}

			public static string GetFullPath(XmlNode xn)
			{
				XmlNode xmlNode=xn;
				string path=string.Empty;
				// Stops when the node's great-grandparent is null: under Document > SnapShot >
				// Objects > Object, an Object gets \ plus the Objects name attribute (or Objects),
				// and never SnapShot.
				while (xmlNode.ParentNode.ParentNode.ParentNode != null)
				{
					path="\\" + GetNodeName(xmlNode.ParentNode) + path;
					xmlNode=xmlNode.ParentNode;
				}
				return path;
			}

			private static string GetNodeName(XmlNode xn)
			{
				if (xn.Attributes.GetNamedItem(KnownNames.NameAttribute) == null)
					return xn.Name;
				return xn.Attributes.GetNamedItem(KnownNames.NameAttribute).Value;
			}

			public override bool Equals(object o) 
			{
				if (o.GetType() != typeof(DumpObject))
					return false;

				DumpObject d=(DumpObject)o;
				if (d.fullPath != fullPath)
					return false;

				// One-sided: every key of o must exist here with a case-sensitively equal value,
				// while extra keys here are ignored.
				foreach (string key in d.ht.Keys)
				{
					if (!ht.ContainsKey(key) || ht[key] != d.ht[key])
						return false;
				}
				return true;
			}

			public override int GetHashCode()
			{
				return base.GetHashCode();
			}

			public override string ToString()
			{
				return fullPath + "\\" + name;
			}

			#region IDumpObject Members
			string IDumpObject.Path
			{
				get
				{
					return this.fullPath;
				}
			}

			string[] IDumpObject.propNames
			{
				get
				{
					List<string> propNames=new List<string>();
					propNames.AddRange(ht.Keys);
					return propNames.ToArray();
				}
			}

			string IDumpObject.Name
			{
				get
				{
					return this.name;
				}
			}

			string IDumpObject.Get(string name) 
			{
				return ht[name];
			}

			double IDumpObject.Compare(IDumpObject to) 
			{ 
				int sum=0;
				// The score is the count of to's properties whose values here match
				// case-insensitively, divided by this object's property count: 2 of 3 matching
				// against 4 here gives 0.5, and with no properties here 0/0 is NaN.
				if (to.Path.ToLower() != fullPath.ToLower())
					return 0d;

				foreach (string propName in to.propNames)
				{
					if (ht.ContainsKey(propName) && ht[propName].ToLower() == to.Get(propName).ToLower())
						sum++;
				}
				return (double)sum / (double)ht.Count;
			}
			#endregion
		}
	}
}
