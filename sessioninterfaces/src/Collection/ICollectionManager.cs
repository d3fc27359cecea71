/*
 * Defines how ini-backed collections are handled. A manager loads or saves a whole collection
 * object, and an item loads, saves or deletes one instance. The custom ICollection extends the
 * standard generic collection with events raised when items are added or removed.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace sessioninterfaces.Collection
{
    /// <summary>
    /// This interface should be implemented by classes that provide arbitrary number of named 
    /// instances of class T that need to be loaded/saved from/to an .ini file.
    /// </summary>
    /// <typeparam name="T">Type of an object that holds the collection of classes that need to be loaded/saved.</typeparam>
    public interface ICollectionManager<T>
    {
        /// <summary>
        /// Load the collection.
        /// </summary>
        void Load();
        /// <summary>
        /// Save the collection.
        /// </summary>
        void Save();
        /// <summary>
        /// Collection.
        /// </summary>
        T Collection { get; }
    }

    /// <summary>
    /// This interface should be implemented by classes that loads/saves instances of class T
    /// from/to an .ini file.
    /// </summary>
    public interface ICollectionItem<T>
    {
        /// <summary>
        /// Load instance from ini.
        /// </summary>
        void Load();
        /// <summary>
        /// Save instance to ini.
        /// </summary>
        void Save();
        /// <summary>
        /// Delete object from ini.
        /// </summary>
        void Delete();
        /// <summary>
        /// Item.
        /// </summary>
        T Item { get; }
    }

    /// <summary>
    /// The base is written fully qualified because inside this namespace the short name
    /// ICollection&lt;T&gt; refers to this type.
    /// </summary>
    public interface ICollection<T> : System.Collections.Generic.ICollection<T>
    {
        event EventHandler<CollectionChangedEventArgs<T>> AddEvent;
        event EventHandler<CollectionChangedEventArgs<T>> RemoveEvent;
    }
}
