namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
    /// <summary>
    /// Messages of the local users and groups analysis.
    /// </summary>
    internal static class LUGUtils
    {
        public const string TrusteeResolvedWithError = "Account {0} was resolved with an error: {1}";
    }
}
