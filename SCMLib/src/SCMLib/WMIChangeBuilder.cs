/*
 * Turns two stored snapshots of one server into change records for auditing. Compare loads both
 * snapshot files into WMIDump objects that share one payload dictionary, then diffs them. Added,
 * removed and modified WMI objects become ExtChange entries. CollectAudit filters those entries
 * and uses the rule set, loaded once in the static constructor, to expand each property into
 * parsed changes, repeating on its own output. The result passes through an optional upgrade
 * filter before it is returned, and static helpers split server paths and WMI object paths.
 */
using System;
using System.Security;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib.Impl;
using SCMLib.EventAnalysis;
using SCMLib.ServerSessions;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Parsers;
using SCMLib.TaskInfo.Version2;
using EllaVanLib;
using System.Xml.Serialization;
using SCMLib.DataCollecting;
using SCMLib.EventAnalysis.Streams;
namespace SCMLib{
	public partial class WMIChangeBuilder {
		/// <summary>
		/// Shared by every instance and filled once from the embedded rule XML. CollectAudit probes
		/// it with Rules that set only ObjectName and PropertyName, matched through RuleComparer.
		/// </summary>
		static SCMLib.EventAnalysis.Streams.HashSet<Rule> rules;
		private Version sessionVersion;
		private SCMLib.TaskInfo.Version2.Configuration conf;
		private WMIParser parser;
	    static WMIChangeBuilder()
		{
			RuleSet rs = Funcs.XmlDeserialize<RuleSet>(SCMLib.EventAnalysis.RuleSet.GetRuleString());
			rules=new SCMLib.EventAnalysis.Streams.HashSet<Rule>(new RuleComparer());
			rules.Put(rs.rules);
		}

	    /// <summary>
	    /// This case-insensitive dictionary is given to both WMIDump readers and attached by
	    /// reference to changes whose rule is a Payloader, so they all share one instance.
	    /// </summary>
	    private readonly IDictionary<string, string>      payload=new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);


		public WMIChangeBuilder(SCMLib.TaskInfo.Version2.Configuration conf, Version sessionVersion,IIdentityTranslator iit)
		{
			this.sessionVersion=sessionVersion;
			this.conf=conf;
			this.parser=new WMIParser(iit,sessionVersion);
		}

