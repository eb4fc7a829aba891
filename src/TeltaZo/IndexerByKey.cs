/*
 * Wraps a pair of injected delegates so callers can read and write by key through an indexer while
 * the code that stores the data lives elsewhere. Either delegate may be left unset: reads then
 * give default(TElement) and writes are dropped without error. IndexerList adds a third delegate
 * that supplies the whole sequence of elements.
 */
using System;
using System.Collections.Generic;

namespace TeltaZo {
    /// <summary>
    ///     索引器，用于创建索引注入类。
    ///     例如，在某个类中定义 public static Indexer 以便外部将某个方法作为索引器注入。
    ///     外部可以通过 ...Dict.Get(key, value); 访问索引器
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    public class Indexer<TKey, TElement> {
        public Indexer() {
        }

        public Indexer(Func<TKey, TElement> @get, Action<TKey, TElement> @set) {
            this.@get = @get;
            this.@set = @set;
        }

        private Action<TKey, TElement> setter;

        private Func<TKey, TElement> getter;

        /// <summary>
        /// Only assignment is public. The private getter lets the indexer call the delegate, so
        /// outside code can inject a lookup but cannot read it back.
        /// </summary>
        public Func<TKey, TElement> @get {
            private get {
                return getter;
            }
            set {
                getter = value;
            }
        }

        public Action<TKey, TElement> @set {
            private get {
                return setter;
            }
            set {
                setter = value;
            }
        }

        public TElement GetOrDefault(TKey key) {
            return this[key];
        }

        /// <summary>
        /// With no lookup injected, an int element reads as 0 and a reference type as null. With no
        /// setter injected, an assignment does nothing.
        /// </summary>
        public TElement this[TKey key] {
            get {
                if (@get == null) {
                    return default(TElement);
                }
                return @get(key);
            }
            set {
                if (@set == null) {
                    return;
                }
                @set(key, value);
            }
        }
    }

    /// <summary>
    ///     索引器，用于创建索引注入类。
    ///     例如，在某个类中定义 public static Indexer 以便外部将某个方法作为索引器注入。
    ///     外部可以通过 ...Dict.Get(key, value); 访问索引器
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TElement"></typeparam>
    public class IndexerList<TKey, TElement> : Indexer<TKey, TElement> {
        public IndexerList() {
        }

        public IndexerList(Func<TKey, TElement> @get, Action<TKey, TElement> @set, Func<IEnumerable<TElement>> values) : base(@get, @set) {
            this.valuesDef = values;
        }

        private Func<IEnumerable<TElement>> valuesGetter;

        public Func<IEnumerable<TElement>> valuesDef {
            private get {
                return valuesGetter;
            }
            set {
                valuesGetter = value;
            }
        }

        /// <summary>
        /// Invokes the supplier on every read, so each access gets a new sequence rather than a
        /// cached one.
        /// </summary>
        public IEnumerable<TElement> values {
            get {
                return valuesDef();
            }
        }
    }
}
