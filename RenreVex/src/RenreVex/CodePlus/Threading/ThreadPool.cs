/*
 * Hands TaskDelegation jobs to pooled ReusableThread workers. Run takes a live worker, wires its
 * events, sets the job and starts it. When the job completes or the worker idles out, Release
 * unwires the events and returns the worker to the pool unless it has disposed itself.
 */
using RenreVex.CodePlus.Components;
using System;

namespace RenreVex.CodePlus.Threading
{
    public class ThreadPool
    {
        private readonly ObjectPool<ReusableThread> pool;
        public uint IdleTimeoutPeriod { get; set; }
        public ThreadPool(int retainedThreadCount = 3, uint idleTimeoutPeriod = BaseReusableThread.DefaultIdleTimeoutPeriod)
        {
            pool = new ObjectPool<ReusableThread>(retainedThreadCount);
            IdleTimeoutPeriod = idleTimeoutPeriod;
        }
        public void Run(TaskDelegation taskDelegation)
        {
            // A pooled worker that idled out has disposed itself, so Get is retried until it
            // returns one that is still usable.
            ReusableThread thread = pool.Get();
            while (thread.IsDisposed) thread = pool.Get();  // Pooled threads that idled out have disposed themselves.
            taskDelegation.Completed += TaskContent_Completed;
            thread.IdleTimeout += Thread_IdleTimeout;
            // If the worker is still running its previous job, this setter waits on runningLocker
            // until that job ends.
            thread.TaskDelegation = taskDelegation;
            thread.IdleTimeoutPeriod = IdleTimeoutPeriod;
            thread.Start();
        }

        private void TaskContent_Completed(object sender, CompletedEventArgs e)
        {
            // The cast works because ReusableThread raises Completed with itself as the sender; it
            // has already set itself Free, so it can be reused at once.
            Release((ReusableThread)sender);
        }

        private void Thread_IdleTimeout(object sender, EventArgs e)
        {
            Release((ReusableThread)sender);
        }

        private void Release(ReusableThread thread)
        {
            // Workers that retired by idling are dropped rather than pooled.
            if(thread.State != ReusableState.Disposed)
                pool.Release(thread);
            thread.IdleTimeout -= Thread_IdleTimeout;
            // Unsubscribing stops a later run of the same TaskDelegation on another worker from
            // releasing this one again.
            thread.TaskDelegation.Completed -= TaskContent_Completed;
        }
    }
}
