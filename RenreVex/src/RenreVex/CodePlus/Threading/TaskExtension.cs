/*
 * Helpers for running work on thread-pool tasks. Run splits a sequence into groups, processes each
 * group on its own task and blocks until all finish. The two RunWithTimeout overloads race the
 * action against a Task.Delay and report whether the action finished first; the action is not
 * stopped when time runs out.
 */
using RenreVex.CodePlus.Components;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace RenreVex.CodePlus.Threading
{
    public static class TaskExtension
    {
        public static void Run<T>(IEnumerable<T> objects,int threadCount,Action<T> handler)
        {
            var tasks = new List<Task>();
            // Balance returns the groups; their count sets how many tasks start.
            T[][] objs=objects.Balance(threadCount);
            for (int i = 0; i < objs.Length; i++)
            {
                // Copying the group into a local gives each lambda its own array instead of the
                // shared loop index.
                T[] group = objs[i];
                tasks.Add(Task.Run(() =>
                {
                    foreach (T item in group)
                    {
                        handler?.Invoke(item);
                    }
                }));
            }
            // Blocks the caller; if any handler throws, WaitAll throws an AggregateException after
            // every task has ended.
            Task.WaitAll(tasks.ToArray());
        }

        public static bool RunWithTimeout(Action action, int timeout)
        {
            using var cts = new CancellationTokenSource();
            Task timeoutTask = Task.Delay(timeout, cts.Token);
            Task task = Task.Run(() =>
            {
                try
                {
                    action();
                }
                catch (Exception)
                {
                    throw;
                }
            }, cts.Token);
            // WaitAny returns the index in its argument list, so 0 means the action ended first.
            // For example, with a timeout of 1000 and an action that takes 3000 ms, it returns 1
            // after about a second.
            int completedTaskId = Task.WaitAny(task, timeoutTask);

            if (completedTaskId == 0)
            {
                cts.Cancel();  // 取消延时任务
                if (task.IsFaulted)
                {
                    // task.Exception is an AggregateException that wraps the action's exception.
                    throw task.Exception;
                }
                return true;
            }
            else
            {
                // The action keeps running in the background; the result is simply false.
                cts.Cancel();  // 取消带返回值的任务
                return false;
            }
        }
        public static bool RunWithTimeout<T>(Func<T> action, int timeout, out T result)
        {
            using var cts = new CancellationTokenSource();
            var timeoutTask = Task.Delay(timeout, cts.Token);
            Task<T> task = Task.Run(() =>
            {
                try
                {
                    return action();
                }
                catch (Exception)
                {
                    throw;
                }
            });
            int completedTaskId = Task.WaitAny(task, timeoutTask);

            if (completedTaskId == 0)
            {
                cts.Cancel();  // 取消延时任务
                if (task.IsFaulted)
                {
                    throw task.Exception;
                }
                result = task.Result;
                return true;
            }
            else
            {
                // When a late action does finish successfully, an IDisposable result is disposed,
                // since no caller will ever receive it.
                task.ContinueWith(t =>
                {
                    if (t.Result is IDisposable disposable)
                    {
                        disposable.Dispose();
                    }
                    t.Dispose();
                }, TaskContinuationOptions.OnlyOnRanToCompletion);

                cts.Cancel();  // 取消带返回值的任务
                result = default;
                return false;
            }
        }
    }
}
