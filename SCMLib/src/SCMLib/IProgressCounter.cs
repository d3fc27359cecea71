namespace SCMLib
{
    /// <summary>
    /// A long job that tells how far it got: a percentage and the text of its current step.
    /// </summary>
    public interface IProgressCounter
    {
        int Percent { get; }

        string Step { get; }
    }
}
