/*
 * Pairs an action with Started and Completed events. The raise methods are internal, so only code
 * in this assembly, such as the reusable workers, fires them, and it chooses the sender.
 */
using System;

namespace RenreVex.CodePlus.Threading
{
    public class TaskDelegation(Action taskAction)
    {
        public event EventHandler<CompletedEventArgs> Completed;
        public event EventHandler Started;
        internal Action TaskAction { get; } = taskAction;
        internal void RaiseTaskCompleted(object sender, CompletedEventArgs e)
        {
            Completed?.Invoke(sender, e);
        }
        internal void RaiseTaskStarted(object sender, EventArgs e)
        {
            Started?.Invoke(sender, e);
        }
    }
}
