namespace EllaVanLib.DataBase.SC
{
    /// <summary>
    /// How the value of a configuration property is to be read and shown.
    /// </summary>
    public enum WMISCMValueType
    {
        /// <summary>A plain single string.</summary>
        String = 0,
        Bool,
        Int,
        DateTime,
        Flags,

        /// <summary>A REG_MULTI_SZ style list: the values are compared as sets.</summary>
        srISMultyString,

        /// <summary>Several values in one property, split by the multi-string separator
        /// and shown one per line.</summary>
        srIsMultyString,
        MultiValue = srIsMultyString,

        /// <summary>Several values split by the extended separator.</summary>
        srIsMultyStringEx,

        /// <summary>A security descriptor (access control list) in SDDL form.</summary>
        srISObjAcl
    }
}
