namespace EllaVan.Win32.TaskScheduler
{
    /// <summary>
    /// The target an action is prepared for (<see cref="Action.PrepareTarget"/>); none of its
    /// members is called.
    /// </summary>
    internal sealed class ActionTarget
    {
    }
}
