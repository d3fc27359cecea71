/// <summary>
/// Hidden strings of the files outside the SCMLib namespace: the same stand-in text per id as
/// SCMLib.StringTable.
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