		public List<ExtChange> Compare(string dir,SystemSnapshotFile f1,SystemSnapshotFile f2,string serverName)
		{
			List<ExtChange> exts = new List<ExtChange>();
			SnapshotReader reader1=null,reader2=null;
			WMIDump wmi1=null,wmi2=null;
			WMIDump wmi = null;
			// Readers and dumps are released in the finally block even when something throws. An
			// exception while opening or loading them still reaches the caller. An exception from
			// the diff is only traced, and the changes gathered before it are kept.
			try {
            	reader1 = new SnapshotReader(dir, f1);
				reader2 = new SnapshotReader(dir, f2);

				wmi1 = new WMIDump(reader1,serverName,this.payload);
				wmi2 = new WMIDump(reader2,serverName,this.payload);
				wmi=new WMIDump();

				try {
					// The diff fills wmi, and its result decides whether any changes are built.
					// Added and modified objects are looked up in the later dump wmi2 and removed
					// ones in the earlier dump wmi1, the dump where each object still exists.
					if (wmi.Compare(wmi1,wmi2))
					{
						exts.AddRange(CreateCreatedObjectChanges(wmi,wmi2));
						exts.AddRange(CreateRemovedObjectChanges(wmi,wmi1));
						exts.AddRange(CreateValueChanges(wmi,wmi2));

					}

				} catch (Exception e) {Tracer.TraceFormatInfo("Parsing error= {0}",e);}
			}finally {
				if(wmi1!=null) wmi1.Clear();
				if(wmi2!=null) wmi2.Clear();
                if (wmi != null) wmi.Clear();

				if(reader1!=null) reader1.Dispose();
				if(reader2!=null) reader2.Dispose();
			}

            Tracer.TraceFormatInfo("SCWA - SCWMI - Compare({0}): Changes found={1}",
                    serverName, exts.Count);
			var filters=new List<Filter<ExtChange>>();
			var result=new List<ExtChange>();

			try
			{
				// Without a session version no filter is added; if building OmitUpgradeFilter
				// throws, the chain is built without it.
				if(this.sessionVersion != null)
				{
					filters.Add(new OmitUpgradeFilter(this.sessionVersion));
				}
			}
			catch(Exception e)
			{
				Tracer.TraceFormatInfo("SCWA - SCWMI - Compare(): Cann't process OmitUpgradeFilter={0}",e);
			}

			var chain=new FilterChain<ExtChange>(filters);
			var output=new CollectionOutput<ExtChange>(result);
			var conveyer=chain.CreateOutputConveyer(output);

			foreach(var c in exts)
			{
				conveyer.Write(c);
			}
			// Flush after the last Write lets the conveyer finish its delivery into result before
			// the count is traced and returned.
			conveyer.Flush();

			Tracer.TraceFormatInfo("SCWA - SCWMI - Compare({0}):  Changes after OmitUpgradeFilter={1}", serverName, result.Count);
			return result;
		}
		/// <summary>
		/// Within these builders, wmi1 is the diff dump and wmi2 the dump used for lookup. Each
		/// modified object becomes one ePropModified change, with one detail holding the old and
		/// new value of each changed property.
		/// </summary>
		private List<ExtChange> CreateValueChanges(WMIDump wmi1,WMIDump wmi2)
		{
			List<ExtChange> exts = new List<ExtChange>();
			foreach(KeyValuePair<String,WMIObject> obj in wmi1.GetDictModifiedObjects())
			{
				WMIObject wmiobj = obj.Value;
				string strObjectPath=Funcs.UnescapeString(obj.Key);
				SCChangeElem change=new SCChangeElem();

				change.strObjectPath=strObjectPath;
				change.ctChangeType=ChangeType.ePropModified;

				foreach(KeyValuePair<String,WMIObjectProperty> o in wmiobj.GetDictProperties())
				{
					WMIObjectProperty prop=o.Value;
					SCChangeDetails details=new SCChangeDetails();
					details.strPropName=Funcs.UnescapeString(prop.GetStrName());
					details.strNewVal=prop.GetStrValue();
					details.strOldVal=prop.GetStrOldValue();
					change.arrDetails.Add(details);
				}

                ExtChange change1 = new ExtChange();
                change1.Change = change;
                exts.Add(change1);
			}

			return CollectAudit(exts,wmi2);
		}

		/// <summary>
		/// A removed object keeps only its last values, stored as the old value of each detail; the
		/// new value stays unset.
		/// </summary>
		private List<ExtChange> CreateRemovedObjectChanges(WMIDump wmi1,WMIDump wmi2)
		{
	    	List<ExtChange> exts = new List<ExtChange>();
			foreach(KeyValuePair<String,WMIObject> obj in wmi1.GetDictRemovedObjects())
			{
				WMIObject wmiobj = obj.Value;
				string strObjectPath=AD_Utils.UnescapeString(obj.Key);
				SCChangeElem change=new SCChangeElem();

				change.strObjectPath=strObjectPath;
				change.ctChangeType=ChangeType.ePropRemoved;

                foreach (KeyValuePair<String, WMIObjectProperty> o in wmiobj.GetDictProperties())
                {
                    WMIObjectProperty prop = o.Value;
                    SCChangeDetails details = new SCChangeDetails();
                    details.strPropName = Funcs.UnescapeString(prop.GetStrName());
                    details.strOldVal = prop.GetStrValue();
                    change.arrDetails.Add(details);
                }

                ExtChange change1 = new ExtChange();
                change1.Change = change;
                exts.Add(change1);
			}
			return CollectAudit(exts,wmi2);
		}

