using System;
using System.Collections.Generic;

using EllaVanLib;

namespace sessioninterfaces.Collection
{
    public class CollectionManager<T>
    {
        /// <summary>
        /// items added/removed/unchanged
        /// </summary>
        protected Dictionary<T, State> shadow = new Dictionary<T, State>();
        /// <summary>
        /// view collection, that is accsessible from GUI
        /// </summary>
        protected Collection<T> collection = new Collection<T>();
        /// <summary>
        /// empty constructor
        /// </summary>
        protected CollectionManager()
        {            
            //if "Added" is fired, store it to shadow copy with state "Added"
            this.Collection.AddEvent += new EventHandler<CollectionChangedEventArgs<T>>((sender, e) =>
            {
                if (!this.shadow.ContainsKey(e.Element))
                    this.shadow.Add(e.Element, State.Added);   
                else
                    shadow[e.Element] = State.Added;             
            });

            //add "Removed" is fired, store it to shadow copy with state "Removed"
            this.Collection.RemoveEvent += new EventHandler<CollectionChangedEventArgs<T>>((sender, e) =>
            {
                if (!this.shadow.ContainsKey(e.Element))
                    this.shadow.Add(e.Element, State.Removed);
                else
                    shadow[e.Element] = State.Removed;
            });          
        }
        /// <summary>
        /// add item to collection and shadow collection
        /// </summary>
        /// <param name="item">element to add</param>
        public void Add(T item)
        {
            this.shadow[item] = State.Added;
            this.Collection.Add(item);
        }        
        /// <summary>
        /// Determines whether a specified element exists in view collection
        /// </summary>
        /// <param name="item">element to searh</param>
        /// <returns>true if exists, otherwise - false</returns>
        public bool Contains(T item)
        {
            return this.Collection.Contains(item);
        }
        /// <summary>
        /// determine if item exists in collection. If exists remove it from collection and shadow copy with State.Removed
        /// </summary>
        /// <param name="item">item to searh</param>
        public void Remove(T item)
        {
            if (this.Collection.Contains(item))
                this.shadow[item] = State.Removed;
            this.Collection.Remove(item);
        }
        /// <summary>
        /// remove item at the specified index from collection and mark it in shadow copy with State.Removed
        /// </summary>
        /// <param name="index">index of item to remove</param>
        public void RemoveAt(int index)
        {
            this.shadow[this.Collection[index]] = State.Removed;
            this.Collection.RemoveAt(index);
        }

        /// <summary>
        /// Clear collections
        /// </summary>
        public void Clear()
        {
            foreach (T item in this.Collection)
                this.shadow[item] = State.Removed;

            this.Collection.Clear();
        }
        #region properties
        /// <summary>
        /// Collection, that is accsessible from GUI
        /// </summary>
        public Collection<T> Collection
        {
            get { return collection; }            
        }                
        #endregion
    }
}
