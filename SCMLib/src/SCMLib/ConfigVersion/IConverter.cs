using System;
using System.Collections.Generic;

namespace SCMLib.ConfigVersion
{
    /// <summary>
    /// A configuration version that can be built from the older versions it names.
    /// </summary>
    public interface IConverter
    {
        ICollection<Type> CanConvertFrom();
        object ConvertFrom(object config);
    }
}
