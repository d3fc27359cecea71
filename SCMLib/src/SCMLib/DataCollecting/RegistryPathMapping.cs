using System;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A registry path prefix that is redirected on one platform (Windows version and address width).
    /// </summary>
    public class RegistryPathMapping
    {
        private readonly string prefix;
        private readonly PlatformInfo platform;

        public RegistryPathMapping(string prefix, PlatformInfo platform)
        {
            this.prefix = prefix;
            this.platform = platform;
        }

        /// <summary>
        /// Whether the key path begins with this prefix and the target runs on this platform.
        /// </summary>
        public bool CheckSystemProfileInfo(string target, PlatformInfo targetPlatform)
        {
            return targetPlatform != null && targetPlatform.Version == platform.Version && targetPlatform.AddressWidth == platform.AddressWidth
                && target.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        public string RetriveProfilePrefixName()
        {
            return prefix;
        }
    }
}
