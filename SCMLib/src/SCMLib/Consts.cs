namespace SCMLib
{
    /// <summary>
    /// WMI class and property names the snapshot comparison treats specially (local accounts,
    /// groups and group membership).
    /// </summary>
    public static class Consts
    {
        public const string strClass_Win32_Group = "Win32_Group";
        public const string strClass_Win32_UserAccount = "Win32_UserAccount";
        public const string strClass_Win32_GroupUser = "Win32_GroupUser";

        public const string strMember_Domain = "Domain";
        public const string strMember_Name = "Name";
        public const string strMember_SID = "SID";
        public const string strMember_LocalAccount = "LocalAccount";
        public const string strMember_GroupComponent = "GroupComponent";
        public const string strMember_PartComponent = "PartComponent";
        public const string strMember_Members = "Members";

        public const string strPropertyTrue = "True";
    }
}
