/*
 * Holds items of one ItemBase-derived type in a BindingList and turns changes to it into events.
 * Every way of adding ends in Insert, which stores the item, links the item's own Deleted and
 * Saved events to Remove and ItemSaved, then raises ItemAdded. Remove raises ItemDeleted.
 * Subclasses can override Insert, Remove, Clear and the On... raisers to add their own steps.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Leap.Timesheet.Synchronisation;

namespace Leap.Timesheet.ObjectModel
{
    public class ApplicationObjectCollection<T> where T : ItemBase
    {
        #region Events

        public event EventHandler<DataEventArgs<T>> ItemAdded;
        public event EventHandler<DataEventArgs<T>> ItemSaved;
        public event EventHandler<DataEventArgs<T>> ItemDeleted;
        public event EventHandler Cleared;
        public event EventHandler Loaded;
        #endregion Events

        #region Fields
        private readonly BindingList<T> _list = new BindingList<T>();
        #endregion

        #region Constructors

        internal ApplicationObjectCollection() {}

        #endregion Constructors

        #region Methods

        public T AddNew()
        {
            // Looks up the public parameterless constructor; for a T without one, ctor is null and
            // the Invoke below throws NullReferenceException.
            ConstructorInfo ctor = typeof(T).GetConstructor(new Type[0]);

            T retval = (T)ctor.Invoke(new Object[0]);

            Add(retval);

            return retval;
        }

        /// <summary>
        /// Returns a new List holding the same item references, so adding to or removing from it
        /// leaves this collection unchanged.
        /// </summary>
        public List<T> ToList()
        {
            List<T> newList = new List<T>();

            newList.AddRange(_list);

            return newList;
        }
        
        public T[] ToArray()
        {
            List<T> newList = ToList();

            return newList.ToArray();
        }

        public void AddRange(List<T> list)
        {
            foreach (T item in list)
                Add(item);
        }

        /// <summary>
        /// Appends by inserting at the current Count and returns the count afterwards: with 3
        /// items, the new item goes to index 3 and 4 is returned.
        /// </summary>
        public Int32 Add(Object value) 
        {
            Insert(this.Count, value);
            return this.Count;
        }

        /// <summary>
        /// Inserts at index 0, moving existing items up by one, and always returns 0.
        /// </summary>
        public Int32 AddToFront(Object value)
        {
            Insert(0, value);
            return 0;
        }

        public virtual void Clear() 
        {
            _list.Clear();
            
            OnCleared();
        }
        
        /// <summary>
        /// The cast to T throws InvalidCastException for a value of another type rather than
        /// returning false; IndexOf behaves the same way.
        /// </summary>
        public Boolean Contains(Object value) 
        {
            return _list.Contains((T)value);
        }

        public Int32 IndexOf(Object value) 
        {
            return _list.IndexOf((T)value);
        }

        protected virtual void Insert(Int32 index, Object value) 
        {
            T item = (T)value;

            _list.Insert(index, (T)value);

            // An item that raises Deleted removes itself from this collection through Remove,
            // which then raises ItemDeleted.
            item.Deleted += delegate(Object sender, EventArgs e) {
                Remove(sender);
            };

            item.Saved += delegate(Object sender, EventArgs e)
            {
                OnItemSaved(item);
            };

            // Raised after the handlers are attached, so ItemAdded subscribers see the item
            // already in the list.
            OnItemAdded(item);
        }

        public virtual void Remove(Object value)
        {
            T item = (T)value;

            // Only the list removal is locked. ItemDeleted is raised outside the lock, and it is
            // raised even when the item was not in the list, since BindingList.Remove does nothing
            // for a missing item.
            lock (this)
            {
                _list.Remove(item);
            }

            OnItemDeleted(item);
        }

        #endregion Methods

        #region Indexers

        public T this[Int32 index] 
        {
            get { return _list[index]; }
        }

        #endregion Indexers

        #region Properties

        public Int32 Count 
        {
            get { return _list.Count; }
        }

        #endregion Properties
  
        #region IEnumerable Members

        public IEnumerator<T> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        #endregion

        #region EventHandlers

        protected virtual void OnItemDeleted(T item)
        {
            if (ItemDeleted != null)
                ItemDeleted(this, new DataEventArgs<T>(item));
        }  

        protected virtual void OnItemAdded(T item)
        {
            if (ItemAdded != null)
                ItemAdded(this, new DataEventArgs<T>(item));
        }

        protected virtual void OnCleared()
        {
            if (Cleared != null)
                Cleared(this, new EventArgs());
        }
        protected virtual void OnItemSaved(T item)
        {
            if (ItemSaved != null)
                ItemSaved(this, new DataEventArgs<T>(item));
        }
     
        protected void OnLoaded()
        {
            if (Loaded != null)
                Loaded(this, new EventArgs());
        }
        #endregion EventHandlers
    }
}
