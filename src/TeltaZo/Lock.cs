/*
 * Wraps Monitor with deadlock detection and also offers a named, cross-process lock built on a
 * system Mutex. Static tables guarded by syncRoot record which thread owns each object, which
 * locks each thread holds and what each waiting thread waits for. The object constructor writes
 * these tables while waiting and after acquiring, and Dispose clears them. Each acquire must be
 * paired with a Dispose on the same thread, because Monitor.Exit must run on the owning thread.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BelleLio;

namespace TeltaZo {
	/// <summary>
	/// 进程锁，基于 lock，示例：
	/// using(new Lock(something){  // 此处写需要 Lock 的代码块 }
	/// </summary>
    public class Lock : IDisposable {
        /// <summary>
        /// Guards every static table below; all reads and writes of them happen inside
        /// lock(syncRoot).
        /// </summary>
        static object syncRoot = new object();

        class StackEntry {
            internal object target;
            internal string stackTrace;
        }

        class LockOwner {
            internal int threadId;
            internal int count;
        }

        /// <summary>
        /// heldStacks maps a thread id to the locks it holds, in acquisition order. owners maps an
        /// object to its owning thread and re-entry count. waitingThreads and waitingStacks record
        /// who is waiting and from where.
        /// </summary>
        static Dictionary<int, List<StackEntry>> heldStacks = new Dictionary<int, List<StackEntry>>();
        static Dictionary<object, LockOwner> owners = new Dictionary<object, LockOwner>();
        static Dictionary<object, List<int>> waitingThreads = new Dictionary<object, List<int>>();
        static Dictionary<int, StackEntry> waitingStacks = new Dictionary<int, StackEntry>();

        /// <summary>
        /// 1000 毫秒，超时后切换系统上下文，以便死循环自动中断输出日志
        /// </summary>
        private const int CheckInterval = 1000;

        object lockedObject;
        string lockName;
        Mutex mutex;
        bool ownsMutex;
        static CancellationTokenSource cancellation;

        /// <summary>
        /// 锁住指定的对象，如果该对象已经被锁定，则每 1s 检测一次死锁状态，
        /// 一旦检测到死锁，就输出日志并抛出异常。
        /// </summary>
        /// <param name="o">想被锁住的类型</param>
        public Lock(object o, TimeSpan timeout) {
            // The wait is registered before polling so that another thread's deadlock check can
            // follow this thread's wait.
            try {
                lock (syncRoot) {
                    if (!waitingThreads.ContainsKey(o)) {
                        waitingThreads[o] = new List<int>();
                    }
                    waitingThreads[o].Add(Thread.CurrentThread.ManagedThreadId);

                    waitingStacks[Thread.CurrentThread.ManagedThreadId] = new StackEntry {
                        target = o,
                        stackTrace = System.Environment.StackTrace
                    };
                }

                // Each failed one-second attempt runs a deadlock check, which throws if this
                // thread is part of a cycle.
                while (!Monitor.TryEnter(o, CheckInterval)) {
                    CheckDeadlock(o);
                }

                RecordLock(o);
            } finally {
                // Runs whether the lock was taken or a deadlock was thrown. It removes this
                // thread's waiting records and drops the object's list once it empties.
                lock (syncRoot) {
                    waitingStacks.Remove(Thread.CurrentThread.ManagedThreadId);
                    if (waitingThreads.ContainsKey(o)) {
                        waitingThreads[o].Remove(Thread.CurrentThread.ManagedThreadId);

                        if (waitingThreads[o].Count == 0) {
                            waitingThreads.Remove(o);
                        }
                    }
                }
            }
        }

        public Lock(string name, TimeSpan timeout) {
            SetName(name);
            mutex = new Mutex(false, name);
            // A mutex left by a dead owner is taken over. A timeout closes the mutex and throws,
            // so the guarded block never runs without it.
            bool result;
            try { result = mutex.WaitOne(timeout); } catch (AbandonedMutexException) { result = true; }
            ownsMutex = result;
            if (!result) {
                Dispose();
                throw new TimeoutException(name);
            }
        }

        public Lock(object o) : this(o, TimeSpan.FromSeconds(60)) {
        }

        /// <summary>
        /// 命命名锁，定锁期限一分钟
        /// </summary>
        /// <param name="Name">锁名称</param>
        public Lock(string Name) : this(Name, TimeSpan.FromSeconds(60)) {
        }

        ~Lock() {
            Dispose();
        }

        public void Dispose() {
            // Records are cleared before Monitor.Exit because ReleaseRecord finds its entries
            // through lockedObject, which is set to null right after.
            ReleaseRecord();
            try {
                if (lockedObject != null) {
                    Monitor.Exit(lockedObject);
                    lockedObject = null;
                }

                if (mutex != null) {
                    if (ownsMutex) {
                        ownsMutex = false;
                        mutex.ReleaseMutex();
                    }
                    mutex.Close();
                    mutex = null;
                }
            } catch {
            }
        }

        /// <summary>
        /// Walks the wait-for chain from the object this thread wants: its owner, what that owner
        /// waits for, and so on. If an owner on the chain waits for an object this thread holds,
        /// the threads wait on each other. Example: thread 1 holds X and wants Y, and thread 2
        /// holds Y and wants X. From Y the walk finds thread 2 waiting on X, which thread 1 holds,
        /// so it logs the stacks and throws.
        /// </summary>
        private void CheckDeadlock(object target) {
            StringBuilder log;
            int stackIndex;

            lock (syncRoot) {
                List<StackEntry> heldLocks = heldStacks.GetOrDefault(Thread.CurrentThread.ManagedThreadId);
                // A thread that holds no tracked locks cannot close such a cycle, so the check
                // ends early.
                if (heldLocks == null) {
                    return;
                }

                stackIndex = 0;
                var visited = new HashSet<object>();
                log = new StringBuilder();
                log.AppendLine(AssemblySite.RebuildVector(14488));

                AppendStack(System.Environment.StackTrace);

                while (target != null) {
                    // A target met again closes a cycle among other threads, not this one.
                    if (!visited.Add(target))
                        return;
                    var owner = owners.GetOrDefault(target);
                    if (owner == null)
                        return;

                    StackEntry ownerWait = waitingStacks.GetOrDefault(owner.threadId);

                    // An owner that is not itself waiting ends the chain, so no deadlock is
                    // reported.
                    if (ownerWait == null)
                        return;

                    AppendStack(ownerWait.stackTrace);

                    if (heldLocks.Contains(entry => entry.target == ownerWait.target)) {
                        Debug.Error(log.ToString());

                        throw new Exception(AssemblySite.RebuildVector(14525));
                    }

                    target = ownerWait.target;
                }
            }

            void AppendStack(string stackTrace) {
                // Stacks are numbered in the order they are added, this thread's first, and every
                // line is prefixed with RebuildVector(9791).
                log.AppendLine(string.Format(AssemblySite.RebuildVector(14560), ++stackIndex));

                var lines = StringUti.ToLines(stackTrace, true);

                for (int i = 0; i < lines.Length; i++) {
                    string line = lines[i];

                    log.AppendLine(AssemblySite.RebuildVector(9791) + line);
                }
            }
        }

        /// <summary>
        /// 记录锁步骤，方便塞错误的时候，输出锁的步骤
        /// </summary>
        /// <param name="target"></param>
        private void RecordLock(object target) {
            lock (syncRoot) {
                // Re-entering the same object adds another entry and raises the count. The owner's
                // thread id is set only on the first acquisition.
                if (!heldStacks.ContainsKey(Thread.CurrentThread.ManagedThreadId)) {
                    heldStacks[Thread.CurrentThread.ManagedThreadId] = new List<StackEntry>();
                }

                var heldLocks = heldStacks[Thread.CurrentThread.ManagedThreadId];
                heldLocks.Add(new StackEntry { stackTrace = System.Environment.StackTrace, target = target });

                if (!owners.ContainsKey(target)) {
                    owners[target] = new LockOwner { threadId = Thread.CurrentThread.ManagedThreadId, count = 0 };
                }

                owners[target].count++;
            }

            lockedObject = target;
        }

        private void SetName(string name) {
            lockName = name;
        }

        /// <summary>
        /// 解锁时候，清除锁的记录
        /// </summary>
        private void ReleaseRecord() {
            if (lockedObject != null) {
                lock (syncRoot) {
                    List<StackEntry> heldLocks = heldStacks.GetOrDefault(Thread.CurrentThread.ManagedThreadId);
                    if (heldLocks != null) {
                        // The last matching entry is removed, so nested locks on the same object
                        // unwind innermost first. Entries are compared by reference.
                        StackEntry heldLock = heldLocks.LastOrDefault(IsLockedEntry);

                        if (heldLock != null) {
                            heldLocks.Remove(heldLock);
                        }

                        if (heldLocks.Count == 0) {
                            heldStacks.Remove(Thread.CurrentThread.ManagedThreadId);
                        }

                    }

                    var owner = owners[lockedObject];
                    owner.count--;

                    // The owner record is dropped only after every re-entry has been released.
                    if (owner.count == 0) {
                        owners.Remove(lockedObject);
                    }
                }
            }
        }

        private bool IsLockedEntry(StackEntry entry) {
            return entry.target == lockedObject;
        }
    }
}
