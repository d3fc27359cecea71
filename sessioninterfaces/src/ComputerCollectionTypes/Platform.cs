/*
 * A platform a computer source belongs to, identified by its id (see PredefinedPlatform).
 */
using System;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    public class Platform : IEquatable<Platform>
    {
        private int _id;
        private string _name;

        /// <summary>
        /// Leaves ID at 0 and Name null until the properties are set.
        /// </summary>
        public Platform()
        {
        }

        public Platform(int id, string name)
        {
            _id = id;
            _name = name;
        }

        public int ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Platforms are equal when their IDs match; names are not compared, so two platforms with
        /// the same ID and different names count as equal.
        /// </summary>
        public bool Equals(Platform other)
        {
            return other != null && other._id == _id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Platform);
        }

        public override int GetHashCode()
        {
            // The ID itself serves as the hash, which keeps it consistent with Equals.
            return _id;
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
