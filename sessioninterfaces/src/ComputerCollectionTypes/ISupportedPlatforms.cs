using System.Collections.Generic;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// This interface should be implemented by classes that contain lists of supported platforms.
    /// </summary>
    public interface ISupportedPlatforms
    {
        /// <summary>
        /// contains the list of platforms supported by product/session provider.
        /// </summary>
        List<Platform> SupportedPlatforms { get; }
    }
}
