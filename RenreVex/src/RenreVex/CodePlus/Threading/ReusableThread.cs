/*
 * Worker on a dedicated Thread that sleeps on an AutoResetEvent between jobs. Start wakes it and
 * it runs the TaskDelegation action under runningLocker. After IdleTimeoutPeriod milliseconds
 * without a Start, it disposes itself and raises IdleTimeout. Dispose interrupts the thread so it
 * can end a wait or a job.
 */
using System;
using System.Threading;

namespace RenreVex.CodePlus.Threading
{
    public class ReusableThread : BaseReusableThread
    {
        private readonly Thread innerThread;
        private readonly AutoResetEvent resetEvent;
        public ReusableThread()
        {
            resetEvent = new AutoResetEvent(false);
            innerThread = new Thread(InnerLifecycleHandler);
            innerThread.Start();
        }
        public override void Start()
        {
            // Busy or Disposed workers throw rather than queue the request.
            if (IsFree)
            {
                lock (runningLocker)
                {
                    resetEvent.Set();
                }
                return;
            }
            throw new InvalidOperationException($"The {nameof(ReusableThread)} is currently unavailable and in the {State} state");
        }
        public override void Dispose()
        {
            base.Dispose();
            // Interrupt raises ThreadInterruptedException in a blocked WaitOne or blocking call; a
            // thread that is not blocked gets it at its next blocking call.
            innerThread.Interrupt();
        }
        protected override void InnerLifecycleHandler()
        {
            while (!IsDisposed)
            {
                try
                {
                    if (!resetEvent.WaitOne((int)IdleTimeoutPeriod))
                    {
                        // The worker disposes itself, so State is already Disposed when
                        // IdleTimeout handlers run; ThreadPool.Release checks this to keep the
                        // thread out of the pool.
                        Dispose();
                        RaiseIdleTimeout(this, new EventArgs());
                        break;
                    }
                }
                catch (ThreadInterruptedException)
                {
                    // Dispose 中断了空闲等待，线程安静结束
                    return;
                }
                // A Dispose may have come in together with the wake-up signal; a disposed worker
                // skips the job.
                if (IsDisposed)
                    return;
                // Busy is set before the lock is taken, so a second Start throws at once instead
                // of signalling again.
                State = ReusableState.Busy;
                lock (runningLocker)
                {
                    TaskDelegation?.RaiseTaskStarted(TaskDelegation, new EventArgs());
                    CompletedEventArgs cea;
                    try
                    {
                        TaskDelegation?.TaskAction?.Invoke();
                        cea = new CompletedEventArgs();
                    }
                    catch (ThreadInterruptedException)
                    {
                        // An interrupt from Dispose during the action is reported as success; the
                        // loop then sees Disposed and ends.
                        cea = new CompletedEventArgs();
                    }
                    catch (Exception ex)
                    {
                        cea = new CompletedEventArgs(ex);
                    }
                    // Free is set before the Completed handlers run, so a handler (such as the
                    // pool's) may hand this thread out again; its Start waits for this lock.
                    State = ReusableState.Free;
                    try
                    {
                        // Exceptions from Completed handlers are swallowed so the loop keeps
                        // running. The sender is this thread.
                        TaskDelegation?.RaiseTaskCompleted(this, cea);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
