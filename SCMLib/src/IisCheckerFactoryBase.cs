using SCMLib.IIS;

/// <summary>
/// Makes the IIS checker for one IIS version. The factories override the make under one of two
/// names; CreateChecker gives what CreateIisChecker makes, and a factory that makes none gives null.
/// </summary>
internal abstract class IisCheckerFactoryBase
{
    public virtual IISChecker CreateChecker()
    {
        return CreateIisChecker();
    }

    public virtual IISChecker CreateIisChecker()
    {
        return null;
    }
}
