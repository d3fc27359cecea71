/// <summary>
/// Hidden strings of SCMLib's files: the same stand-in text per id as SCMLib.StringResolver.
/// </summary>
static class StringTable
{
    public static string axq(int id)
    {
        return SCMLib.StringResolver.axq(id);
    }

    public static string Get(int id)
    {
        return SCMLib.StringResolver.axq(id);
    }
}
