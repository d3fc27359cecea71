namespace SCMLib
{
    /// <summary>
    /// Names the XML snapshot reader (DumpObjectsList) uses: node and attribute names of the
    /// snapshot XML and the files beside the program that adjust it.
    /// </summary>
    public static class KnownNames
    {
        /// <summary>Attribute holding the name of an Objects node.</summary>
        public const string NameAttribute = "Name";

        /// <summary>Node name of a property of an object.</summary>
        public const string PropertyNodeName = "Property";

        /// <summary>Property that names an object.</summary>
        public const string NameKey = "Name";

        /// <summary>Suffix added to a property name that occurs more than once.</summary>
        public const string DuplicateKeySuffix = "#";

        /// <summary>File beside the program mapping an object path to the property that names it ("path:property" lines).</summary>
        public const string NameMapFile = "\\NameMap.txt";

        /// <summary>File beside the program listing object paths (wildcards allowed) whose groups are read as one object.</summary>
        public const string IgnoreListFile = "\\IgnoreList.txt";
    }
}
