/*
 * Groups several disposables so one using block can release them all. Each constructor drops null
 * arguments and keeps the rest in a list in argument order, Add appends more later, objects hands
 * them out lazily, and Dispose calls Dispose on each in that same order.
 */
using System;
using System.Collections.Generic;


namespace TeltaZo
{
    public class MultiUsing : IDisposable
    {
        List<IDisposable> items = new List<IDisposable>();

        public MultiUsing(IDisposable o)
        {
            if (o != null)
                items.Add(o);
        }

        /// <summary>
        /// Each larger constructor chains to the next smaller one, so o1 is stored first and a null
        /// anywhere is skipped without shifting the others.
        /// </summary>
        public MultiUsing(IDisposable o1, IDisposable o2) : this(o1)
        {
            if (o2 != null)
                items.Add(o2);
        }

        public MultiUsing(IDisposable o1, IDisposable o2, IDisposable o3) : this(o1, o2)
        {
            if (o3 != null)
                items.Add(o3);
        }

        public MultiUsing(IDisposable o1, IDisposable o2, IDisposable o3, IDisposable o4) : this(o1, o2, o3)
        {
            if (o4 != null)
                items.Add(o4);
        }

        public MultiUsing(IDisposable o1, IDisposable o2, IDisposable o3, IDisposable o4, IDisposable o5) : this(o1, o2, o3, o4)
        {
            if (o5 != null)
                items.Add(o5);
        }

        public MultiUsing(IDisposable[] vObjects)
        {
            if (vObjects == null)
                return;

            foreach (IDisposable o in vObjects)
            {
                if (o != null)
                    items.Add(o);
            }
        }

        /// <summary>
        /// Unlike the constructors, Add stores o as given, null included.
        /// </summary>
        public void Add(IDisposable o)
        {
            items.Add(o);
        }

        /// <summary>
        /// Yields straight from the live list, so changing the list while enumerating makes
        /// List&lt;T&gt; throw.
        /// </summary>
        public IEnumerable<IDisposable> objects
        {
            get
            {
                foreach (IDisposable o in items)
                    yield return o;
            }
        }


        public void Dispose()
        {
            foreach (IDisposable o in items)
            {
                o.Dispose();
            }
        }

    }
}
