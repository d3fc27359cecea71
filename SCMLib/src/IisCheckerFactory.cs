/*
 * Factory whose CreateChecker builds a new IisInstallationChecker on every call, returned as an
 * IISChecker.
 */
using SCMLib.IIS;

#region extended classes

internal sealed class IisCheckerFactory : IisCheckerFactoryBase
{
    public override IISChecker CreateChecker() 
    {
        return new IisInstallationChecker();
    }
}
#endregion
