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

        /// <summary>Several values in one property (shown one per line).</summary>
        MultiValue,
        srISMultyString = MultiValue,
        srIsMultyString = MultiValue,

        /// <summary>Several values, each of which is compared on its own.</summary>
        srIsMultyStringEx,

        /// <summary>A security descriptor (access control list) in SDDL form.</summary>
        srISObjAcl
    }
}
