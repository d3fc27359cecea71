namespace EllaVanLib
{
    /// <summary>
    /// A task that ProgressBarF.Do runs while it shows its window: RunTask does the work on a worker
    /// thread, CancelTask is called when the user cancels.
    /// </summary>
    public interface ILongTask
    {
        void RunTask();

        void CancelTask();
    }
}
