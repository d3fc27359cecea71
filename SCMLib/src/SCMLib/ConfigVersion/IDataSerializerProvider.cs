using System;
using System.Xml.Serialization;

namespace SCMLib.ConfigVersion
{
    /// <summary>
    /// Gives the XML serializer of each stored configuration version.
    /// </summary>
    public interface IDataSerializerProvider
    {
        XmlSerializer GetSerializerByType(Type type);
        XmlSerializer GetLegacySerializer();
        XmlSerializer GetCurrentSerializer();
    }
}
