/// <summary>
/// Converts a registry access-mask string to an int by passing it to Parser.ParseRegistryAccess.
/// </summary>
internal sealed class RegistryAccessParser2 : RegistryAccessParserBase
{
    protected override int ParseAccessMask(string accessMask)
    {
        return Parser.ParseRegistryAccess(accessMask);
    }
}
