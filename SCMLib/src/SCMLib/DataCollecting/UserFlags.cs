/*
 * Bit flags of a user account's flag word, as held in UserInfo.usri20_flags or in
 * userAccountControl; one value carries several flags at once, each tested with bitwise AND.
 */
using System;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Flags of a user account (usri*_flags, userAccountControl).
    /// </summary>
    [Flags]
    public enum UserFlags
    {
        Script = 0x1,
        /// <summary>
        /// Example: a flag word of 0x202 is NormalAccount (0x200) with AccountDisable (0x2) set.
        /// </summary>
        AccountDisable = 0x2,
        HomedirRequired = 0x8,
        Lockout = 0x10,
        PasswdNotReqd = 0x20,
        PasswdCantChange = 0x40,
        EncryptedTextPasswordAllowed = 0x80,
        TempDuplicateAccount = 0x100,
        NormalAccount = 0x200,
        InterdomainTrustAccount = 0x800,
        WorkstationTrustAccount = 0x1000,
        ServerTrustAccount = 0x2000,
        PasswdExpiresNever = 0x10000,
        MnsLogonAccount = 0x20000,
        SmartcardRequired = 0x40000,
        TrustedForDelegation = 0x80000,
        NotDelegated = 0x100000,
        UseDesKeyOnly = 0x200000,
        DontRequirePreauth = 0x400000,
        PasswordExpired = 0x800000
    }
}
