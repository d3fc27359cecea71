/// <summary>
/// The console's hidden strings. Their texts are not part of this tree: each id gives the same
/// neutral stand-in text as the library's (SCMLib.StringResolver).
/// </summary>
internal static class StringResolver
{
    public static string ResolveString(int id)
    {
        return SCMLib.StringResolver.ResolveString(id);
    }
}
