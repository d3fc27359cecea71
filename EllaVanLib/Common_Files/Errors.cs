namespace EllaVanLib.Common_Files
{
    /// <summary>
    /// Win32 error codes.
    /// </summary>
    public enum Errors
    {
        ERROR_SUCCESS = 0
    }
}
