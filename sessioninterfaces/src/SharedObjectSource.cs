/*
 * Base for object sources that can be compared and deep-copied.
 */
using System;

namespace sessioninterfaces {
    public abstract class SharedObjectSource : ObjectSource, ICloneable {
        public abstract bool Equals(SharedObjectSource other);
    }
}
