namespace SCMLib
{
    /// <summary>
    /// An object of an XML snapshot (DumpObjectsList): its path, name and properties, and how
    /// much it resembles another object.
    /// </summary>
    public interface IDumpObject
    {
        /// <summary>The path of the object's parent nodes.</summary>
        string Path { get; }

        /// <summary>The names of the object's properties.</summary>
        string[] propNames { get; }

        /// <summary>The display name of the object.</summary>
        string Name { get; }

        /// <summary>The value of the named property.</summary>
        string Get(string name);

        /// <summary>The share (0..1) of properties the two objects have in common.</summary>
        double Compare(IDumpObject to);
    }
}
