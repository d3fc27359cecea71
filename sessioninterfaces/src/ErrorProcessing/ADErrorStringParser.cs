/*
 * The error parser of the directory products. A marked-up error string starts with the key of its
 * severity, "$(Logging.Errors)" or "$(Logging.Warnings)", then '|' and the error text; for example
 * "$(Logging.Errors)|Access denied" gives an Error with text "Access denied".
 */
namespace sessioninterfaces.ErrorProcessing
{
    public class ADErrorStringParser : IErrorParser
    {
        private const char Separator = '|';

        public bool ParseStringToError(string str, string location, out EllaVanError result)
        {
            result = null;
            if (string.IsNullOrEmpty(str))
                return false;
            foreach (ErrorTypes type in new ErrorTypes[] { ErrorTypes.Error, ErrorTypes.Warning })
            {
                string prefix = ErrorTypeToKey(type) + Separator;
                if (str.StartsWith(prefix, System.StringComparison.Ordinal))
                {
                    result = new EllaVanError(type, str.Substring(prefix.Length), location);
                    return true;
                }
            }
            return false;
        }

        public string ErrorTypeToKey(ErrorTypes type)
        {
            return type == ErrorTypes.Error ? "$(Logging.Errors)" : "$(Logging.Warnings)";
        }

        public string ErrorTypeToString(ErrorTypes type)
        {
            return type == ErrorTypes.Error ? "Error" : "Warning";
        }
    }
}
