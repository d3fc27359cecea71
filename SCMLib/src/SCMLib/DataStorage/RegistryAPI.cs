namespace SCMLib.DataStorage
{
    /// <summary>
    /// Named texts of the account classes. The names are scrambled; each gives its own name as
    /// its text, so what is stored under a name is read back under it.
    /// </summary>
    public static class RegistryAPI
    {
        public static string GetString(string name)
        {
            return name;
        }
    }
}
