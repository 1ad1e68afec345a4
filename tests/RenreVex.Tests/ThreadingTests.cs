/*
 * Tests the reusable worker threads, the obsolete task-based worker, the custom thread pool and
 * the TaskExtension helpers. RunOn and RunOnPool hand a TaskDelegation to a worker and block on
 * its Completed event for up to 5 s, so each outcome is read back synchronously. Idle timeouts are
 * kept short (400–500 ms) so that self-retirement can be seen within a test.
 */
using System.Collections.Concurrent;
using RenreVex.CodePlus.Threading;
using RvThreadPool = RenreVex.CodePlus.Threading.ThreadPool;

namespace RenreVex.Tests;

public class ThreadingTests
{
    /// <summary>
    /// Sets the delegation before Start and returns the completion args.
    /// </summary>
    static CompletedEventArgs RunOn(BaseReusableThread worker, Action action)
    {
        var done = new BlockingCollection<CompletedEventArgs>();
        var td = new TaskDelegation(action);
        td.Completed += (s, e) => done.Add(e);
        worker.TaskDelegation = td;
        worker.Start();
        Assert.True(done.TryTake(out var e, 5000));
        return e;
    }

    [Fact]
    public void ReusableThread_RunsTasksReportsFailureAndRetiresWhenIdle()
    {
        var worker = new ReusableThread { IdleTimeoutPeriod = 400 };
        using var idle = new ManualResetEventSlim();
        worker.IdleTimeout += (s, e) => idle.Set();
        int tid = 0;
        // Recording the thread id shows the task ran off the test thread.
        Assert.Equal(CompletionStatus.Success, RunOn(worker, () => tid = Environment.CurrentManagedThreadId).Status);
        Assert.NotEqual(Environment.CurrentManagedThreadId, tid);
        var failed = RunOn(worker, () => throw new InvalidOperationException("x"));   // 完成后可立即再次启动
        Assert.Equal((CompletionStatus.Failed, "x"), (failed.Status, failed.Exception.Message));
        // After 400 ms idle, IdleTimeout fires and the worker disposes itself, after which Start
        // throws InvalidOperationException.
        Assert.True(idle.Wait(5000));
        Assert.True(SpinWait.SpinUntil(() => worker.IsDisposed, 1000));
        Assert.Throws<InvalidOperationException>(worker.Start);
    }

    // Dispose 中断空闲等待：线程安静结束，进程继续
    [Fact]
    public void ReusableThread_DisposedWhileIdle_EndsQuietly()
    {
        var worker = new ReusableThread();
        for (int i = 0; i < 3; i++) Assert.Equal(CompletionStatus.Success, RunOn(worker, () => { }).Status);
        // Reads the private innerThread by reflection so the OS thread can be joined after
        // Dispose; renaming that field breaks this test.
        var inner = (Thread)typeof(ReusableThread).GetField("innerThread", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(worker);
        worker.Dispose();
        Assert.True(inner.Join(5000));
    }

#pragma warning disable CS0612
    [Fact]
    public void ReusableTask_RunsTaskAndRaisesIdleTimeout()
    {
        // CS0612 is suppressed around this test because the type is obsolete; it must raise
        // IdleTimeout and be disposed.
        var worker = new ReusableTask { IdleTimeoutPeriod = 400 };
        using var idle = new ManualResetEventSlim();
        worker.IdleTimeout += (s, e) => idle.Set();
        Assert.Equal(CompletionStatus.Success, RunOn(worker, () => { }).Status);
        Assert.True(idle.Wait(5000));
        Assert.True(worker.IsDisposed);
    }
#pragma warning restore CS0612

    // 任务放行前才订阅调用方的 Completed，使池自身的处理先运行（线程先回池）
    static int RunOnPool(RvThreadPool pool)
    {
        int id = 0;
        using var gate = new ManualResetEventSlim();
        using var done = new ManualResetEventSlim();
        // The task blocks on the gate, so subscribing to Completed after Run still happens before
        // completion.
        var td = new TaskDelegation(() => { gate.Wait(5000); id = Environment.CurrentManagedThreadId; });
        pool.Run(td);
        td.Completed += (s, e) => done.Set();
        gate.Set();
        Assert.True(done.Wait(5000));
        return id;
    }

    [Fact]
    public void ThreadPool_GetsThreadsBackAndReplacesIdledOnes()
    {
        var pool = new RvThreadPool(2, 500);
        int first = RunOnPool(pool);
        // Three runs in a row on the same thread id show that the thread was returned and reused.
        Assert.Equal(first, RunOnPool(pool));
        Assert.Equal(first, RunOnPool(pool));
        Thread.Sleep(1000);                                   // 池中线程空闲超时后自行释放
        Assert.NotEqual(0, RunOnPool(pool));
    }

    [Theory]
    [InlineData(3, 5)]
    [InlineData(7, 5)]
    [InlineData(10, 3)]
    public void TaskExtension_Run_HandlesEveryItem(int items, int threads)
    {
        // Items fewer than, more than and many times the thread count; the bag's order is
        // arbitrary, so it is sorted.
        var seen = new ConcurrentBag<int>();
        TaskExtension.Run(Enumerable.Range(0, items), threads, seen.Add);
        Assert.Equal(Enumerable.Range(0, items), seen.Order());
    }

    [Fact]
    public void TaskExtension_RunWithTimeout()
    {
        using var gate = new ManualResetEventSlim();          // 放行前动作不会结束，超时必先到
        Assert.True(TaskExtension.RunWithTimeout(() => { }, 5000));
        // An action that outlasts the timeout gives false and a default out value of 0. Setting
        // the gate afterwards releases the abandoned actions, and exceptions come back wrapped in
        // AggregateException.
        Assert.False(TaskExtension.RunWithTimeout(() => gate.Wait(5000), 100));
        Assert.True(TaskExtension.RunWithTimeout(() => 42, 5000, out int r));
        Assert.Equal(42, r);
        Assert.False(TaskExtension.RunWithTimeout(() => gate.Wait(5000) ? 1 : 2, 100, out r));
        Assert.Equal(0, r);
        gate.Set();
        Assert.Throws<AggregateException>(() => TaskExtension.RunWithTimeout(() => throw new IOException(), 5000));
    }
}
