/*
 * Carries the single item added to or removed from a Collection<T> to its AddEvent and RemoveEvent
 * handlers.
 */
using System;

namespace sessioninterfaces.Collection
{
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        T _element;
        public CollectionChangedEventArgs(T element)
        {
            this._element = element;
        }

        public T Element
        {
            get
            {
                return _element;
            }
        }
    }
}
