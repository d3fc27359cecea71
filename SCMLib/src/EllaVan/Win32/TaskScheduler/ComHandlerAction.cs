namespace EllaVan.Win32.TaskScheduler
{
    /// <summary>
    /// A scheduled-task action of its kind (see <see cref="Action"/>): unbound until a definition
    /// takes it, or wrapping the native action.
    /// </summary>
    public sealed class ComHandlerAction : Action
    {
        public ComHandlerAction()
        {
        }

        internal ComHandlerAction(V2Interop.IComHandlerAction action)
        {
            nativeAction = action;
        }
    }
}
