/*
 * An insertion-ordered dictionary kept as two parallel lists, keys and values, plus a map from
 * each key to its list position. Lookups by key go through the map, while position-based access,
 * enumeration and serialization walk the lists in order. Every add, insert and removal must keep
 * map[k] equal to the index of k in keys, so removals and inserts shift the stored positions of
 * later keys. Clone deep-copies reference values, and Read/Write serialize the pairs as
 * alternating Key and Value children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TeltaZo {
	public class DictionaryList<TKey, TValue> : IDictionary<TKey, TValue>, ICloneable<DictionaryList<TKey, TValue>>, ISerializable {
		/// <summary>
		/// Invariant: map[k] == i exactly when keys[i] is k, and values[i] is its value.
		/// </summary>
		private Dictionary<TKey, int> map;
		private List<TKey> keys;
		private List<TValue> values;
		private Indexer<TKey> _keyIndexer;
		private Indexer<TValue> _valueIndexer;

		public TValue this[TKey key] {
			get { return values[map[key]]; }
			set { Add(key, value); }
		}

		/// <summary>
		/// With secure true a missing key returns the first value, or default when empty; with
		/// secure false a missing key throws from the map lookup.
		/// </summary>
		public TValue this[TKey key, bool secure] {
			get {
				if(!keys.Contains(key) && secure) return (values.Count == 0) ? default(TValue) : values[0];
				return values[map[key]];
			}

			set { Add(key, value); }
		}

		public ICollection<TKey> Keys { get { return keys; } }
		public ICollection<TValue> Values { get { return values; } }

		public int Count { get { return values.Count; } }

		public bool IsReadOnly { get { return false; } }

		public DictionaryList() {
			map = new Dictionary<TKey, int>();
			keys = new List<TKey>();
			values = new List<TValue>();
		}

		/// <summary>
		/// A new key is appended at index map.Count; an existing key is overwritten in place and
		/// keeps its position. Example: with a at 0 and b at 1, Add(c, v) sets map[c] = 2 and grows
		/// both lists to 3.
		/// </summary>
		public void Add(TKey key, TValue value) {
			if(!map.ContainsKey(key)) {
				map[key] = map.Count;
				keys.Add(default(TKey));
				values.Add(default(TValue));
			}
			int i = map[key];
			keys[i] = key;
			values[i] = value;
		}

		public void Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }

		public void Clear() {
			map.Clear();
			keys.Clear();
			values.Clear();
		}

		public DictionaryList<TKey,TValue> Clone() { return Clone(true); }

		/// <summary>
		/// Created once and bound to GetKeyAt, which reads the live list, so the same indexer stays
		/// valid after Clear or other changes.
		/// </summary>
		public Indexer<TKey> key {
			get {
				if(_keyIndexer == null) {
					_keyIndexer = new Indexer<TKey>();
					_keyIndexer.get = GetKeyAt;
				}
				return _keyIndexer;
			}
		}
		public Indexer<TValue> value {
			get {
				if(_valueIndexer == null) {
					_valueIndexer = new Indexer<TValue>();
					_valueIndexer.get = GetValueAt;
				}
				return _valueIndexer;
			}
		}

		public DictionaryList<TKey,TValue> Clone(bool cloneValues) {
			var newDict = new DictionaryList<TKey, TValue>();
			for(int i = 0; i < keys.Count; i++) {
				TValue itemValue = values[i];
				// Value types and strings are copied as is; other values use their own
				// ICloneable<TValue>.Clone, or else a new instance filled by reflection over all
				// instance fields.
				if(cloneValues && !typeof(TValue).IsValueType && !(itemValue is string)) {
					var aValue = itemValue as ICloneable<TValue>;
					if(aValue != null) itemValue = aValue.Clone();
					else {
						TValue copy = (TValue)ReflectUti.Create(typeof(TValue));
						ReflectUti.CopyTo(itemValue, copy, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy, true, true, true, false);
						itemValue = copy;
					}
				}
				newDict.Add(keys[i], itemValue);
			}
			return newDict;
		}

		[Obsolete("Use .key[i] instead")]
		public TKey KeyAtIndex(int index) { return keys[index]; }
		[Obsolete("Use .value[i] instead")]
		public TValue ValueAtIndex(int index) { return values[index]; }

		/// <summary>
		/// After removal every position at or past index drops by one. Example: a, b, c with
		/// RemoveAt(1) removes b and moves c from 2 to 1.
		/// </summary>
		public void RemoveAt(int index) {
			map.Remove(keys[index]);
			keys.RemoveAt(index);
			values.RemoveAt(index);
			foreach(var key in keys) if(map[key] >= index)
					map[key]--;
		}

		public void Insert(int index, TKey key, TValue value) {
			if(keys.Contains(key)) throw new Exception("A key with the same name already exists");
			// ToList snapshots the map because entries are reassigned inside the loop. Example: a
			// at 0 and b at 1 with Insert(1, x, v) moves b to 2 and puts x at 1.
			foreach(var item in map.ToList()) if(item.Value >= index) map[item.Key] = item.Value + 1;
			map[key] = index;
			keys.Insert(index, key);
			values.Insert(index, value);
		}

		public int IndexOf(TValue value) { return values.IndexOf(value); }
		public int IndexOfKey(TKey key) { return keys.IndexOf(key); }

		public bool Contains(KeyValuePair<TKey, TValue> item) {
			if(map.ContainsKey(item.Key)) {
				int i = map[item.Key];
				if(object.Equals(values[i], item.Value)) return true;
			}
			return false;
		}

		public bool ContainsKey(TKey key) { return map.ContainsKey(key); }

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) {
			for(int i = 0; i < keys.Count; i++) array[arrayIndex + i] = new KeyValuePair<TKey, TValue>(keys[i], values[i]);
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() {
			for(int i = 0; i < keys.Count; i++) yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
		}

		public bool Remove(TKey key) {
			if(map.ContainsKey(key)) {
				RemoveAt(map[key]);
				return true;
			}
			return false;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item) {
			if(map.ContainsKey(item.Key)) {
				int i = map[item.Key];
				TValue v = values[i];
				if(v.Equals(item.Value)) {
					RemoveAt(i);
					return true;
				}
			}
			return false;
		}

		public bool TryGetValue(TKey key, out TValue value) {
			value = default(TValue);
			if(!map.ContainsKey(key)) return false;
			value = values[map[key]];
			return true;
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			for(int i = 0; i < keys.Count; i++) yield return new KeyValuePair<TKey, TValue>(keys[i], values[i]);
		}

		/// <summary>
		/// Pairs each Value child with the nearest Key child before it; a Value with no pending Key
		/// is dropped, and a second Key before any Value replaces the first.
		/// </summary>
		public void Read(ISerializerReader reader) {
			Clear();
			TKey key = default(TKey);
			bool hasKey = false;
			foreach(var chil in reader.Children) {
				switch(chil.Name) {
					case "Key":
						key = chil.Read<TKey>();
						hasKey = true;
						break;
					case "Value":
						TValue value = chil.Read<TValue>();
						if(hasKey) {
							this[key] = value;
							hasKey = false;
						}
						break;
				}
			}
		}

		public void Write(ISerializerWriter writer) {
			foreach(var item in Keys) {
				writer.Write("Key", item, false);
				// Passes true as the third argument only when TValue is unsealed and carries
				// SerializeAttribute.
				writer.Write("Value", this[item], !typeof(TValue).IsSealed && ReflectUti.HasAttribute<SerializeAttribute>(typeof(TValue)));
			}
		}

		// eviterebbe di cacheare _keyIndexer e _valueIndexer nella Clear come non funzionanti piu, ma 
		// invece li deve mantenere funzionanti per il nuovo contenuto
		private TKey GetKeyAt(int i) { return keys[i]; }
		private TValue GetValueAt(int i) { return values[i]; }
	}
}
