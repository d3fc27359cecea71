namespace SCMLib.Win32Api
{
    /// <summary>
    /// dwOptions of RegCreateKeyEx.
    /// </summary>
    public enum RegOption
    {
        NonVolatile = 0,
        BackupRestore = 4
    }
}
