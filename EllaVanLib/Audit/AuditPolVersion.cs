namespace EllaVanLib.Audit
{
    /// <summary>
    /// Layout of the granular audit policy kept by a computer, by its Windows version (minor version
    /// of NT 6): 6.0, 6.1 and 6.2 and later differ in the subcategories they hold.
    /// </summary>
    public enum AuditPolVersion
    {
        Nt60 = 0,
        Nt61 = 1,
        Nt62 = 2
    }
}
