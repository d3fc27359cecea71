namespace Ellavan
{
    /// <summary>
    /// Messages of the snapshot reader.
    /// </summary>
    public static class Resources
    {
        public static string UnknownFileType
        {
            get { return "Unknown snapshot file type: {0}"; }
        }
    }
}
