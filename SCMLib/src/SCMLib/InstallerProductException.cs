using System;

namespace SCMLib
{
    /// <summary>
    /// The installer ended with "unknown product" (1605): the package to remove is not installed.
    /// </summary>
    public class InstallerProductException : Exception
    {
        public InstallerProductException(string message)
            : base(message)
        {
        }
    }
}
