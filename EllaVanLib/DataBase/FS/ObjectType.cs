namespace EllaVanLib.DataBase.FS
{
    /// <summary>
    /// Names of the kinds of objects the file-system records hold.
    /// </summary>
    public static class ObjectType
    {
        public const string szFOLDER_OBJ_TYPE = "Folder";
    }
}
