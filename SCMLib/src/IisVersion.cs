/// <summary>
/// IIS version found on a computer.
/// </summary>
internal enum IisVersion
{
    None,
    IIS6_0,
    IIS7_0,
    IIS7_5
}
