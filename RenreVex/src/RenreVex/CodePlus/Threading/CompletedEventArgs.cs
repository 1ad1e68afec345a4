/*
 * Carries a job's outcome: Success when no exception is given, otherwise Failed with the exception
 * kept for Completed handlers.
 */
using System;

namespace RenreVex.CodePlus.Threading
{
    public class CompletedEventArgs:EventArgs
    {
        public CompletionStatus Status { get; }
        public Exception Exception { get; }
        public CompletedEventArgs(Exception exception = null)
        {
            Status = exception == null ? CompletionStatus.Success : CompletionStatus.Failed;
            Exception = exception;
        }
    }
}
