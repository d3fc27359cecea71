using System;

namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// The registry key (and optionally value) that stores a setting, as patterns filled in from
    /// the properties of the object the setting belongs to; registry events on a matching key
    /// tell who changed the setting.
    /// </summary>
    [Serializable]
    public class RegistryRecord
    {
        public StringTemplate registryKey;
        public StringTemplate registryValue;
    }
}
