/*
 * Base for sources given by a single name. Two sources are equal when they are of the same type
 * and their names match without regard to case.
 */
using System;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    public abstract class NameSource : SharedObjectSource
    {
        private string _name;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            return _name;
        }

        public override bool Equals(SharedObjectSource other)
        {
            if (other == null || GetType() != other.GetType()) return false;
            return string.Equals(_name, ((NameSource)other)._name, StringComparison.CurrentCultureIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SharedObjectSource);
        }

        public override int GetHashCode()
        {
            return _name == null ? 0 : _name.ToUpper().GetHashCode();
        }
    }
}
