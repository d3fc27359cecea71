using EllaVanLib.DataBase.SC;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Counts the changes a reader gives; RefreshCount reads a new pass of the reader.
    /// </summary>
    public class ScObjCounter
    {
        private readonly IReader<SCChangeElem> reader;
        private int count;

        public ScObjCounter(IReader<SCChangeElem> reader)
        {
            this.reader = reader;
        }

        public void RefreshCount()
        {
            int n = 0;
            foreach (SCChangeElem elem in reader)
                n++;
            count = n;
        }

        public int GetNumOf()
        {
            return count;
        }
    }
}
