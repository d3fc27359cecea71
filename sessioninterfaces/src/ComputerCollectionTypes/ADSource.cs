/*
 * Shared base for domain and site sources: a name plus ComputerType flags. Equality and hashing
 * are built from both, and GetComputers is left to subclasses.
 */
using System;
using System.Collections.Generic;

namespace sessioninterfaces.ComputerCollectionTypes
{
    public abstract class ADSource : SharedObjectSource, IEquatable<ADSource>
    {
        private string m_name;
        private ComputerType m_type;

        protected ADSource()
        {
        }

        public string Name
        {
            get { return this.m_name; }
            set { this.m_name = value; }
        }

        public ComputerType ComputerType
        {
            get { return this.m_type; }
            set { this.m_type = value; }
        }

        public override string ToString()
        {
            return this.m_name;
        }

        public override bool Equals(SharedObjectSource other)
        {
            return Equals(other as ADSource);
        }

        public bool Equals(ADSource other)
        {
            if (other == null) return false;
            // Requiring the same concrete type keeps a domain and a site of the same name apart.
            if (GetType() != other.GetType()) return false;
            if (Object.ReferenceEquals(this, other)) return true;
            // Names match without regard to case under the current culture, and the role flags
            // must then match exactly.
            if (m_name.Equals(other.m_name, StringComparison.CurrentCultureIgnoreCase))
                return this.ComputerType == other.ComputerType;
            return false;
        }

        public override int GetHashCode()
        {
            // Upper-casing matches the case-insensitive name test in Equals.
            return m_name.ToUpper().GetHashCode() ^ (int)this.m_type;
        }

        /// <summary>
        /// A source needs a name and at least one computer role.
        /// </summary>
        public override bool Validate(out string str)
        {
            str = string.Empty;
            if (string.IsNullOrEmpty(m_name) || m_name.Trim().Length == 0)
            {
                str = "Empty string";
                return false;
            }
            if (m_type == ComputerType.None)
            {
                str = "No computer type selected";
                return false;
            }
            return true;
        }

        public abstract List<string> GetComputers();
    }
}
