/*
 * Shared state for workers that sleep between jobs and retire after idling: a State flag, an idle
 * period in milliseconds, the current TaskDelegation and an IdleTimeout event. Subclasses supply
 * Start to wake the worker and InnerLifecycleHandler as its loop.
 */
using System;

namespace RenreVex.CodePlus.Threading
{
    public abstract class BaseReusableThread
    {
        public const uint DefaultIdleTimeoutPeriod = 5000;
        /// <summary>
        /// Subclasses hold this lock while a job runs, so assigning TaskDelegation blocks until the
        /// current job has finished.
        /// </summary>
        protected readonly object runningLocker = new object();
        public uint IdleTimeoutPeriod { get; set; } = DefaultIdleTimeoutPeriod;
        private TaskDelegation taskContent;
        public event EventHandler<EventArgs> IdleTimeout;
        public ReusableState State {get; protected set;}
        public TaskDelegation TaskDelegation
        {
            get => taskContent;
            set
            {
                lock (runningLocker)
                {
                    taskContent = value;
                }
            }
        }
        public bool IsDisposed => State == ReusableState.Disposed;
        public bool IsBusy => State == ReusableState.Busy;
        public bool IsFree => State == ReusableState.Free;

        public abstract void Start();

        protected abstract void InnerLifecycleHandler();
        protected virtual void RaiseIdleTimeout(object sender,EventArgs e)
        {
            IdleTimeout?.Invoke(sender, e);
        }
        public virtual void Dispose()
        {
            // Only flags the state; each subclass stops its own worker.
            State = ReusableState.Disposed;
        }
    }
}
