// Stand-in for Sanford.Collections.Generic.Deque<T>: a double-ended queue.
using System;
using System.Collections.Generic;

namespace Sanford.Collections.Generic
{
    /// <summary>
    /// ToArray copies from front to back. Popping an empty deque throws
    /// InvalidOperationException.
    /// </summary>
    public class Deque<T> : IEnumerable<T>
    {
        readonly LinkedList<T> items = new LinkedList<T>();

        public int Count { get { return items.Count; } }

        public void PushBack(T item)
        {
            items.AddLast(item);
        }

        public T PopFront()
        {
            if (items.Count == 0) throw new InvalidOperationException("Deque is empty.");
            T item = items.First.Value;
            items.RemoveFirst();
            return item;
        }

        public T PopBack()
        {
            if (items.Count == 0) throw new InvalidOperationException("Deque is empty.");
            T item = items.Last.Value;
            items.RemoveLast();
            return item;
        }

        public T[] ToArray()
        {
            T[] array = new T[items.Count];
            items.CopyTo(array, 0);
            return array;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
