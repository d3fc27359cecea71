using System;

namespace SCMLib.TaskInfo.Version2.Settings
{
    /// <summary>
    /// Settings of the registry audit.
    /// </summary>
    [Serializable]
    public class RegistrySettings : CommonSettings
    {
    }
}
