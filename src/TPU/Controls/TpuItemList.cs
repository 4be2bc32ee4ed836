using System;
using System.Collections;
using System.Collections.Generic;

namespace DRAVEVIO.Robotics.Paint.TPU.Controls
{
    /// <summary>The items of a list control (safe to fill from any thread); each change tells the owner.</summary>
    public class TpuItemList<T> : IEnumerable<T> where T : class
    {
        private readonly Action _changed;
        private readonly Action<T> _added;
        private readonly List<T> _list = new List<T>();
        internal readonly object SyncRoot = new object();

        /// <summary>added (may be null) is told of each added item before changed (may be null).</summary>
        internal TpuItemList(Action changed, Action<T> added = null)
        {
            _changed = changed;
            _added = added;
        }

        public int Count
        {
            get
            {
                lock (SyncRoot)
                {
                    return _list.Count;
                }
            }
        }

        /// <summary>The item at index, or null outside the list.</summary>
        public T this[int index]
        {
            get
            {
                lock (SyncRoot)
                {
                    return index >= 0 && index < _list.Count ? _list[index] : null;
                }
            }
        }

        public void Add(T item)
        {
            if (item == null)
            {
                return;
            }
            lock (SyncRoot)
            {
                _list.Add(item);
            }
            if (_added != null)
            {
                _added(item);
            }
            Changed();
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                _list.Clear();
            }
            Changed();
        }

        private void Changed()
        {
            if (_changed != null)
            {
                _changed();
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            lock (SyncRoot)
            {
                return ((IEnumerable<T>)_list.ToArray()).GetEnumerator();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
