namespace sessioninterfaces.Collection
{
    public abstract class CollectionManagerBase<TClass,TCollection> 
        where TCollection:new()
    {
        TCollection _view = new TCollection();

        protected CollectionManagerBase()
        { 
        }
        /// <summary>
        /// Load collection items from disk
        /// </summary>
        public abstract void Load();
        public abstract void Save();
        /// <summary>
        /// Collection, that is accsessible from GUI
        /// </summary>
        public TCollection Collection
        {
            get { return this._view; }
        }
    }
}
