/*
 * Keeps elements in a linked list sorted by ascending Level from First to Last, so Dequeue takes
 * the highest level from the end in constant time. Enqueue finds its insertion point by walking
 * back from the end. The ICollection members search or copy the list in its stored order, and the
 * nested enumerator walks it from First, the reverse of dequeue order.
 */
using System;
using System.Collections.Generic;

namespace TeltaZo
{
    public class PriorityQueue<T> : ICollection<T>
    {
        #region Objects

        private class Entry
        {
            public int Level;
            public T element;
            public Entry()
            {
            }
        }

        #endregion

        LinkedList<Entry> nodes = new LinkedList<Entry>();

        #region Methods

        public PriorityQueue(){}

        /// <summary>
        /// Walks back past every entry whose level is greater or equal, then inserts after the
        /// first lower one, or at the front if there is none. Levels [2,5,5] plus a new 5 give
        /// [2,5new,5,5], and since dequeuing starts at the end, equal levels come out first in,
        /// first out. A new 9 goes straight after the last 5.
        /// </summary>
        public void Enqueue(T element, int Level = 5)
        {
            Entry entry = new Entry();

            entry.Level = Level;
            entry.element = element;
        
            if (nodes.Count == 0)
            {
                nodes.AddLast(entry);
                return;
            }
            else
            {
                LinkedListNode<Entry> current = nodes.Last;
            
                while (current != null && current.Value.Level >= Level)
                    current = current.Previous;

                if (current == null)
                {
                    nodes.AddFirst(entry);
                }
                else
                {
                    nodes.AddAfter(current, entry);
                }
            }
        }

        /// <summary>
        /// Returns default(T) on an empty queue, which looks the same as a stored default value.
        /// </summary>
        public T Dequeue()
        {
            LinkedListNode<Entry> node = nodes.Last;
            if (node != null)
            {
                nodes.Remove(node);
                return node.Value.element;
            }

            return default(T);
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Uses Enqueue's default level of 5.
        /// </summary>
        public void Add(T item)
        {
            Enqueue(item);
        }

        public void Clear()
        {
            nodes.Clear();
        }

        public bool Contains(T item)
        {
            foreach (Entry entry in nodes)
            {
                if (entry.element.Equals(item))
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Does nothing for a null array or a negative index, and copies elements lowest level
        /// first, not in dequeue order.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null || arrayIndex < 0)
                return;

            foreach (Entry entry in nodes)
                array[arrayIndex++] = entry.element;
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Removes only the first match in list order. Entry has no Equals override, so
        /// LinkedList.Remove finds that exact node by reference. Returning at once avoids
        /// continuing the foreach over a modified list.
        /// </summary>
        public bool Remove(T item)
        {
            foreach (Entry entry in nodes)
            {
                if (entry.element.Equals(item))
                {
                    return nodes.Remove(entry);
                }
            }

            return false;
        }

        #endregion

        #region IEnumerable<T> Members

        public IEnumerator<T> GetEnumerator()
        {
            return new PriorityQueueEnumerator(this);
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        class PriorityQueueEnumerator : IEnumerator<T>
        {
            /// <summary>
            /// atStart tells the state before the first MoveNext apart from the state after the end
            /// of the list, since currentNode is null in both.
            /// </summary>
            PriorityQueue<T> queue;
            bool atStart;

            LinkedListNode<Entry> currentNode;

            public PriorityQueueEnumerator(PriorityQueue<T> queue)
            {
                atStart = true;
                this.queue = queue;
            }

            #region IEnumerator<T> Members

            public T Current
            {
                get { if (currentNode == null)  return default(T); else return currentNode.Value.element; }
            }

            #endregion

            #region IDisposable Members

            public void Dispose()
            {
                
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                if (currentNode == null && atStart == true)
                {
                    atStart = false;
                    currentNode = queue.nodes.First;
                    return currentNode != null;
                }
                             
                currentNode = currentNode.Next;
                return currentNode != null;

            }

            public void Reset()
            {
                atStart = true;
                currentNode = null;
            }

            #endregion
        }


    }
}
