/*
 * Keeps objects alive only while they are used within a time span, and ends them otherwise. Each
 * constructor registers the object in a shared static list and starts, once per process, a
 * background task. Every 10 ms the task first drops objects whose cancellation token was
 * cancelled, then checks one registered object in round-robin order. If that object has gone
 * unused longer than its duration and canExpire allows it, the task invokes the constructor
 * callback, then OnEnd, then Dispose, which unregisters it. KeepAlive resets the idle clock. The
 * generic subclass wraps a value: reading it refreshes the clock, writing it re-registers the
 * object, and OnEnd disposes and clears the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TeltaZo
{
    public class AutoExpiringObject : IDisposable
    {
        private CancellationToken cancellationToken;

        protected bool disposed;
        private TimeSpan duration;
        private DateTime lastAccess;
        private bool toExpire;
        protected object oLock = new object();

        private static bool watcherStarted = false;
        /// <summary>
        /// Registry scanned by the watcher; an object stays here from construction until Dispose
        /// runs or its token is cancelled.
        /// </summary>
        private static List<AutoExpiringObject> instances = new List<AutoExpiringObject>();
        /// <summary>
        /// Tokens are only ever added, so every token passed to the second constructor keeps being
        /// polled on each tick.
        /// </summary>
        private static List<CancellationToken> tokens = new List<CancellationToken>();

        public AutoExpiringObject(TimeSpan duration, System.Action onEnd = null)
        {
            cancellationToken = CancellationToken.None;
            this.duration = duration;
            this.onEnd = onEnd;
            lastAccess = DateTime.Now;
            disposed = false;
            toExpire = false;
            Add();
            StartWatcher();
        }

        /// <summary>
        /// The chained constructor registers the object under CancellationToken.None first, and the
        /// real token replaces it afterwards.
        /// </summary>
        public AutoExpiringObject(TimeSpan duration, CancellationToken cancellationToken, System.Action onEnd = null) : this(duration, onEnd)
        {
            this.cancellationToken = cancellationToken;
            if (!tokens.Contains(cancellationToken))
            {
                using (new Lock(instances))
                {
                    tokens.Add(cancellationToken);
                }
            }
        }

        /// <summary>
        /// Subclasses return false to keep an idle object alive; the watcher then never sets
        /// toExpire for it.
        /// </summary>
        protected virtual bool canExpire { get { return true; } }

        /// <summary>
        /// Mirrors disposed, so a generic wrapper revived through its setter (which calls Add)
        /// reports false again.
        /// </summary>
        public bool expired { get { return disposed; } }

        protected void Add()
        {
            using (new Lock(instances))
            {
                disposed = false;
                toExpire = false;
                if (!instances.Contains(this)) instances.Add(this);
            }
        }

        public virtual void Dispose()
        {
            // A second Dispose returns here without touching the registry.
            if (disposed) return;
            using (new Lock(oLock))
            {
                disposed = true;
                toExpire = true;
            }
            using (new Lock(instances))
            {
                if (instances.Contains(this)) instances.Remove(this);
            }
        }
        private static int nextIndex = 0;
        private static void StartWatcher()
        {
            if (watcherStarted) return;
            using (new Lock(instances))
            {
                if (watcherStarted) return;
                watcherStarted = true;
            }

            Task.Run(delegate ()
            {
                while (true)
                {
                    System.Threading.Thread.Sleep(10);

                    try
                    {
                        // Objects removed because of a cancelled token are neither disposed nor
                        // given their callbacks.
                        if (instances.Count == 0) continue;
                        foreach (System.Threading.CancellationToken token in tokens)
                        {
                            if (token.IsCancellationRequested)
                            {
                                // Only the objects made with this token stop being watched.
                                using (new Lock(instances))
                                    instances.RemoveAll(i => i.cancellationToken == token);
                            }
                        }
                        AutoExpiringObject item = null;
                        using (new Lock(instances))
                        {
                            // Only one object is examined per tick: with 3 objects nextIndex
                            // cycles 0, 1, 2, so each is checked about every 30 ms.
                            item = instances[nextIndex % instances.Count];
                            nextIndex = (nextIndex + 1) % instances.Count;
                        }
                        if (item != null)
                        {
                            using (new Lock(item.oLock))
                            {
                                if ((DateTime.Now - item.lastAccess) > item.duration)
                                {
                                    if (item.canExpire)
                                        item.toExpire = true;
                                }
                            }
                            // If onEnd or OnEnd throws, the empty catch swallows it and Dispose is
                            // skipped, so the object stays registered with toExpire set and is
                            // retried on a later pass.
                            if (item.toExpire && !item.disposed)
                            {
                                item.onEnd?.Invoke();
                                item.OnEnd();
                                item.Dispose();
                            }
                        }
                    }
                    catch { }
                }
            });
        }

        public virtual void OnEnd()
        {
        }
        private System.Action onEnd;


        /// <summary>
        /// Only the timestamp moves; an object already disposed is not re-registered here.
        /// </summary>
        public virtual void KeepAlive()
        {
            using (new Lock(oLock))
            {
                lastAccess = DateTime.Now;
            }
        }

    }
    public class AutoExpiringObject<T> : AutoExpiringObject
    {
        private T value;

        public AutoExpiringObject(T o, TimeSpan duration, Action onEnd = null) : base(duration, onEnd)
        {
            value = o;
        }

        public AutoExpiringObject(T o, TimeSpan duration, CancellationToken cancellationToken, Action onEnd = null) : base(duration, cancellationToken, onEnd)
        {
            value = o;
        }

        /// <summary>
        /// A disposed wrapper or a default value returns default(T) without refreshing the clock.
        /// </summary>
        public T o
        {
            get
            {
                using (new Lock(oLock))
                {
                    if(disposed || object.Equals(this.value, default(T)))
                        return default(T);
                    KeepAlive();
                    return this.value;
                }
            }
            set
            {
                using (new Lock(oLock))
                {
                    this.value = value;
                    KeepAlive();
                }
                // Add clears disposed and re-registers, so assigning a value revives a wrapper
                // that has already expired.
                Add();
                KeepAlive();
            }
        }

        /// <summary>
        /// Runs before Dispose on expiry; an IDisposable value is disposed and the field reset, so
        /// later reads return default(T).
        /// </summary>
        public override void OnEnd()
        {
            using (new Lock(oLock))
            {
                base.OnEnd();
                if (value is IDisposable id) id.Dispose();
                value = default(T);
            }
        }
    }
}
