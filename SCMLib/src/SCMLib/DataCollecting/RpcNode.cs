/*
 * Builds a lazily expanded tree of name nodes for a zone on a server by running rpcutil.exe and
 * parsing its text output. EnumNodes starts at a node name, "@" by default. EnumChildren runs the
 * tool for one node and creates an RpcNode for each "Children of" block. Each constructor reads
 * six properties, then requests its own children and parses its records. Path and FQDN are derived
 * by walking up the parent chain.
 */
using System;
using System.Collections.Generic;
using SCMLib.ServerAnalysis;

namespace SCMLib.DataCollecting {
    public class RpcNode {
        private RpcNode parent;
        private int numRecords;
        private int numSubnodes;
        private string zone;
        private ServerData computer;
        private int flags;
        private string nodeName;
        private IEnumerable<RpcNode> childNodes;
        private IEnumerable<RecordInfo> records;

        /// <summary>
        /// Only the first six parsed lines become properties. Dictionary.Add throws on a repeated
        /// key, and the four lookups below throw if a key is absent or its value is not numeric.
        /// </summary>
        private RpcNode ( string nodeInfo, ProcessRuner enumClient, string zone, RpcNode parent ) {
            OutputParser outputParser = new OutputParser ( nodeInfo, "\r\n+" );
            int num = 0;
            Dictionary<string, string> dictionary = new Dictionary<string, string> ();
            string str = parent != null ? parent.NodeName : (string) null;
            this.parent = parent;
            this.SetZone ( zone );
            this.SetServer ( enumClient.Comp );
            foreach ( string nodeInfo1 in outputParser.NodeList ) {
                if ( num++ == 6 )
                    break;
                KeyValuePair<string, string> keyValuePair = OutputParser.ParseProp ( OutputParser.TrimWrongData ( nodeInfo1 ) );
                dictionary.Add ( keyValuePair.Key, keyValuePair.Value );
            }
            this.numSubnodes = int.Parse ( dictionary["cChildren"] );
            this.numRecords = int.Parse ( dictionary["cSubNodes"] );
            this.SetFlags ( int.Parse ( dictionary["dwFlags"] ) );
            this.SetName ( dictionary["dwIdentifier"] );
            if ( this.numSubnodes > 0 )
                this.SetChildNodes ( RpcNode.EnumChildren ( enumClient, zone, this.NodeName + ( string.IsNullOrEmpty ( str ) || str == "@" ? string.Empty : "." + str ), this ) );
            else
                this.SetChildNodes ( (IEnumerable<RpcNode>) new RpcNode[0] );
            // Record text starts four characters past the first line break after the sixth
            // separator match, so MatchList must hold at least six matches whenever numRecords is
            // positive.
            if ( this.numRecords > 0 )
                this.SetRecords ( RecordInfo.EnumRecords ( nodeInfo.Substring ( nodeInfo.IndexOf ( Environment.NewLine, outputParser.MatchList[5].Index + outputParser.MatchList[5].Length ) + 4 ), this ) );
            else
                this.SetRecords ( (IEnumerable<RecordInfo>) new RecordInfo[0] );
        }

        public string Path {
            get {
                if ( this.NodeName == "@" ) {
                    if ( this.parent != null )
                        return this.parent.Path;
                    return this.Zone;
                }
                int num = this.NodeName.IndexOf ( '.' );
                string nodeName = this.NodeName.Substring ( 0, num == -1 ? this.NodeName.Length : num );
                if ( this.parent != null )
                    return this.parent.Path + "." + nodeName;
                return this.Zone + "." + nodeName;
            }
        }

        public string FQDN {
            get {
                if ( this.NodeName == "@" ) {
                    if ( this.parent != null )
                        return this.parent.FQDN;
                    return this.Zone;
                }
                int num = this.NodeName.IndexOf ( '.' );
                string str = this.NodeName.Substring ( 0, num == -1 ? this.NodeName.Length : num );
                if ( this.parent != null )
                    return str + "." + this.parent.FQDN;
                return str + "." + this.Zone;
            }
        }

        public string Zone {
            get {
                return this.zone;
            }
        }

        private void SetZone ( string zone ) {
            this.zone = zone;
        }

        /// <summary>
        /// Each call creates a new ProcessRuner for the server, and the whole tree below shares it.
        /// </summary>
        public static IEnumerable<RpcNode> EnumNodes ( ServerData computer, string zone, string nodeName = "@" ) {
            return RpcNode.EnumChildren ( new ProcessRuner ( computer ), zone, nodeName, (RpcNode) null );
        }

        public ServerData Server {
            get {
                return this.computer;
            }
        }

        private void SetServer ( ServerData server ) {
            this.computer = server;
        }

        private static IEnumerable<RpcNode> EnumChildren ( ProcessRuner runner, string zone, string nodeName, RpcNode parentNode ) {
            string rawOutput = runner.Run ( "rpcutil.exe", "-z " + zone + " -n " + nodeName + " -e" ).ReadToEnd ();
            string separatorText = "No children for node " + Environment.NewLine;
            // Output is parsed only if it starts with the "No children for node" line or ends with
            // "No records"; any other output yields no nodes at all.
            if ( !rawOutput.StartsWith ( separatorText ) && !rawOutput.EndsWith ( "No records" ) )
                yield break;
            // Both markers are removed before splitting, so they do not end up inside a node
            // block.
            rawOutput = rawOutput.Replace ( separatorText, string.Empty ).Replace ( "No records", string.Empty );
            OutputParser childParser = new OutputParser ( rawOutput, "\r\n*Children\\s+of\\s+" );
            foreach ( string currentLine in childParser.NodeList )
                yield return new RpcNode ( currentLine, runner, zone, parentNode );
        }

        public override string ToString () {
            return this.FQDN;
        }

        public int Flags {
            get {
                return this.flags;
            }
        }

        private void SetFlags ( int flags ) {
            this.flags = flags;
        }

        public string NodeName {
            get {
                return this.nodeName;
            }
        }

        private void SetName ( string identifier ) {
            this.nodeName = identifier;
        }

        public IEnumerable<RpcNode> ChildNodes {
            get {
                return this.childNodes;
            }
        }

        private void SetChildNodes ( IEnumerable<RpcNode> nodes ) {
            this.childNodes = nodes;
        }

        public IEnumerable<RecordInfo> Records {
            get {
                return this.records;
            }
        }

        private void SetRecords ( IEnumerable<RecordInfo> records ) {
            this.records = records;
        }
    }
}
