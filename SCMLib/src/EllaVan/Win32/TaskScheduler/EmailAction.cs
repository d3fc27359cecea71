namespace EllaVan.Win32.TaskScheduler
{
    /// <summary>
    /// A scheduled-task action of its kind (see <see cref="Action"/>): unbound until a definition
    /// takes it, or wrapping the native action.
    /// </summary>
    public sealed class EmailAction : Action
    {
        public EmailAction()
        {
        }

        internal EmailAction(V2Interop.IEmailAction action)
        {
            nativeAction = action;
        }
    }
}
