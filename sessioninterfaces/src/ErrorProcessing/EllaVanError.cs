/*
 * Declares the two error severities and a parser that turns a marked-up error string into a
 * EllaVanError. It also maps a severity to its key and to its display text.
 */
namespace sessioninterfaces.ErrorProcessing
{
    public enum ErrorTypes { Warning, Error }
    public interface IErrorParser
    {
        /// <summary>
        /// Parse string that contains ellavan error symbol, 
        /// type, text and return object ellavan error type
        /// </summary>
        /// <param name="location">Error location (for example $(Logging.Errors)|Error(|^80071234) occurred while processing {1}$(Details))</param>
        /// <returns>true is parsing succeed</returns>
        bool ParseStringToError(string str, string location, out EllaVanError result);
        string ErrorTypeToKey(ErrorTypes type);
        string ErrorTypeToString(ErrorTypes type);
    }

    /// <summary>
    /// An error or warning parsed from a marked-up error string, with where it occurred.
    /// </summary>
    public class EllaVanError
    {
        public EllaVanError(ErrorTypes type, string text, string location)
        {
            Type = type;
            Text = text;
            Location = location;
        }

        public ErrorTypes Type { get; private set; }
        public string Text { get; private set; }
        public string Location { get; private set; }
    }
}
