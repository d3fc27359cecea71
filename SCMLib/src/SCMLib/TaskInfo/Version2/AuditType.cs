/*
 * Models a set of ReportFlags kept in a list and gives it set semantics: `|` is union, `&` is
 * intersection and `~` is the complement within AllSettings. Equality and hashing ignore order and
 * duplicates. An implicit conversion from a single ReportFlags lets flags be chained onto an
 * AuditType with `|`. The implicit bool conversion is true for a non-empty set, so `(a & b)` tests
 * for overlap. DefaultSettings reads Configuration.RegistryAudit, which that class's static
 * constructor fills in.
 */
using System;
using System.Collections.Generic;
using SCMLib.TaskInfo.Version2.Settings;

namespace SCMLib.TaskInfo.Version2
{
    [Serializable]
    public class AuditType
    {
        /// <summary>
        /// Can be set to null through the Flags setter, so read it only through Flags.
        /// </summary>
        private List<ReportFlags> flags = new List<ReportFlags>(); //the set of Flags

        public AuditType()
        {
        }

        public List<ReportFlags> Flags
        {
            get
            {
                // Replacing null with an empty list means callers of Flags never get null.
                if( flags == null )
                    flags = new List<ReportFlags>();

                return flags;
            }
            set { flags = value; }

        }

        /// <summary>
        /// The empty set of flags.
        /// </summary>
        public static AuditType None
        {
            // Each call builds a new instance, so a caller can change the result without affecting
            // other callers.
            get { return new AuditType(); }
        }

        /// <summary>
        /// Two audit types are equal when they hold the same flags, in any order.
        /// </summary>
        public static bool operator ==(AuditType s1, AuditType s2)
        {
            if( object.ReferenceEquals(s1, s2) )
                return true;
            if( object.ReferenceEquals(s1, null) || object.ReferenceEquals(s2, null) )
                return false;

            // The two containment passes make the comparison order- and duplicate-insensitive; for
            // example [A, A, B] equals [B, A].
            foreach( ReportFlags flag in s1.Flags )
                if( !s2.Flags.Contains(flag) )
                    return false;
            foreach( ReportFlags flag in s2.Flags )
                if( !s1.Flags.Contains(flag) )
                    return false;
            return true;
        }

        public static bool operator !=(AuditType s1, AuditType s2)
        {
            return !(s1 == s2);
        }

        public override bool Equals(object obj)
        {
            // The `as` cast yields null for a non-AuditType, and since this is non-null, == then
            // returns false.
            return this == (obj as AuditType);
        }

        public override int GetHashCode()
        {
            int hash = 0;
            // IndexOf equals i only at a flag's first occurrence, so each distinct flag is XORed
            // once. A duplicate would otherwise cancel itself out, and equal sets must hash alike:
            // [A, B, A] and [B, A] both give hash(A) ^ hash(B).
            for( int i = 0; i < Flags.Count; i++ )
                if( Flags.IndexOf(Flags[i]) == i )
                    hash ^= Flags[i].GetHashCode();
            return hash;
        }

        public static AuditType AllSettings
        {
            get 
            { 
                AuditType audit = new AuditType();
                // Each ReportFlags is implicitly converted to a one-flag AuditType, and the chain
                // of unions collects them all.
                return audit | ReportFlags.DNSConfiguration | ReportFlags.DNSResource | ReportFlags.General | ReportFlags.Hardware |
                    ReportFlags.LUG | ReportFlags.ScheduledTasks | ReportFlags.Services | ReportFlags.Software | ReportFlags.Startup |
                    ReportFlags.RegistryFileSharing | ReportFlags.RegistryGeneral | ReportFlags.RegistryImportantServices | ReportFlags.RegistryOSSecurity |
                    ReportFlags.RegistryPatches | ReportFlags.RegistryRemoteDesktop | ReportFlags.RegistrySecurity | ReportFlags.RegistryStartupAutorun | 
                    ReportFlags.RegistryUSBDevices | ReportFlags.RegistryWindowsFirewall;
            }
        }

        public static AuditType DefaultSettings(EditionType edition)
        { 
            // Any other edition gets AllSettings minus LUG, both DNS flags and every registry
            // flag.
            if( edition == EditionType.FullEdition )
                return AllSettings;
            else
            {
                AuditType reg = new AuditType();
                // The cast on the first flag makes the whole chain AuditType unions.
                reg |= (AuditType)ReportFlags.LUG | ReportFlags.DNSConfiguration | ReportFlags.DNSResource | Configuration.RegistryAudit;
                // ~reg is already AllSettings minus reg; the intersection keeps the result within
                // AllSettings.
                return AllSettings & ~reg;
            }
        }

        public static AuditType operator |(AuditType s1, AuditType s2)
        {
            AuditType result = new AuditType();
            // Only the dictionary keys matter; they remove duplicates, so a flag present in either
            // operand appears once in the result.
            Dictionary<ReportFlags, int> hash = new Dictionary<ReportFlags, int>();

            foreach( ReportFlags flag in s2.Flags )
            {
                hash[flag] = 0;
            }

            foreach( ReportFlags flag in s1.Flags )
            {
                hash[flag] = 0;
            }

            result.Flags = new List<ReportFlags>(hash.Keys);
            return result;
        }

        public static AuditType operator &(AuditType s1, AuditType s2)
        {
            AuditType result = new AuditType();
            Dictionary<ReportFlags, int> hash = new Dictionary<ReportFlags, int>();

            foreach( ReportFlags flag in s1.Flags )
            {
                // Keeps only the flags of s1 that s2 also holds, and the dictionary keys drop
                // repeats from s1.
                if( !s2.Flags.Contains( flag ) )
                    continue;

                hash[flag] = 0;
            }

            result.Flags = new List<ReportFlags>(hash.Keys);
            return result;
        }


        public static AuditType operator ~(AuditType s)
        {
            // The complement is taken against AllSettings, so flags in s that lie outside it are
            // simply ignored.
            AuditType result = AuditType.AllSettings;

            foreach( ReportFlags flag in s.Flags )
                result.Flags.Remove(flag);

            return result;
        }

        public static implicit operator AuditType(ReportFlags rf)
        {
            AuditType result = new AuditType();
            result.Flags.Add( rf );
            return result;
        }

        public static implicit operator bool(AuditType at)
        {
            AuditType current = at;
            return current.Flags.Count > 0;
        }

        public bool this[ReportFlags rf]
        {
            get { return Flags.Contains(rf); }
            set
            {
                if( value )
                {
                    if( !Flags.Contains(rf) )
                        Flags.Add(rf);
                }
                else
                { 
                    // Remove deletes one occurrence per call, so the loop clears duplicates that
                    // may have arrived through the Flags setter.
                    while( Flags.Remove(rf) ){}
                }
            }
        }
    }
}
