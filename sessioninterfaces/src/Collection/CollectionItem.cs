using System;
using System.IO;

using EllaVanLib;

namespace sessioninterfaces.Collection
{
    /// <summary>
    /// Base class to store collection items, i.e. products or scopes 
    /// </summary>
    public class CollectionItem<T>:ICollectionItem<T>
    {
        T _item;
        /// <summary>
        /// object to be serialized and dewserializeD
        /// </summary>
        public T Item
        { 
            get { return this._item; }            
        }
        string _path = String.Empty;

        public CollectionItem(string path) {
            this._path = path;
        }
        /// <summary>
        /// constructor, that provides initial values for item and filename
        /// </summary>
        /// <param name="path">file name to store xml file</param>
        /// <param name="item">item to serialize</param>
        public CollectionItem(string path, T item):this(path)
        {
            this._item = item;
        }
        #region ICollectionItem<T> Members
        /// <summary>
        /// load item from xml file by item's _path
        /// </summary>
        public virtual void Load()
        {
            string s = File.ReadAllText(_path);
            this._item = XmlUtility.XmlStr2Obj<T>(s);
        }
        /// <summary>
        /// save item to xml file on disc
        /// </summary>
        public virtual void Save()
        {
            File.WriteAllText(this._path,
                XmlUtility.Obj2XmlStr(this._item));
        }

        public void Delete()
        {
            if (File.Exists(_path))
                File.Delete(_path);
        }

        #endregion
    }
}