		/// <summary>
		/// Added objects mirror the removed case: each property value becomes the new value and the
		/// old value stays unset.
		/// </summary>
		private List<ExtChange> CreateCreatedObjectChanges(WMIDump wmi1,WMIDump wmi2)
		{
	    	List<ExtChange> exts = new List<ExtChange>();
			foreach(KeyValuePair<String,WMIObject> obj in wmi1.GetDictAddedObjects())
			{
				WMIObject wmiobj = obj.Value;
				string strObjectPath=AD_Utils.UnescapeString(obj.Key);
				SCChangeElem change=new SCChangeElem();

				change.strObjectPath=strObjectPath;
				change.ctChangeType=ChangeType.ePropAdded;

                foreach (KeyValuePair<String, WMIObjectProperty> o in wmiobj.GetDictProperties())
                {
                    WMIObjectProperty prop = o.Value;

                    SCChangeDetails details = new SCChangeDetails();
                    details.strPropName = Funcs.UnescapeString(prop.GetStrName());
                    details.strNewVal = prop.GetStrValue();
                    change.arrDetails.Add(details);
                }

                ExtChange change1 = new ExtChange();
                change1.Change = change;
                exts.Add(change1);
			}
			return CollectAudit(exts,wmi2);
		}

		/// <summary>
		/// Returns only changes produced by matching rules, never the input changes themselves, so
		/// a property with no rule contributes nothing. Each pass's output is fed back in at the
		/// end, and an empty input ends that recursion.
		/// </summary>
		private List<ExtChange> CollectAudit(List<ExtChange> change,WMIDump wmi2)
		{
	    	List<ExtChange> exts = new List<ExtChange>();

		    if(change.Count==0) return exts;

		    var bucket1=new List<ExtChange>();

		    AuditFilter1 filter1=new AuditFilter1(wmi2);
		    var conveyer=filter1.CreateOutputConveyer(new CollectionOutput<ExtChange>(bucket1));

		    foreach (ExtChange ex in change) conveyer.Write(ex);
		    conveyer.Flush();

		    foreach(ExtChange ext in bucket1)
			{
                try
                {
                    var change_=ext.Change;
				string ofExt = change_.strObjectPath;
				string ofExtOlver=ofExt;
				string PropertyLesserVersion=null;
                string[] ss=ofExt.Split('.');
				// Split always returns at least one piece, so this keeps the class part before the
				// first dot. For Win32_Service.Name="x" the fallback key is Win32_Service.
				if(ss.Length>0) PropertyLesserVersion=ss[0];
				// Paths were unescaped when the changes were built, so they are escaped again
				// before the lookup in the dump.
				WMIObject o = wmi2.FindObject(Funcs.EscapeString(change_.strObjectPath, false));
			    Rule r1=new Rule();r1.ObjectName=ofExtOlver;
			    Rule r2=new Rule();r2.ObjectName=PropertyLesserVersion;
	    	    foreach(SCChangeDetails details in change_.arrDetails)
	    	    {
                    // A failure on one property is traced, and the remaining properties of the
                    // change are still processed.
                    try
                    {
    		    	r1.PropertyName=details.strPropName;
    		    	r2.PropertyName=details.strPropName;
    		    	// A rule for the full object path takes precedence; the class-level rule is
    		    	// tried only when no full-path rule exists.
    		    	if(rules.Contains(r1))
    		    	{
    		    		Rule r11=rules.Get(r1);
                         exts.AddRange(CreateNewChangesFromCustomProperty(change_,details,o,r11,ext.Audit));


    		    	} 
    		    	else if(PropertyLesserVersion!=null && rules.Contains(r2))
    		    	{
    		    		exts.AddRange(CreateNewChangesFromCustomProperty(change_,details,o,rules.Get(r2),ext.Audit));
    		    	}
                    } catch (Exception e) 
    	    		{
    	    			Tracer.TraceFormatInfo("cannot process change; in CollectAudit propertypath={0} PropertyName ={1}; e={2}", ext.Change.strObjectPath,details.strPropName,e);
    	    		}

	    	    }
                } catch(Exception e) {
                    Tracer.TraceFormatInfo("CollectAudit: Change object processing by filter2 crushed={0}; e={1}", ext.Change.strObjectPath, e);
                }
			}

		    // CollectAudit(exts) runs to completion before AddRange changes exts, so the recursion
		    // sees only this pass's output.
		    exts.AddRange(CollectAudit(exts,wmi2));
			return exts;
		}
		/// <summary>
		/// Builds a template from deep copies of the change (details cleared), the audit and the
		/// rule. Parsing can then rewrite the path, type, MultuValue and the rule copy without
		/// touching the shared rules set or the caller's change. Each change from
		/// ParsePropertyModified yields a copy of the template carrying that change's details and
		/// rule.
		/// </summary>
		private List<ExtChange> CreateNewChangesFromCustomProperty(SCChangeElem ctext,SCChangeDetails details,WMIObject oa,Rule rule,AuditType audit)
		{
			var ret = new List<ExtChange>();

		    var rule_ = Funcs.DeepCopy(rule);

			// initial ext is used mexanizm copy for new exts
			ExtChange ext=new ExtChange();
			ext.Change=Funcs.DeepCopy(ctext);
		    ext.Change.arrDetails.Clear();
			ext.Audit=Funcs.DeepCopy(audit);

		    // Payloader rules get the shared payload dictionary attached by reference.
		    if (rule.auditType == WMIAuditType.Payloader)
		    {
		        ext.Payload = this.payload;
		    }

		    // ParseObject reads the unmodified rule but may replace rule_. A false result means
		    // this property produces no changes.
		    if (!parser.ParseObject(oa, rule, ref ext.Change.strObjectPath,ref ext.Change.strObjectType,ref ext.Change.MultuValue,ref rule_))
		    {
		        return ret;
		    }
		    ext.Rule=rule_;
        	var original=parser.ParsePropertyModified(ext.Rule,details.strPropName,details.strOldVal,details.strNewVal,true,ext.Change.ctChangeType);
		    foreach (ExtChange o in original)
			{
				ExtChange ext1=Funcs.DeepCopy(ext);
				ext1.Change.arrDetails.AddRange(o.Change.arrDetails);
				ext1.Rule = o.Rule;
				ret.Add(ext1);
			}

			return ret;
		}


