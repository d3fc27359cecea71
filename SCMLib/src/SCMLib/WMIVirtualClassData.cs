using System.IO;

namespace SCMLib
{
    /// <summary>
    /// A class named in ClassVirtualization.ini (a begin_class ... end_class section).
    /// </summary>
    public class WMIVirtualClassData
    {
        private readonly string className;

        public WMIVirtualClassData(string className)
        {
            this.className = className;
        }

        public string GetClassName()
        {
            return className;
        }

        /// <summary>Writes the section body as it is read back ("classname NAME").</summary>
        public void PrintToStream(StreamWriter sw)
        {
            sw.WriteLine("classname " + className);
        }
    }
}
