namespace SRSBackLib
{
    /// <summary>
    /// Names of the registry roots as they begin a key path (hive\path).
    /// </summary>
    public static class Registry
    {
        public const string HKEY_CLASSES_ROOT = "HKEY_CLASSES_ROOT";
        public const string HKEY_CURRENT_USER = "HKEY_CURRENT_USER";
        public const string HKEY_LOCAL_MACHINE = "HKEY_LOCAL_MACHINE";
        public const string HKEY_USERS = "HKEY_USERS";
        public const string HKEY_CURRENT_CONFIG = "HKEY_CURRENT_CONFIG";
    }
}
