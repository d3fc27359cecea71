/*
 * A list-backed collection that raises AddEvent and RemoveEvent when items are added or removed
 * through its public methods, so observers can track membership. AddRange, the indexer setter and
 * the explicit ICollection<T>.Remove change the list without raising either event.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace sessioninterfaces.Collection
{
    public class Collection<T> : ICollection<T>, System.Collections.Generic.ICollection<T>
    {
        #region fields
        List<T> _list = new List<T>();
        #endregion

        #region constructor
        public Collection()
        {
        }
        #endregion

        public void Add(T item)
        {
            _list.Add(item);
            OnAddEvent(new CollectionChangedEventArgs<T>(item));
        }

        public void AddRange(IEnumerable<T> items)
        {
            _list.AddRange(items);
        }

        public bool Contains(T item)
        {
            return _list.Contains(item);
        }

        public void Remove(T item)
        {
            // RemoveEvent fires only if an item was found, and List.Remove drops just the first
            // equal item.
            bool deleted = _list.Remove(item);
            if (deleted)
                OnRemoveEvent(new CollectionChangedEventArgs<T>(item));
        }

        public void RemoveAt(int index)
        {
            // The item is read before removal so the event can carry it; an out-of-range index
            // throws before anything changes.
            T item = _list[index];
            _list.RemoveAt(index);
            OnRemoveEvent(new CollectionChangedEventArgs<T>(item));
        }

        public void Clear()
        {
            // RemoveEvent fires for each item while the list is still full, and the list is
            // emptied only afterwards. Handlers must not modify this collection, since the list is
            // being enumerated during notification.
            foreach (T item in this._list)
                {
                OnRemoveEvent(new CollectionChangedEventArgs<T>(item));
                }
            _list.Clear();
        }

        public T this[int index]
        {
            get { return _list[index]; }
            set { _list[index] = value; }
        }

        #region events
        public event EventHandler<CollectionChangedEventArgs<T>> AddEvent;
        public event EventHandler<CollectionChangedEventArgs<T>> RemoveEvent;
        #endregion

        #region trigger methods
        protected void OnAddEvent(CollectionChangedEventArgs<T> e)
        {
            // The null check skips raising the event when no handler is subscribed.
            if (AddEvent != null)
                AddEvent(this, e);
        }

        protected void OnRemoveEvent(CollectionChangedEventArgs<T> e)
        {
            if (RemoveEvent != null)
                RemoveEvent(this, e);
        }
        #endregion

        #region IEnumerable<T> Members

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        #endregion

        #endregion

        #region ICollection<T> Members

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new Exception("!CopyTo event was fired, that is not implemented in Collection class");
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsReadOnly
        {
            get {
                return false;
            }
        }

        /// <summary>
        /// Reports whether an item was removed but raises no RemoveEvent, unlike the public Remove.
        /// </summary>
        bool System.Collections.Generic.ICollection<T>.Remove(T item)
        {            
            return _list.Remove(item);
        }

        #endregion


        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        #endregion
    }
}
