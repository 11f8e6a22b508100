/*
 * Serializes every write to an ObservableCollection: insert, remove, replace, move and clear each
 * run under one lock object. ObjectForLock exposes that lock so other code can hold it while
 * enumerating or making compound updates. Each base method raises CollectionChanged while the lock
 * is still held, so handlers run on the writing thread, inside the lock.
 */
using System.Collections.ObjectModel;

namespace Utils.MVVM
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>, IThreadSafe
    {
        private object _objectForLock = new object();
        public object ObjectForLock
        {
            get
            {
                return _objectForLock;
            }
        }

        protected override void SetItem(int index, T item)
        {
            lock (ObjectForLock)
            {
                base.SetItem(index, item);
            }
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            lock (ObjectForLock)
            {
                base.MoveItem(oldIndex, newIndex);
            }
        }

        protected override void ClearItems()
        {
            lock (ObjectForLock)
            {
                base.ClearItems();
            }
        }

        protected override void RemoveItem(int index)
        {
            lock (ObjectForLock)
            {
                base.RemoveItem(index);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            lock (ObjectForLock)
            {
                base.InsertItem(index, item);
            }
        }
    }
}
