/*
 * Flattens a raw security descriptor into an ordered list of (section, entry) pairs: owner and
 * group first, then each known ACE of the discretionary ACL, then each of the system ACL. The
 * subtraction operator compares two such lists entry by entry and keeps what the left one has and
 * the right one lacks. ToString renders the pairs of the requested sections as text. Entries keep
 * the raw SID and mask, so the SID is turned into a name through the shared translator, and the
 * rights type is chosen, only when the text is rendered.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using SCMLib.DataCollecting;

namespace SCMLib
{
    /// <summary>
    /// A security descriptor as lines of text per part (owner and group, access entries, audit
    /// entries), with account names from the identity translator. Subtracting one from another
    /// leaves the lines of the first that the second does not have: what was removed or added.
    /// </summary>
    public class SDDLVisualizer
    {
        private readonly IIdentityTranslator translator;
        /// <summary>
        /// Kept in insertion order, and duplicates are kept: two identical ACEs give two pairs. The
        /// section key lets ToString filter by flag, and it stops an owner entry from matching a
        /// group entry that has the same SID.
        /// </summary>
        private readonly List<KeyValuePair<AccessControlSections, Entry>> entries = new List<KeyValuePair<AccessControlSections, Entry>>();

        /// <summary>
        /// Value equality over all four fields; the subtraction operator is what uses it.
        /// </summary>
        private sealed class Entry : IEquatable<Entry>
        {
            public string Prefix;
            public SecurityIdentifier Sid;
            /// <summary>
            /// -1 marks the owner and group entries, which ToString prints without rights.
            /// </summary>
            public int Mask;
            public string Suffix;

            public bool Equals(Entry other)
            {
                // Equals(Sid, other.Sid) resolves to object.Equals, so two null SIDs count as
                // equal, and otherwise SecurityIdentifier's own value comparison decides.
                return other != null && Prefix == other.Prefix && Mask == other.Mask && Suffix == other.Suffix && Equals(Sid, other.Sid);
            }
        }

        /// <summary>
        /// Used by the subtraction operator to get an empty visualizer that shares the left
        /// operand's translator.
        /// </summary>
        private SDDLVisualizer(IIdentityTranslator translator)
        {
            this.translator = translator;
        }

        public SDDLVisualizer(IIdentityTranslator translator, RawSecurityDescriptor sd)
            : this(translator)
        {
            // A null descriptor gives an empty visualizer, so subtracting it from another
            // visualizer keeps every line of the other.
            if (sd == null)
                return;
            if (sd.Owner != null)
                Add(AccessControlSections.Owner, "Owner", sd.Owner, -1, null);
            if (sd.Group != null)
                Add(AccessControlSections.Group, "Group", sd.Group, -1, null);
            AddAcl(AccessControlSections.Access, sd.DiscretionaryAcl);
            AddAcl(AccessControlSections.Audit, sd.SystemAcl);
        }

        private void AddAcl(AccessControlSections section, RawAcl acl)
        {
            if (acl == null)
                return;
            foreach (GenericAce ace in acl)
            {
                // Only ACEs that carry a single SID and mask (KnownAce) are listed; other ACEs are
                // skipped without notice.
                KnownAce known = ace as KnownAce;
                if (known == null)
                    continue;
                string kind;
                switch (ace.AceType)
                {
                    case AceType.AccessAllowed:
                    case AceType.AccessAllowedObject:
                        kind = "Allow";
                        break;
                    case AceType.AccessDenied:
                    case AceType.AccessDeniedObject:
                        kind = "Deny";
                        break;
                    case AceType.SystemAudit:
                    case AceType.SystemAuditObject:
                        // Example: a SystemAudit ACE whose AuditFlags are Success and Failure
                        // gives the prefix "Audit Success, Failure".
                        kind = "Audit " + ace.AuditFlags;
                        break;
                    default:
                        kind = ace.AceType.ToString();
                        break;
                }
                // The suffix is null when there are no inheritance flags, so ToString leaves out
                // the bracketed part; ContainerInherit with ObjectInherit gives
                // "(ContainerInherit, ObjectInherit)".
                string inheritance = ace.InheritanceFlags == InheritanceFlags.None ? null : ace.InheritanceFlags.ToString();
                Add(section, kind, known.SecurityIdentifier, known.AccessMask, inheritance);
            }
        }

        private void Add(AccessControlSections section, string prefix, SecurityIdentifier sid, int mask, string suffix)
        {
            Entry e = new Entry();
            e.Prefix = prefix;
            e.Sid = sid;
            e.Mask = mask;
            e.Suffix = suffix;
            entries.Add(new KeyValuePair<AccessControlSections, Entry>(section, e));
        }

        /// <summary>
        /// Nested loop: each pair of a is kept unless b has a pair with the same section and an
        /// equal entry. One matching entry in b removes every equal copy in a. Example: a holds
        /// Allow X and Deny Y, b holds Allow X, so the result holds only Deny Y. The result reuses
        /// a's Entry objects.
        /// </summary>
        public static SDDLVisualizer operator -(SDDLVisualizer a, SDDLVisualizer b)
        {
            SDDLVisualizer result = new SDDLVisualizer(a.translator);
            foreach (var pair in a.entries)
            {
                bool found = false;
                foreach (var other in b.entries)
                {
                    if (other.Key == pair.Key && other.Value.Equals(pair.Value))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    result.entries.Add(pair);
            }
            return result;
        }

        /// <summary>
        /// The lines of the given parts, joined by the multi-value separator; the access masks
        /// are shown as values of <paramref name="rightsType"/>. Empty when there are none.
        /// </summary>
        public string ToString(Type rightsType, AccessControlSections sections)
        {
            List<string> lines = new List<string>();
            foreach (var pair in entries)
            {
                // AccessControlSections is a flags enum, so passing Access | Audit selects both
                // kinds of lines.
                if ((pair.Key & sections) == 0)
                    continue;
                Entry e = pair.Value;
                // With no translator, the SID's string form (S-1-5-...) is shown instead of a
                // name.
                string name = translator != null ? translator.Sid2Name(e.Sid) : e.Sid.Value;
                string line = e.Prefix + " " + name;
                if (e.Mask != -1)
                    line += ": " + Enum.ToObject(rightsType, e.Mask).ToString();
                if (e.Suffix != null)
                    line += " (" + e.Suffix + ")";
                lines.Add(line);
            }
            // No matching entries gives an empty string.
            return string.Join(Globals.sdsSeperatorSZ, lines.ToArray());
        }
    }
}
