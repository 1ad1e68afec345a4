/*
 * Worker built on a Task that starts in the constructor. Its loop waits on an AutoResetEvent for
 * up to IdleTimeoutPeriod milliseconds and runs the TaskDelegation action each time Start signals
 * it. When no signal comes in time, it marks itself Disposed, raises IdleTimeout and ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace RenreVex.CodePlus.Threading
{
    [Obsolete]
    public class ReusableTask : BaseReusableThread
    {
        private readonly CancellationTokenSource tokenSource;
        private readonly AutoResetEvent resetEvent;
        private readonly Task innerTask;
        public ReusableTask()
        {
            tokenSource = new CancellationTokenSource();
            resetEvent = new AutoResetEvent(false);
            innerTask = new Task(InnerLifecycleHandler, tokenSource.Token);
            innerTask.Start();
        }
        public override void Start()
        {
            // Only a Free worker is signalled; the auto-reset event wakes the loop once for each
            // Set.
            if (IsFree)
            {
                lock (runningLocker)
                {
                    resetEvent.Set();
                }
                return;
            }
            throw new InvalidOperationException($"The {nameof(ReusableTask)} is currently unavailable and in the {State} state");
        }
        public override void Dispose()
        {
            base.Dispose();
            // The token was only given to the Task when it was created; the loop stops by checking
            // IsDisposed.
            tokenSource.Cancel();
            tokenSource.Dispose();
            // Task.Dispose throws for a task that has not completed, so a loop that is still
            // running is left alone.
            if (innerTask.IsCompleted)
                innerTask.Dispose();
        }
        protected override void InnerLifecycleHandler()
        {
            while (!IsDisposed)
            {
                // With the default of 5000, a worker that gets no Start within five seconds
                // retires itself.
                if (!resetEvent.WaitOne((int)IdleTimeoutPeriod))
                {
                    base.Dispose();
                    RaiseIdleTimeout(this, new EventArgs());
                    break;
                }
                if(IsDisposed)
                    return;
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
                    catch (Exception ex)
                    {
                        cea = new CompletedEventArgs(ex);
                    }
                    // Exceptions from Completed handlers are swallowed so the loop keeps running.
                    try
                    {
                        TaskDelegation?.RaiseTaskCompleted(TaskDelegation, cea);
                    }
                    catch (Exception)
                    {
                    }
                    // Free is restored only after the Completed handlers return, while
                    // runningLocker is still held.
                    State = ReusableState.Free;
                }
            }
        }
    }
}
