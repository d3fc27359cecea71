using System.ComponentModel;

namespace EllaVanLib
{
    /// <summary>
    /// Text of a Win32 error code, as the system describes it.
    /// </summary>
    public class HResultConvertToMessage
    {
        public string GetMessage(int errorCode)
        {
            return new Win32Exception(errorCode).Message;
        }
    }
}
