// Stand-in for the maker's framework list: a List<T> that raises CollectionChanged after every
// change. A handler may change the list again from inside the event.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Common.Core.Collections
{
    public class ObservableList<T> : IEnumerable<T>, INotifyCollectionChanged
    {
        private readonly List<T> items = new List<T>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count
        {
            get { return items.Count; }
        }

        public T this[int index]
        {
            get { return items[index]; }
        }

        public void Add(T item)
        {
            Insert(items.Count, item);
        }

        public void Insert(int index, T item)
        {
            items.Insert(index, item);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void AddRange(IEnumerable<T> range)
        {
            items.AddRange(range);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Remove(T item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
                return false;
            items.RemoveAt(index);
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public int RemoveAll(Predicate<T> match)
        {
            int removed = items.RemoveAll(match);
            if (removed > 0)
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            return removed;
        }

        public void Clear()
        {
            items.Clear();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public int IndexOf(T item)
        {
            return items.IndexOf(item);
        }

        public T Find(Predicate<T> match)
        {
            return items.Find(match);
        }

        public int FindIndex(int startIndex, Predicate<T> match)
        {
            return items.FindIndex(startIndex, match);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            var handler = CollectionChanged;
            if (handler != null)
                handler(this, e);
        }
    }
}
