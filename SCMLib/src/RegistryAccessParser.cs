/// <summary>
/// Supplies HandleObjectEvent with registry access masks parsed by Parser.ParseRegistryAccess.
/// </summary>
internal sealed class RegistryAccessParser : HandleObjectEvent
{
    protected override int ParseAccessMask(string accessString)
    {
        return Parser.ParseRegistryAccess(accessString);
    }
}
