using System;
using System.Runtime.Serialization;

namespace SCMLib
{
    /// <summary>
    /// Serializes OperatingSystem by its platform and version, for the binary payloads the agent
    /// and its clients exchange: Mono's OperatingSystem refuses to serialize itself
    /// (PlatformNotSupportedException), so its own serialization cannot carry it there.
    /// </summary>
    internal sealed class OperatingSystemSurrogate : ISerializationSurrogate
    {
        /// <summary>
        /// A selector that applies this surrogate to OperatingSystem.
        /// </summary>
        public static ISurrogateSelector Selector()
        {
            SurrogateSelector selector = new SurrogateSelector();
            selector.AddSurrogate(typeof(OperatingSystem), new StreamingContext(StreamingContextStates.All), new OperatingSystemSurrogate());
            return selector;
        }

        public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
        {
            OperatingSystem os = (OperatingSystem)obj;
            info.AddValue("Platform", (int)os.Platform);
            info.AddValue("Version", os.Version.ToString());
        }

        public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
        {
            return new OperatingSystem((PlatformID)info.GetInt32("Platform"), new Version(info.GetString("Version")));
        }
    }
}
