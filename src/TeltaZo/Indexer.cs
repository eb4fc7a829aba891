/*
 * Forwards indexer reads and writes to assignable delegates, so a class can offer obj[i] without
 * holding a collection; if a delegate is unset, reads return default and writes do nothing.
 */
using System;

namespace TeltaZo
{
	public class Indexer<T>
	{
		public Indexer()
		{
		}

		private Func<int, T> _get;
		/// <summary>
		/// The getter is private, so callers can assign the delegate while only the indexer calls
		/// it.
		/// </summary>
		public Func<int, T> get { private get { return _get; } set { _get = value; } }

		private Action<int, T> _set;
		public Action<int, T> set { private get { return _set; } set { _set = value; } }

		public T this[int index]
		{
			get
			{
				if (get == null)
					return default(T);
				return get(index);
			}
			set
			{
				if (set == null)
					return;
				set(index, value);
			}
		}
	}

	public class IndexerReadOnly<TKey, TElement>
	{
		public IndexerReadOnly()
		{
		}

		public IndexerReadOnly(Func<TKey, TElement> get)
		{
			this.get = get;
		}

		private Func<TKey, TElement> _get;
		public Func<TKey, TElement> get { private get { return _get; } set { _get = value; } }

		public TElement this[TKey index]
		{
			get
			{
				if (get == null)
					return default(TElement);
				return get(index);
			}
		}
	}
}
