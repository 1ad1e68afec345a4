/*
 * Runs a handler for each item submitted through Join, one item at a time per queue. TaskQueue
 * refuses Join after Dispose and passes each item to the subclass's JoinHandler. The subclasses
 * differ in where the handler runs: on the caller's thread under a lock, on a pool task that
 * drains a concurrent queue and ends, on a pool task that lingers for more work, on one static
 * worker shared by every SharedTaskQueue, or on a dedicated worker per queue.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace RenreVex.CodePlus.Components
{
    /// <summary>
    /// 任务队列。先入先出的线程安全的队列。使用时须注意内存释放
    /// </summary>
    public interface ITaskQueue<TData>
    {
        /// <summary>
        /// 加入待处理的数据。
        /// </summary>
        /// <param name="data">要插入的数据</param>
        void Join(TData data);
    }

    public abstract class TaskQueue<TData> : ITaskQueue<TData>, IDisposable
    {
        protected TaskQueue(Action<TData> processHandler)
        {
            ProcessHandler = processHandler ?? throw new ArgumentNullException(nameof(processHandler));
        }

        /// <summary>
        /// Clearing ProcessHandler releases the captured delegate; IsDisposed makes later Join
        /// calls throw.
        /// </summary>
        public virtual void Dispose()
        {
            IsDisposed = true;
            ProcessHandler = null;
        }

        protected Action<TData> ProcessHandler { get; private set; }
        public bool IsDisposed { get; private set; }
        protected abstract void JoinHandler(TData data);

        public void Join(TData data)
        {
            if (IsDisposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            JoinHandler(data);
        }
    }

    public class LockedTaskQueue<TData> : TaskQueue<TData>
    {
        public LockedTaskQueue(Action<TData> processHandler) : base(processHandler)
        {
        }

        private readonly object processLocker = new object();

        protected override void JoinHandler(TData data)
        {
            lock (processLocker)
            {
                // The handler runs on the caller's thread, and concurrent callers wait their turn
                // on processLocker.
                ProcessHandler(data);
            }
        }
    }

    public class FloaterTaskQueue<TData> : TaskQueue<TData>
    {
        public FloaterTaskQueue(Action<TData> processHandler) : base(processHandler)
        {
            queue = new ConcurrentQueue<TData>();
        }

        private ConcurrentQueue<TData> queue;

        private readonly object processLocker = new object();
        private volatile bool isFree = true;

        protected override void JoinHandler(TData data)
        {
            // The item is enqueued before the lock, so a worker already draining can pick it up;
            // testing and clearing isFree under the lock lets only one caller start a worker.
            queue.Enqueue(data);
            lock (processLocker)
            {
                if (isFree)
                {
                    isFree = false;
                    Task.Run(FloaterWorkHandler);
                }
            }
        }

        private void FloaterWorkHandler()
        {
            try
            {
                while (queue.TryDequeue(out TData data)) // 尝试从队列中取出数据
                {
                    ProcessHandler(data);
                }
            }
            finally
            {
                // An item queued after the drain loop ended, but while isFree was still false,
                // started no worker, so the queue is checked again under the lock. This also runs
                // when the handler throws, so the remaining items still get processed.
                isFree = true; // 队列中已经没有将要处理的任务，改变空闲状态变量，下次进入直接执行
                lock (processLocker)
                {
                    // queue is null once Dispose has run, which prevents a restart.
                    if (isFree && queue != null && !queue.IsEmpty)
                    {
                        isFree = false;
                        Task.Run(FloaterWorkHandler);
                    }
                }
            }
        }

        public override void Dispose()
        {
            lock (processLocker)
            {
                isFree = false;
                base.Dispose();
                // 释放前清空队列
                while (queue.TryDequeue(out _)) ;
                queue = null;
            }
        }
    }

    public class LongTermWorkerTaskQueue<TData> : TaskQueue<TData>
    {
        /// <summary>
        /// Milliseconds a worker waits with no new data before ending; 5000 by default.
        /// </summary>
        public int Timeout { get; }

        public LongTermWorkerTaskQueue(Action<TData> processHandler, int timeout = 5000) : base(processHandler)
        {
            queue = new ConcurrentQueue<TData>();
            Timeout = timeout;
        }

        private ConcurrentQueue<TData> queue;
        private AutoResetEvent evt = new AutoResetEvent(false);

        private readonly object processLocker = new object();
        private readonly object floaterWorkLocker = new object();
        private volatile bool isFree = true;

        protected override void JoinHandler(TData data)
        {
            queue.Enqueue(data);
            lock (processLocker)
            {
                if (isFree)
                {
                    isFree = false;
                    Task.Run(LongTermWorkHandler);
                }
                else
                {
                    // The event stays signalled while the worker is still draining, so its next
                    // WaitOne returns at once and the new item does not wait out Timeout.
                    evt.Set();
                }
            }
        }

        private void LongTermWorkHandler()
        {
            try
            {
                // Only one worker drains at a time, even when a new worker is started while the
                // old one is still finishing.
                lock (floaterWorkLocker)
                {
                    while (!IsDisposed)
                    {
                        while (queue.TryDequeue(out TData data)) // 尝试从队列中取出数据
                        {
                            ProcessHandler(data);
                        }
                        if (!evt.WaitOne(Timeout))
                        {
                            // 缓冲时间结束，没有产生新的数据
                            isFree = true; // 队列中已经没有将要处理的任务，改变空闲状态变量，下次进入直接执行
                            return;
                        }
                    }
                }
            }
            finally
            {
                isFree = true;
                lock (processLocker)
                {
                    if (isFree && queue != null && !queue.IsEmpty)
                    {
                        isFree = false;
                        Task.Run(LongTermWorkHandler);
                    }
                }
            }
        }

        public override void Dispose()
        {
            // Dispose waits for floaterWorkLocker, which a running worker holds until Timeout ms
            // pass with no signal.
            lock (processLocker)
            {
                lock (floaterWorkLocker)
                {
                    isFree = false;
                    base.Dispose();
                    // 释放前清空队列
                    while (queue.TryDequeue(out _)) ;
                    queue = null;
                    evt.Dispose();
                }
            }
        }
    }

    public class SharedTaskQueue<TData> : SharedTaskQueue, ITaskQueue<TData>
    {
        public SharedTaskQueue(Action<TData> processHandler) : base(o => processHandler((TData)o))
        {
        }

        public void Join(TData data)
        {
            base.Join(data);
        }
    }

    public abstract class SharedTaskQueue : TaskQueue<object>
    {
        internal SharedTaskQueue(Action<object> processHandler) : base(processHandler)
        {
        }

        /// <summary>
        /// Exceptions are swallowed so that one failing job cannot stop the shared worker.
        /// </summary>
        private static void SharedWorkHandler(Action action)
        {
            try
            {
                action();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The field is static, so every SharedTaskQueue instance, whatever its TData, feeds one
        /// background worker, and jobs from all of them run one after another in join order.
        /// </summary>
        private static readonly WaiterTaskQueue<Action> innerTaskQueue = new WaiterTaskQueue<Action>(SharedWorkHandler);

        protected override void JoinHandler(object data)
        {
            // The closure reads ProcessHandler when the job runs, not when it is queued; a job
            // that runs after this queue is disposed finds it null, and the resulting exception is
            // swallowed.
            innerTaskQueue.Join(() => ProcessHandler(data));
        }
    }

    public class UtopiaTaskQueue<TData> : TaskQueue<TData>
    {
        public UtopiaTaskQueue(Action<TData> processHandler) : base(processHandler)
        {
            queue = new ConcurrentQueue<TData>();
        }

        private ConcurrentQueue<TData> queue;

        private readonly object processLocker = new object();
        private volatile bool isFree = true;

        protected override void JoinHandler(TData data)
        {
            queue.Enqueue(data);
            // Callers that see the queue busy just leave their item for the thread already
            // draining; processing always happens on a Join caller's thread.
            if (isFree)
            {
                lock (processLocker)
                {
                    // The loop repeats when items arrived after the drain but before isFree
                    // returned to true, because their callers left them here.
                    do
                    {
                        isFree = false;
                        try
                        {
                            while (queue.TryDequeue(out TData item)) // 尝试从队列中取出数据
                            {
                                ProcessHandler(item);
                            }
                        }
                        finally
                        {
                            isFree = true; // 队列中已经没有将要处理的任务，改变空闲状态变量
                        }
                    } while (!queue.IsEmpty);
                }
            }
        }

        public override void Dispose()
        {
            lock (processLocker)
            {
                base.Dispose();
                // 释放前清空队列
                while (queue.TryDequeue(out _)) ;
                queue = null;
            }
        }
    }

    public class WaiterTaskQueue<TData> : TaskQueue<TData>
    {
        public WaiterTaskQueue(Action<TData> processHandler) : base(processHandler)
        {
            queue = new ConcurrentQueue<TData>();
            evt = new AutoResetEvent(false);
            // One worker per queue starts at construction and loops until Dispose.
            waiterTask = Task.Run(WaiterWorkHandler);
        }

        private ConcurrentQueue<TData> queue;

        private readonly Task waiterTask;
        private readonly AutoResetEvent evt;

        private void WaiterWorkHandler()
        {
            while (!IsDisposed) // 只要队列可用
            {
                if (queue.TryDequeue(out TData data)) // 尝试从队列中取出数据
                {
                    try
                    {
                        ProcessHandler(data);  // 执行任务
                    }
                    catch (Exception) { }
                }
                else
                {
                    // Join sets the event after enqueueing, so a signal that arrives before this
                    // wait is kept, not lost.
                    evt.WaitOne();
                }
            }
        }

        protected override void JoinHandler(TData data)
        {
            queue.Enqueue(data);
            evt.Set();
        }

        public override void Dispose()
        {
            if (IsDisposed)
            {
                // A second call returns early, so the wake-up and the event cleanup happen once.
                return;
            }
            base.Dispose();
            // Wakes the worker so it sees IsDisposed and exits, leaving any queued items
            // unprocessed; the event is disposed only after the worker task has finished.
            evt.Set();
            waiterTask.ContinueWith(t => evt.Dispose());
        }
    }
}
