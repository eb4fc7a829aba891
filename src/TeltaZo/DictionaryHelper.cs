/*
 * Adapts a set of delegates into an IDictionary, so any store can be exposed as a dictionary by
 * passing in its count, lookup, add, remove, key, value and clear operations. Each member forwards
 * to the matching delegate, and the enumerator builds pairs by walking the keys and calling get
 * for each one. Unset delegates stay null. The read-only constructor leaves add, remove and clear
 * unset, and IsReadOnly reports that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TeltaZo {
	public class DictionaryHelper<TKey, TValue> : IDictionary<TKey, TValue> {
		protected Func<int> count;
		protected Func<TKey, bool> containsKey;
		protected Func<TKey, TValue> get;
		protected Action<TKey, TValue> add;
		protected Action<TKey> remove;
		protected Func<IEnumerable<TKey>> keysEnumerable;
		protected Func<ICollection<TKey>> keys;
		protected Func<ICollection<TValue>> values;
		protected Action clear;

		protected DictionaryHelper() { }

		public DictionaryHelper(Func<int> count
							  , Func<TKey, bool> containsKey
							  , Func<TKey, TValue> get
							  , Action<TKey, TValue> add
							  , Action<TKey> remove
							  , Func<ICollection<TKey>> keys
							  , Func<ICollection<TValue>> values
							  , Action clear
								) {
			this.count = count;
			this.containsKey = containsKey;
			this.get = get;
			this.add = add;
			this.remove = remove;
			this.keys = keys;
			this.values = values;
			this.clear = clear;
		}

		/// <summary>
		/// Takes keys as a lazy IEnumerable instead of an ICollection and stores it in
		/// keysEnumerable, leaving keys null, so the Keys properties fall back to it.
		/// </summary>
		public DictionaryHelper(Func<int> count
							  , Func<TKey, bool> containsKey
							  , Func<TKey, TValue> get
							  , Action<TKey, TValue> add
							  , Action<TKey> remove
							  , Func<IEnumerable<TKey>> keys
							  , Func<ICollection<TValue>> values
							  , Action clear
								) {
			this.count = count;
			this.containsKey = containsKey;
			this.get = get;
			this.add = add;
			this.remove = remove;
			this.keysEnumerable = keys;
			this.values = values;
			this.clear = clear;
		}

		// Read only
		public DictionaryHelper(Func<int> count
							  , Func<TKey, bool> containsKey
							  , Func<TKey, TValue> get
							  , Func<ICollection<TKey>> keys
							  , Func<ICollection<TValue>> values
								) {
			this.count = count;
			this.containsKey = containsKey;
			this.get = get;
			this.keys = keys;
			this.values = values;
		}

		public bool ContainsKey(TKey key) {
			return containsKey(key);
		}

		public void Add(TKey key, TValue value) {
			add(key, value);
		}

		/// <summary>
		/// remove is only invoked for a key that containsKey accepts, which is how the bool result
		/// is produced.
		/// </summary>
		public bool Remove(TKey key) {
			if(containsKey(key)) {
				remove(key);
				return true;
			}
			return false;
		}

		public bool TryGetValue(TKey key, out TValue value) {
			if(containsKey(key)) {
				value = get(key);
				return true;
			} else {
				value = default(TValue);
				return false;
			}
		}

		public TValue this[TKey key] {
			get { return get(key); }

			// Without an add delegate the assignment is silently dropped instead of throwing.
			set { if(add != null) add(key, value); }
		}

		/// <summary>
		/// When only the enumerable form was given, a new List is built on every call, so changes
		/// to the returned collection do not reach the source.
		/// </summary>
		ICollection<TKey> IDictionary<TKey, TValue>.Keys { get { return (keys != null) ? keys() : keysEnumerable().ToList(); } }

		public IEnumerable<TKey> Keys { get { return (keys != null) ? keys() : keysEnumerable(); } }

		public ICollection<TValue> Values { get { return values(); } }

		public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }

		public void Clear() { clear(); }

		public bool Contains(KeyValuePair<TKey, TValue> item) { return containsKey(item.Key) && get(item.Key).Equals(item.Value); }

		/// <summary>
		/// Goes through the enumerator, so get is called once per key and there is no bounds check
		/// on array.
		/// </summary>
		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			foreach(var item in this) array[arrayIndex++] = item;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item) {
			if(!Contains(item)) return false;
			remove(item.Key);
			return true;
		}

		public int Count { get { return count(); } }

		/// <summary>
		/// True when any one of get, clear or add is missing; remove is not checked.
		/// </summary>
		public bool IsReadOnly { get { return get == null || clear == null || add == null; } }

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			// Values are fetched lazily per key, so a store changed during enumeration is seen as
			// it is at each step.
			foreach(var item in Keys) yield return new KeyValuePair<TKey, TValue>(item, get(item));
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			foreach(var key in Keys) yield return new KeyValuePair<TKey, TValue>(key, get(key));
		}
	}
}
