/*
 * Represents one membership link between a group and an account on a named server. The constructor
 * builds two fixed identifier strings of the form \\server\group:account, one raw and one with
 * each part escaped through AD_Utils.EscapeString in DN mode. It also stores both components in
 * the inherited values table, and ToString and ToEscapedString return those strings.
 */
using System.Security.Principal;
using SCMLib.ServerAnalysis;
using System.DirectoryServices;

using ActiveDs;
using EllaVanLib;


namespace SCMLib.DataCollecting
{
    public class Win32_GroupUser : Win32_Class
    {
        public const string ClassName = "Win32_GroupUser";
        public const string Class = ClassName;
        private Win32_Group groupComponent;
        private Win32_Account partComponent;

        private string str;
        private string escapedStr;
        public Win32_GroupUser(Win32_Group groupComponent, Win32_Account partComponent, string servername)
        {
            this.groupComponent = groupComponent;
            this.partComponent = partComponent;
            // For server "SRV", group text "G" and account text "A" this yields \\SRV\G:A. Both
            // strings are built once here, so later changes to either component's ToString output
            // are not reflected.
            str = string.Format(@"\\{0}\{1}:{2}", new object[] { servername, groupComponent.ToString(), partComponent.ToString() });
            escapedStr = string.Format(@"\\{0}\{1}:{2}", new object[] { servername, AD_Utils.EscapeString(groupComponent.ToString(), "DN"), AD_Utils.EscapeString(partComponent.ToString(), "DN") });

            values["GroupComponent"] = GroupComponent;
            values["PartComponent"] = PartComponent;

        }
        public Win32_Group GroupComponent
        {
            get { return groupComponent; }
        }
        public Win32_Account PartComponent
        {
            get { return partComponent; }
        }
        public override string ToString()
        {
            return str;
        }
        public override string ToEscapedString()
        {
            return escapedStr;
        }
    }
}
