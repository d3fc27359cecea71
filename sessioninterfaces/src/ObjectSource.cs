/*
 * Abstract base for every object source: subclasses supply validation, a type name, display text
 * and a deep copy.
 */
using System;

namespace sessioninterfaces {
    public abstract class ObjectSource : ICloneable {
        public abstract bool Validate(out string str);

        public virtual string Hint // error hint
		{
            get {
                return string.Empty;
            }
        }

        public virtual string ToStringEx()
		{
            // Example: a subclass with type name "Domain" and ToString "corp" gives "domain corp".
            return Sett.culture.TextInfo.ToLower(SourceTypeName) + " " + ToString();
        }

        public abstract string SourceTypeName
		{
            get;
        }

        public abstract object Clone(); // deep copy
	}
}
