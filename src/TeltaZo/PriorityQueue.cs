using System;
using System.Collections.Generic;

namespace TeltaZo
{
    public class PriorityQueue<T> : ICollection<T>
    {
        #region Objects

        private class ActionQueue
        {
            public int Level;
            public T element;
            public ActionQueue()
            {
            }
        }

        #endregion

        LinkedList<ActionQueue> nodes = new LinkedList<ActionQueue>();

        #region Methods

        public PriorityQueue(){}

        public void Enqueue(T element, int Level = 5)
        {
            ActionQueue stuff = new ActionQueue();

            stuff.Level = Level;
            stuff.element = element;
        
            if (nodes.Count == 0)
            {
                var node = nodes.AddLast(stuff);
                return;
            }
            else
            {
                LinkedListNode<ActionQueue> current = nodes.Last;
            
                while (current != null && current.Value.Level >= Level)
                    current = current.Previous;

                if (current == null)
                {
                    var node = nodes.AddFirst(stuff);
                }
                else
                {
                    var node = nodes.AddAfter(current, stuff);
                }
            }
        }

        public T Dequeue()
        {
            LinkedListNode<ActionQueue> node = nodes.Last;
            if (node != null)
            {
                nodes.Remove(node);
                return node.Value.element;
            }

            return default(T);
        }

        #endregion

        #region ICollection<T> Members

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
            foreach (ActionQueue stuff in nodes)
            {
                if (stuff.element.Equals(item))
                    return true;
            }
            
            return false;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            if (array == null || arrayIndex < 0)
                return;

            foreach (ActionQueue stuff in nodes)
                array[arrayIndex++] = stuff.element;
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(T item)
        {
            foreach (ActionQueue stuff in nodes)
            {
                if (stuff.element.Equals(item))
                {
                    return nodes.Remove(stuff);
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
            PriorityQueue<T> queue;
            bool atStart;

            LinkedListNode<ActionQueue> currentNode;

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
