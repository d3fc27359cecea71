using SCMLib.ServerAnalysis;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using SCMLib.EventAnalysis;
using SCMLib.Impl;
using sessioninterfaces.ErrorProcessing;
using SCMLib.Exceptions;

/// <summary>
/// Adapts the directory error parser to the IErrorParser interface.
/// </summary>
internal sealed class AdErrorParserAdapter : IErrorParser
{
    private sessioninterfaces.ErrorProcessing.ADErrorStringParser parser = new sessioninterfaces.ErrorProcessing.ADErrorStringParser();

    #region IErrorParser Members

    /// <summary>
    /// Does not convert strings to errors.
    /// </summary>
    /// <param name="errKey">Error string key.</param>
    /// <param name="message">Popup message description</param>
    /// <returns>Always returns false and sets error to null.</returns>
    public bool ParseStringToError(string errKey, string message, out EllaVanError error)
    {
        error = null;
        return false;
    }

    public string ErrorTypeToKey(ErrorTypes ErrorType)
    {
        // No AD error conversion supported
        return string.Empty;
    }

    public string ErrorTypeToString(ErrorTypes ErrorType)
    {
        return parser.ErrorTypeToString(ErrorType);
    }
    #endregion IErrorParser Members
}
