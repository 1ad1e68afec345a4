using System;

using System.Threading.Tasks;



namespace System

{

    public static class TaskExtensions

    {

        /// <summary>
        /// The callback is registered and the same task is returned without waiting. A task that
        /// faulted or was cancelled passes default as its result.
        /// </summary>
        public static Task<T> WaitResult<T>(this Task<T> task, Action<TaskStatus, T> callback)

        {

            if (callback == null)

            {

                throw new ArgumentNullException(nameof(callback));

            }

            task.GetAwaiter().OnCompleted(() => callback(task.Status, task.Status == TaskStatus.RanToCompletion ? task.Result : default));

            return task;

        }

    }

}
