/*
 * Collects the DNS server's snapshot records by walking a tree of WMI queries rooted at the server
 * object. The class list comes from a resource text split on line breaks, commas and semicolons.
 * Omitted classes yield a record at once, and the rest become the root's children. GetData is a
 * lazy iterator: it pops queries off a stack, pushes child queries, and yields the leaf records
 * and then each query's own records. Every record it yields goes through Checked, so the omit
 * rules can mark it failed.
 */
using System;
using System.Collections.Generic;
using SCMLib.Properties;
using SCMLib.ServerAnalysis;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Snapshot provider of the DNS server: the server object, the instances of the DNS class list
    /// (its zones) and the DNS records of each, walked as a tree of WMI nodes.
    /// </summary>
    internal sealed class DnsDataProvider : ServerInfoProvider
    {
        private readonly string[] classes;

        public DnsDataProvider(ServerData serverData, ErrorHandler errorHandler, IOmitStore omitStore)
            : base(serverData, errorHandler, omitStore)
        {
            classes = Resources.DNSClassList.Split(new char[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < classes.Length; i++)
                classes[i] = classes[i].Trim();
        }

        public override void Init()
        {
        }

        public override string NameSpace
        {
            get { return @"root\MicrosoftDNS"; }
        }

        public override string[] WMIClassList
        {
            get { return classes; }
        }

        public override string ToString()
        {
            return "DnsDataProvider";
        }

        public override IEnumerable<RecordBuilder> GetData()
        {
            List<string> queried = new List<string>();
            foreach (string wmiClass in classes)
            {
                if (IsObjMatchToOmit(wmiClass))
                    yield return new RecordBuilder(serverData.ServerName, NameSpace, wmiClass, true);
                else
                    queried.Add(wmiClass);
            }

            // The stack makes the walk depth-first: the last child query pushed is expanded next,
            // so sibling subtrees come out in reverse order of discovery.
            Stack<WmiQueryBase> queries = new Stack<WmiQueryBase>();
            queries.Push(new ServerQuery(serverData.ServerName, NameSpace, queried.ToArray(), HandleNodeError));
            while (queries.Count > 0)
            {
                WmiQueryBase query = queries.Pop();
                foreach (WmiObjectNode child in query.GetChildren())
                {
                    WmiQueryBase childQuery = child as WmiQueryBase;
                    if (childQuery != null)
                        queries.Push(childQuery);
                    else if (child != null)
                        yield return Checked(child.SetUpRecordBuilder());
                }
                // A query's own records are yielded after its leaf children and before any of its
                // child queries, which are still waiting on the stack.
                foreach (RecordBuilder record in query.GetRecordBuilders())
                    yield return Checked(record);
            }
        }

        private RecordBuilder Checked(RecordBuilder record)
        {
            // A record that has already failed stays failed; otherwise the base class's omit check
            // decides.
            if (!record.IsFailed)
                record.IsFailed = IsObjMatchToOmit(record);
            return record;
        }

        private bool HandleNodeError(string errorMessage, int errorCode)
        {
            // Node errors are reported against a record for the first configured class, or an
            // empty class name when the list is empty.
            return errorHandler(errorMessage, errorCode, new RecordBuilder(serverData.ServerName, NameSpace, classes.Length > 0 ? classes[0] : string.Empty), ToString());
        }

        /// <summary>
        /// The root of the tree: the DNS server object, whose children are the instances of the class list.
        /// </summary>
        private sealed class ServerQuery : WmiQueryBase
        {
            private readonly string[] classes;

            /// <summary>
            /// For server dc1 the path becomes
            /// \\dc1\root\MicrosoftDNS:MicrosoftDNS_Server.Name=".".
            /// </summary>
            public ServerQuery(string serverName, string nameSpace, string[] classes, ErrorHandlerWithPredefinedProvider handler)
                : base(string.Format(@"\\{0}\{1}:MicrosoftDNS_Server.Name="".""", serverName, nameSpace), null)
            {
                this.classes = classes;
                this.errorHandler = handler;
                SetParentPath(serverName);
            }

            public override WmiObjectNode[] GetChildren()
            {
                List<WmiObjectNode> children = new List<WmiObjectNode>();
                // Only the classes that are not omitted reach this list, so when every class is
                // omitted the root has no children and yields only its own record.
                foreach (string wmiClass in classes)
                    children.AddRange(QueryInstances(wmiClass));
                return children.ToArray();
            }

            public override RecordBuilder[] GetRecordBuilders()
            {
                return new RecordBuilder[] { SetUpRecordBuilder() };
            }
        }
    }
}
