namespace EllaVan.Win32.TaskScheduler
{
    /// <summary>
    /// A scheduled-task action of its kind (see <see cref="Action"/>): unbound until a definition
    /// takes it, or wrapping the native action.
    /// </summary>
    public sealed class ShowMessageAction : Action
    {
        public ShowMessageAction()
        {
        }

        internal ShowMessageAction(V2Interop.IShowMessageAction action)
        {
            nativeAction = action;
        }
    }
}
