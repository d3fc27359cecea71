/// <summary>
/// Returns a new LocalIisChecker on every CreateIisChecker call.
/// </summary>
internal sealed class IisCheckerFactory2 : IisCheckerFactoryBase
{
    public override SCMLib.IIS.IISChecker CreateIisChecker()
    {
        return new LocalIisChecker();
    }
}
