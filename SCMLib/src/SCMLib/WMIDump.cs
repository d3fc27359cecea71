/*
 * Loads a text WMI dump into a dictionary of objects and compares two loaded dumps into added,
 * removed and modified sets. Lines starting with "!" name ignored objects. Other lines are split
 * on '#' into a path and '~'-separated name/value properties. Group, user account and
 * group-membership objects are held back and rebuilt by AddLug into local user records and group
 * records that carry a computed members property of SIDs. Names are resolved through ServerHelper,
 * and the SID-to-name pairs go into a dictionary supplied by the caller. Compare is called on a
 * third instance after both dumps are loaded; it reads their objects and ignore lists and fills
 * its own result dictionaries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Win32;
using System.Security;
using System.Security.Cryptography;
using SCMLib;
using System.Runtime.Serialization.Formatters.Binary;
using System.ServiceProcess;
using System.IO.Compression;
using System.Security.Principal;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerAnalysis;

namespace SCMLib
{
	//! Класс, позволяющий сравнивать два состояние WMI
	public class WMIDump
	{
		#region Protected data
		//! Словарь измененных объектов
		protected Dictionary<string, WMIObject> m_dictModifiedObjects = new Dictionary<string, WMIObject>(
			StringComparer.OrdinalIgnoreCase);
		
        /// <summary>
        /// Keys of the new dump that are absent from the old dump and not matched by the old dump's
        /// ignore list; IsAsdded fills it with copies of the new objects.
        /// </summary>
        protected Dictionary<string, WMIObject> m_dictAddedObjects = new Dictionary<string, WMIObject>(
            StringComparer.OrdinalIgnoreCase);
		
        /// <summary>
        /// Keys of the old dump that are missing from the new dump and not matched by the new
        /// dump's ignore list; IsRemoved_Modified fills it with copies of the old objects.
        /// </summary>
        protected Dictionary<string, WMIObject> m_dictRemovedObjects = new Dictionary<string, WMIObject>(
            StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Holds the trimmed paths from "!" lines; the parameterless constructor replaces this
        /// initializer with a ZipHashtable4.
        /// </summary>
        protected IDictionary<string, WMIObject> m_dictIgnoredObjects = new Dictionary<string, WMIObject>(
            StringComparer.OrdinalIgnoreCase);

		//! Словарь объектов, из которого берутся данные, полученные из текстового файла с WMI дампом
        protected IDictionary<string, WMIObject> m_dictObjects;

        /// <summary>
        /// The data constructor replaces this map with the caller's dictionary, so
        /// AddVirtLocalGroups writes SID-to-name pairs straight into the caller's map.
        /// </summary>
        private IDictionary<string, string> m_sidToname = new Dictionary<string, string>(
            StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Server passed to LookupAccountName when a membership path carries no SID; it stays null
        /// if only the parameterless constructor runs.
        /// </summary>
        private string m_server;
        private ServerHelper m_serverhelper = new ServerHelper();
        

		#endregion

		public WMIDump()
		{
            // Keys are stored through the UTF-8 string provider and values through the binary
            // WMIObject provider declared below.
            m_dictObjects = new ZipHashtable4<string, WMIObject>(
                new StringUtf8Provider(),
                new WMIObjectBinaryProvider(),
                StringComparer.OrdinalIgnoreCase);

            m_dictIgnoredObjects = new ZipHashtable4<string, WMIObject>(
                new StringUtf8Provider(),
                new WMIObjectBinaryProvider(),
                StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The server and the SID map are assigned before Init because Init ends in
		/// AddVirtLocalGroups, which reads both.
		/// </summary>
		public WMIDump(InputConveyer<string> input, string server, IDictionary<string, string> sidToname)
            : this()
		{
            m_sidToname = sidToname;
            m_server = server;
			Init(input);
		}

		/// <summary>
		/// Returns the live dictionary; a later Compare or Clear empties it in place.
		/// </summary>
		public IDictionary<string, WMIObject> GetDictAddedObjects()
		{
			return m_dictAddedObjects;
		}
        
		public IDictionary<string, WMIObject> GetDictRemovedObjects()
		{
			return m_dictRemovedObjects;
		}

        public IDictionary<string, WMIObject> GetDictModifiedObjects()
		{
			return m_dictModifiedObjects;
		}
        
		public IDictionary<string, WMIObject> GetDictIgnoredObjects()
		{
			return m_dictIgnoredObjects;
		}

		//! Заполняет объекты WMIDumpDict на основе файла с WMI дампом
		protected bool Init(InputConveyer<string> input)
		{
            WMIObject temp;

			// On null input it returns false and leaves the current contents untouched; otherwise
			// it clears the objects and ignore list, but not the comparison results.
			if (input == null)
				return false;
			m_dictObjects.Clear();
			m_dictIgnoredObjects.Clear();

            // Collects user, group and membership objects during the scan, because group members
            // can only be resolved once every membership line has been read.
            IDictionary<string, WMIObject> added = new ZipHashtable4<string, WMIObject>(null,
                new WMIObjectBinaryProvider(),
                StringComparer.OrdinalIgnoreCase);

			string strDumpLine;
            while ((strDumpLine = input.Read()) != null)
			{
				try
				{
					// Example: "A#N~1#V~2~3" yields path "A" with properties N=1 and V=2; any
					// piece after a second '~' is dropped, and pieces without '~' are skipped.
					strDumpLine = strDumpLine.Trim();
					if (strDumpLine.Length == 0)
						continue;
					// Lines starting with '#' are treated as comments.
					if (strDumpLine.Substring(0, 1) == "#")
						continue;
					// For an ignored line, only the text before the first '#' is used; any
					// properties after it are discarded.
					if (strDumpLine.Substring(0, 1) == "!")
					{
						string strDumpLine_nowhitespace = strDumpLine.Substring(1);
						string[] ignoredObjProps = strDumpLine_nowhitespace.Split("#".ToCharArray());
						if (ignoredObjProps.Length == 0)
							continue;
						WMIObject obj = new WMIObject(WMIChangeBuilder.TrimServerRootFromPath(
								ignoredObjProps[0]));
						temp = obj;
						try
						{
							// A duplicate ignored path is logged and the first entry is kept.
							m_dictIgnoredObjects.Add(temp.GetStrFullName(), temp);
						}
						catch (ArgumentException e)
						{
							Tracer.TraceFormatInfo("The virtual local group may already contain a member {0}. {1}",
								temp.GetStrFullName(), e);
						}
						continue;
					}

					string[] strObjProps = strDumpLine.Split("#".ToCharArray());
					if (strObjProps.Length == 0)
						return false;
					WMIObject dumpObj = new WMIObject(WMIChangeBuilder.TrimServerRootFromPath(strObjProps[0]));
					for (int i = 1; i < strObjProps.Length; i++)
					{
						string[] objProperty = strObjProps[i].Split("~".ToCharArray());
						if (objProperty.Length >= 2)
						{
							WMIObjectProperty strProp = new WMIObjectProperty(objProperty[0], objProperty[1]);
							dumpObj.AddProperty(strProp);
						}
					}
					// The class name is derived from the unescaped full name, and that result
					// decides whether the object is held back.
					string wmiClassName = WMIChangeBuilder.GetWmiClassName(Funcs.UnescapeString(dumpObj.GetStrFullName()));
					if (string.Equals(wmiClassName, Consts.strClass_Win32_Group, StringComparison.OrdinalIgnoreCase) ||
						string.Equals(wmiClassName, Consts.strClass_Win32_UserAccount, StringComparison.OrdinalIgnoreCase) ||
						string.Equals(wmiClassName, Consts.strClass_Win32_GroupUser, StringComparison.OrdinalIgnoreCase))
					{
						// A duplicate key here throws; the outer catch logs it and drops that
						// line.
						added.Add(dumpObj.GetStrFullName(), dumpObj);
					}
					else
					{
						try
						{
							// A duplicate full name is logged and the first object read is kept.
							m_dictObjects.Add(dumpObj.GetStrFullName(), dumpObj);
						}
						catch (ArgumentException e)
						{
							Tracer.TraceFormatInfo("The dump already contains {0} object or property. {1}", 
								dumpObj.GetStrFullName(), e);
						}
					}
				}
				catch (Exception e)
				{
					// Any failure on one line is logged and the scan continues with the next line.
					Tracer.TraceFormatInfo("Input string = {0}. Exception caught\n{1}", strDumpLine, e);
				}
			}

			// The rebuilt user and group records join the main dictionary only after the scan. The
			// raw held-back objects never enter it.
			IDictionary<string, WMIObject> tmps = AddLug(added);
			foreach (var o in tmps)
			{
				m_dictObjects.Add(o.Key, o.Value);
			}

			return true;
		}

        public void Clear()
		{
			m_dictObjects.Clear();
			m_dictAddedObjects.Clear();
			m_dictIgnoredObjects.Clear();
			m_dictModifiedObjects.Clear();
			m_dictRemovedObjects.Clear();
		}

        /// <summary>
        /// Builds the local user copies first and then appends the group copies to that same
        /// dictionary.
        /// </summary>
        public IDictionary<string, WMIObject> AddLug(IDictionary<string, WMIObject> lug)
        {
            IDictionary<string, WMIObject> lug2 = AddVirtLocalUsers(lug);

            foreach (var o in AddVirtLocalGroups(lug))
            { lug2.Add(o.Key, o.Value); }

            return lug2;
        }
                
        /// <summary>
        /// Keeps only accounts whose LocalAccount property equals the true constant, ignoring case.
        /// Each copy is renamed to the account class plus '.' plus the Name value, escaped, so
        /// domain parts of the original path no longer take part in the key. Accounts without Name
        /// are dropped. Two accounts with the same Name collapse into one, and the later one wins.
        /// </summary>
        public IDictionary<string, WMIObject> AddVirtLocalUsers(IDictionary<string, WMIObject> lug)
        {
            Dictionary<string, WMIObject> lun = new Dictionary<string, WMIObject>(
            StringComparer.OrdinalIgnoreCase);

            foreach (var oo in lug)
            {
                string wmiClassName = WMIChangeBuilder.GetWmiClassName(Funcs.UnescapeString(oo.Key));
                if (string.Equals(wmiClassName, Consts.strClass_Win32_UserAccount, StringComparison.OrdinalIgnoreCase))
			    {

				    WMIObject tmp = oo.Value;
				    WMIObjectProperty tmpProp = tmp.FindPropertyNoCase(Consts.strMember_LocalAccount);
				    if (tmpProp != null && string.Equals(tmpProp.GetStrValue(),
					    Consts.strPropertyTrue, StringComparison.OrdinalIgnoreCase))
				    {
					    WMIObject lun_user = new WMIObject(tmp);

					    WMIObjectProperty prop = lun_user.FindPropertyNoCase(Consts.strMember_Name);
					    if (prop != null)
					    {
						    string fullname = Consts.strClass_Win32_UserAccount + '.' + prop.GetStrValue();
						    lun_user.SetStrFullName(Funcs.EscapeString(fullname, false));
						    lun[lun_user.GetStrFullName()] = lun_user;
					    }

				    }
			    }
		    }
            return lun;
		  }

        public IDictionary<string, WMIObject> AddVirtLocalGroups(IDictionary<string, WMIObject> lug)
        {
            IDictionary<string, WMIObject> lug2 = new Dictionary<string, WMIObject>(
            
            StringComparer.OrdinalIgnoreCase);

            // These two maps use the default case-sensitive comparer, unlike the other
            // dictionaries, so the group lookup below matches case exactly.
            Dictionary<string, WMIObject> lugs = new Dictionary<string, WMIObject>();
            Dictionary<string, WMIObject> lgm = new Dictionary<string, WMIObject>();

            WMIObject tmp = null;
            foreach (var oo in lug)
            {
                string wmiClassName = WMIChangeBuilder.GetWmiClassName(Funcs.UnescapeString(oo.Key));
                if (string.Equals(wmiClassName, Consts.strClass_Win32_Group, StringComparison.OrdinalIgnoreCase))
			    {
				    tmp = oo.Value;
                    WMIObject lug_group = new WMIObject(tmp);
				    // Groups are keyed by their original full name; duplicates overwrite.
				    lugs[lug_group.GetStrFullName()] = lug_group;
			    }
			    
                if (string.Equals(wmiClassName, Consts.strClass_Win32_GroupUser, StringComparison.OrdinalIgnoreCase))
			    {
				    tmp = oo.Value;
                    WMIObject lug_group = new WMIObject(tmp);
				    lgm[lug_group.GetStrFullName()] = lug_group;
			    }
            }

            Dictionary<string, List<string>> groupMembers = new Dictionary<string, List<string>>();

            foreach (var o in lgm)
            {
                WMIObject gm = o.Value;
                // The GroupComponent value is unescaped, re-escaped and trimmed so it takes the
                // same form as the group keys in lugs.
                WMIObjectProperty p_gm_group = gm.FindPropertyNoCase(Consts.strMember_GroupComponent);
                if (p_gm_group != null)
                {
                    string k_group = WMIChangeBuilder.TrimServerRootFromPath(
                        Funcs.EscapeString(Funcs.UnescapeString(p_gm_group.GetStrValue()),false));
                    if (lugs.TryGetValue(k_group, out tmp))
                    {
                        WMIObjectProperty p_gm_member = gm.FindPropertyNoCase(Consts.strMember_PartComponent);
                        if(p_gm_member != null)
                        {
                            string k_member = WMIChangeBuilder.TrimServerRootFromPath(
                                Funcs.EscapeString(Funcs.UnescapeString(p_gm_member.GetStrValue()), false));

                            if (!string.IsNullOrEmpty(k_member))
                            {
                                // Node reads the key=value pairs of the member path; each value is
                                // unescaped.
                                string domain = Funcs.UnescapeString(Node(k_member, Consts.strMember_Domain));
                                string name = Funcs.UnescapeString(Node(k_member, Consts.strMember_Name));
                                string sid = Funcs.UnescapeString(Node(k_member, Consts.strMember_SID));

                                string fullNameW = null;

                                // Builds "domain\name", or just the name if there is no domain; it
                                // stays null when the path has no Name.
                                if (!string.IsNullOrEmpty(name))
                                {
                                    if (!string.IsNullOrEmpty(domain))
                                    {
                                        fullNameW = domain + '\\' + name;
                                    }
                                    else
                                    {
                                        fullNameW = name;
                                    }
                                }
                                
                                List<string> members;
                                // The member list is created as soon as a membership matches, even
                                // if resolving the SID below then fails.
                                if (!groupMembers.TryGetValue(tmp.GetStrFullName(), out members))
                                {
                                        members = new List<string>();
                                        groupMembers[tmp.GetStrFullName()] = members;
                                }
                                try
                                {
                                    SecurityIdentifier sidw;
                                    // Without a SID in the path, the account name is looked up on
                                    // m_server. Any exception from lookup or SID parsing is logged
                                    // and that member is dropped.
                                    if (string.IsNullOrEmpty(sid))
                                    {
                                        sidw = m_serverhelper.LookupAccountName(m_server, fullNameW);
                                    }
                                    else
                                    {
                                        sidw = new SecurityIdentifier(sid);
                                    }
                                    // Records the SID-to-name pair, overwriting any earlier name
                                    // for that SID.
                                    m_sidToname[sidw.Value] = fullNameW;

                                    members.Add(sidw.Value);
                                }
                                catch (Exception e)
                                {
                                    Tracer.TraceFormatInfo("LookupAccountName({0}) failed. {1}", fullNameW, e);
                                }
                            }
                        }
                    }
                }
            }
             
            // Every collected group receives a members property, an empty string if nothing
            // resolved.
            foreach (var o in lugs)
            {
                WMIObject group = o.Value;

                List<string> members;
                if (!groupMembers.TryGetValue(group.GetStrFullName(), out members))
                {
                    members = new List<string>();
                }

                StringBuilder sb = new StringBuilder();

                // Example: member SIDs A and B give "A;B;", each escaped and each followed by ';'.
                foreach (var m in members)
                {
                    sb.Append(Funcs.EscapeString(m));
                    sb.Append(';');
                }

                string _key = Consts.strMember_Members + '~' + sb;
                WMIObjectProperty prop = new WMIObjectProperty(Consts.strMember_Members, sb.ToString());

                // Groups without a Name property are dropped. Groups are renamed to the group
                // class plus '.' plus Name, so same-named groups from different domains collapse
                // and the last one wins.
                WMIObject lug_group = new WMIObject(o.Value);
                WMIObjectProperty prop_name = lug_group.FindPropertyNoCase(Consts.strMember_Name);
                if (prop_name != null)
                {
                    string fullname = Consts.strClass_Win32_Group + '.' + prop_name.GetStrValue();
                    lug_group.SetStrFullName(Funcs.EscapeString(fullname, false));
                    lug_group.AddProperty(prop);
                    lug2[lug_group.GetStrFullName()] = lug_group;
                }
            }

            return lug2;
		}
        
        /// <summary>
        /// Drops everything up to the first '.', splits the rest on ',' and then '=', and strips
        /// double quotes from values. Example: 'C.Domain="D",Name="u"' with prop Name gives "u".
        /// Each comma piece must contain '='; a value containing ',' is cut short. Returns null
        /// when the key is absent.
        /// </summary>
        private string Node(string o, string prop)
        {
            
            string n = o.Remove(0, o.IndexOf('.') + 1);
            string[] p = n.Split(",".ToCharArray());
            IDictionary<string,string> debug = new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
            foreach (var x in p)
            {
                string[] v = x.Split("=".ToCharArray());
                debug[v[0]] = v[1].Trim('"');
            }

            string res = null;
            debug.TryGetValue(prop, out res);

            return res;
        }
		

		/// <summary>
		/// Returns false without clearing earlier results if either dump is empty. The
		/// non-short-circuit '|' makes both passes run, and the result is true if any difference
		/// was found.
		/// </summary>
		public bool Compare(WMIDump oldDump, WMIDump newDump)
		{
			if (oldDump.m_dictObjects.Count == 0)
				return false;
			if (newDump.m_dictObjects.Count == 0)
				return false;
			m_dictAddedObjects.Clear();
			m_dictRemovedObjects.Clear();
			m_dictModifiedObjects.Clear();
			return IsAsdded(oldDump, newDump) | IsRemoved_Modified(oldDump, newDump);
		}

		/// <summary>
		/// An object counts as added only if its key is neither in the old dump nor matched by the
		/// old dump's ignore list.
		/// </summary>
		protected bool IsAsdded(WMIDump oldDump, WMIDump newDump)
		{
			string strKey;
			bool bAdded = false;
			foreach (string key in newDump.m_dictObjects.Keys)
			{
				strKey = key;
				if (oldDump.FindIgnoredObject(strKey) == null && !oldDump.m_dictObjects.ContainsKey(strKey))
				{
					WMIObject wmiObject = new WMIObject(newDump.m_dictObjects[strKey]);
					m_dictAddedObjects.Add(strKey, wmiObject);
					bAdded = true;
				}
			}
			return bAdded;
		}

		/// <summary>
		/// For each old key that the new dump does not ignore, a match yields an object holding
		/// only the changed properties, and a missing key yields a removal.
		/// </summary>
		protected bool IsRemoved_Modified(WMIDump oldDump, WMIDump newDump)
		{
			string strKey;
			bool bAdded = false;
			foreach (string key in oldDump.m_dictObjects.Keys)
			{
				strKey = key;
				if (newDump.FindIgnoredObject(strKey) == null)
				{
					WMIObject wmiObject;
					if (newDump.m_dictObjects.TryGetValue(strKey, out wmiObject))
					{
						WMIObject obj1 = new WMIObject(oldDump.m_dictObjects[strKey]);
						WMIObject wmiObject3 = new WMIObject();
						// WMIObject.Compare resets wmiObject3 to the old name and fills it only
						// with the changed properties.
						if (wmiObject3.Compare(obj1, wmiObject))
						{
							m_dictModifiedObjects.Add(wmiObject3.GetStrFullName(), wmiObject3);
							bAdded = true;
						}
					}
					else
					{
						var removed = new WMIObject(oldDump.m_dictObjects[strKey]);
						m_dictRemovedObjects.Add(strKey, removed);
						bAdded = true;
					}
				}
			}
			return bAdded;
		}

        public WMIObject FindObject(string strObjectName)
		{
			WMIObject tempObject;
            m_dictObjects.TryGetValue(strObjectName, out tempObject);
            return tempObject;
		}

		/// <summary>
		/// Tries three matches in order: the part of the name before the first '.', then the whole
		/// name, and, for user account names only, a walk of backslash wildcards.
		/// </summary>
		public WMIObject FindIgnoredObject(string strObjectName)
		{
			string name = null;
			WMIObject ignoredobj;
			string[] splitted = strObjectName.Split(".".ToCharArray());
			if (splitted.Length > 0)
			{
				name = splitted[0];
			}

			if (name != null && m_dictIgnoredObjects.TryGetValue(name, out ignoredobj))
			{
                return ignoredobj;
			}
			if (m_dictIgnoredObjects.TryGetValue(strObjectName, out ignoredobj))
			{
                return ignoredobj;
			}
			if (StringComparer.OrdinalIgnoreCase.Equals(name, Consts.strClass_Win32_UserAccount) 
				|| name.StartsWith(Consts.strClass_Win32_UserAccount, StringComparison.OrdinalIgnoreCase))
			{
				// Example: "X.A\B\C" tries "X.A\B\*" and then "X.A\*". It stops when no backslash
				// is left, returning null if neither was found.
				string strKey = strObjectName;
				do
				{
					string searched = strKey.EndsWith("\\*", StringComparison.Ordinal)
						? strKey.Substring(0, strKey.Length - 2) : strKey;
					int index = searched.LastIndexOf('\\');
					if (index == -1)
					{
						break;
					}

					strKey = strKey.Remove(index) + "\\*";
				} while (!m_dictIgnoredObjects.TryGetValue(strKey, out ignoredobj));
				return ignoredobj;
			}

            // For other names, this is null after the two failed lookups.
            return ignoredobj;
			
		}

        #region BinarySerialisers

        /// <summary>
        /// The array paths use the Funcs helpers. The stream path serializes with its own
        /// BinaryFormatter and reports the bytes written as the change in stream position.
        /// </summary>
        private sealed class WMIObjectBinaryProvider : BinaryProvider<WMIObject>
        {
            private BinaryFormatter m_bf = new BinaryFormatter();

            public WMIObjectBinaryProvider() { }

            public override WMIObject FromByteArray(byte[] source, int offset, int length)
            {
                return Funcs.BinaryDeserialize<WMIObject>(source, offset, length);
            }

            public override byte[] ToByteArray(WMIObject obj)
            {
                return Funcs.BinarySerialize(obj);
            }


            public override int GetSize(WMIObject obj)
            {
                return base.GetSize(obj);
            }

            public override int ToByteArray(WMIObject obj, MemoryStream ms)
            {
                long p = ms.Position;
                m_bf.Serialize(ms, obj);
                return (int)(ms.Position - p);
            }
            
        }

        /// <summary>
        /// GetSize reports the UTF-8 byte count, which the dest overload relies on having been
        /// reserved; that overload writes at offset and does not check size.
        /// </summary>
        private sealed class StringUtf8Provider : BinaryProvider<string>
        {
            public override string FromByteArray(byte[] source, int offset, int length)
            {
                return Encoding.UTF8.GetString(source, offset, length);
            }

            public override byte[] ToByteArray(string obj)
            {
                return Encoding.UTF8.GetBytes(obj);
            }

            public override int GetSize(string key)
            {
                return Encoding.UTF8.GetByteCount(key);
            }

            public override void ToByteArray(string key, byte[] dest, int offset, int size)
            {
                Encoding.UTF8.GetBytes(key, 0, key.Length, dest, offset);
            }
        }

        /// <summary>
        /// Converts objects to XML through XmlWMIObject and encodes the text as UTF-7; GetSize and
        /// the dest overload each rebuild the XML string.
        /// </summary>
        private sealed class XmlObjectProvider : BinaryProvider<WMIObject>
        {
            public override WMIObject FromByteArray(byte[] source, int offset, int length)
            {
                return XmlWMIObject.FromXmlString(Encoding.UTF7.GetString(source, offset, length));
            }

            public override byte[] ToByteArray(WMIObject obj)
            {
                return Encoding.UTF7.GetBytes(XmlWMIObject.ToXmlString(obj));
            }

            public override int GetSize(WMIObject obj)
            {
                return Encoding.UTF7.GetByteCount(XmlWMIObject.ToXmlString(obj));
            }
            
            public override void ToByteArray(WMIObject obj, byte[] dest, int offset, int size)
            {
                string xml = XmlWMIObject.ToXmlString(obj);
                Encoding.UTF7.GetBytes(xml, 0, xml.Length, dest, offset);
            }
        }
        #endregion

	}

	/// <summary>
	/// A full name plus a case-insensitive property map; it is Serializable so BinaryFormatter can
	/// store it.
	/// </summary>
	[Serializable]
	public class WMIObject
	{
		protected string m_strFullName;
		protected Dictionary<string, WMIObjectProperty> m_dictProperties = new Dictionary<string, WMIObjectProperty>(
			StringComparer.OrdinalIgnoreCase);

		public WMIObject()
		{
		}

		/// <summary>
		/// Builds a fresh property dictionary, passing each property through WMIObjectProperty's
		/// copy constructor, so renaming the copy or adding properties to it leaves the source
		/// object unchanged.
		/// </summary>
		public WMIObject(WMIObject obj)
		{
			m_strFullName = obj.m_strFullName;
			m_dictProperties.Clear();
			foreach (KeyValuePair<string, WMIObjectProperty> pair in obj.m_dictProperties)
			{
				WMIObjectProperty objProp = new WMIObjectProperty(pair.Value);
				m_dictProperties.Add(pair.Key, objProp);
			}
		}

		public WMIObject(string strObjFullName)
		{
			m_strFullName = strObjFullName;
		}

		public string GetStrFullName()
		{
			return m_strFullName;
		}

		public void SetStrFullName(string strFullName)
		{
			m_strFullName = strFullName;
		}

		/// <summary>
		/// Returns the live map; changes made by callers affect this object.
		/// </summary>
		public Dictionary<string, WMIObjectProperty> GetDictProperties()
		{
			return m_dictProperties;
		}

		/// <summary>
		/// Property names are case-insensitive and the first wins: "N~1" followed by "n~2" keeps
		/// N=1.
		/// </summary>
		public void AddProperty(WMIObjectProperty objProp)
		{
			if (!m_dictProperties.ContainsKey(objProp.GetStrName()))
				m_dictProperties.Add(objProp.GetStrName(), objProp);
		}

		public bool ContainsKey(Dictionary<string, WMIObjectProperty> dumpDict, string key)
		{
			return dumpDict.ContainsKey(key);
		}

		public bool ContainsKey(Dictionary<string, WMIObjectProperty> dumpDict, string key, out WMIObjectProperty objProp)
		{
			objProp = null;
			return dumpDict.TryGetValue(key, out objProp);
		}

		/// <summary>
		/// Replaces this object's contents with the old name and only the properties whose values
		/// differ, ignoring case. Each stored property takes the new value and keeps the old one.
		/// Example: old Size=10 and new Size=12 store Size with value 12 and old value 10, and
		/// return true. Properties missing from the new object are logged, and properties present
		/// only in the new object are not reported.
		/// </summary>
		public bool Compare(WMIObject oldObj, WMIObject newObj)
		{
			bool bModified = false;
			m_strFullName = oldObj.GetStrFullName();
			m_dictProperties.Clear();
			foreach (KeyValuePair<string, WMIObjectProperty> pair in oldObj.GetDictProperties())
			{
				WMIObjectProperty temp1 = pair.Value;
				WMIObjectProperty temp2 = new WMIObjectProperty();
				if (ContainsKey(newObj.m_dictProperties, pair.Key))
				{
					if (ContainsKey(newObj.m_dictProperties, pair.Key, out temp2) && 
						!temp1.GetStrValue().Equals(temp2.GetStrValue(), StringComparison.OrdinalIgnoreCase))
					{
						temp1.GetStrName().ToString();
						WMIObjectProperty newProp = new WMIObjectProperty(temp2);
						newProp.SetStrOldValue(temp1.GetStrValue());
						m_dictProperties.Add(newProp.GetStrName(), newProp);
						bModified = true;
					}
				}
				else
				{
					Tracer.TraceFormatInfo("The new {0} object doesn't contain {1} property", pair.Key, newObj.GetStrFullName());
				}
			}
			return bModified;
		}

		/// <summary>
		/// The lookup ignores case through the dictionary's comparer; it returns null when the
		/// property is absent.
		/// </summary>
		public WMIObjectProperty FindPropertyNoCase(string strPropName)
		{
			WMIObjectProperty tempProp = new WMIObjectProperty();
			if (ContainsKey(m_dictProperties, strPropName, out tempProp))
			{
				return tempProp;
			}
			return null;
		}

	}
}