        #region new_code
        /// <summary>
        /// Drops the leading backslashes and the first segment, so \\SERVER\tmp\x gives tmp\x. With
        /// no further backslash, IndexOf gives -1, Remove(0, 0) removes nothing, and the trimmed
        /// string is returned.
        /// </summary>
        public static string TrimServerRootFromPath(string strPath)
        {
            strPath = strPath.TrimStart('\\');
            int a = strPath.IndexOf('\\');
            return strPath.Remove(0, a + "\\".Length);

        }

        /// <summary>
        /// get serever root from path
        /// </summary>
        /// <param name="strPath">
        /// \\SERVER\tmp
        /// </param>
        /// <returns>
        /// \\SERVER
        /// </returns>
        public static string GetServerRootFromPath(string strPath)
        {
            // Expects exactly two leading backslashes. For \\SERVER\tmp the index in the trimmed
            // text is 6, and keeping 6 + 2 characters gives \\SERVER.
            int index = strPath.TrimStart('\\').IndexOf('\\');
            return strPath.Substring(0, index + "\\".Length + "\\".Length);
        }

        /// <summary>
        /// Returns the text before the first dot, e.g. Win32_Service for Win32_Service.Name="x". A
        /// path with no dot, or whose only dot is at the start, is returned unchanged.
        /// </summary>
        public static string GetWmiClassName(string strPath)
        {
            string str = strPath;
            int index = str.IndexOf('.');
            if (index > 0) str = str.Substring(0, index);
            return str;
        }
        #endregion
	}
}
