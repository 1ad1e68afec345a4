/*
 * Checks the pool, expiring cache, debounce trigger, value monitor, lazy loader, task queues,
 * comparator, string converters and CSV serializer through their public behaviour. Several tests
 * depend on timing: they sleep or spin with limits set well above each component's own delay.
 * Events raised on other threads are handed back through concurrent collections, so the assertions
 * run on the test thread. The nested Item, Loader and Row types serve only as fixtures.
 */
using System.Collections.Concurrent;
using System.Text;
using RenreVex.CodePlus.Components;
using RenreVex.CodePlus.Utils;

namespace RenreVex.Tests;

public class ComponentTests
{
    [Fact]
    public void ObjectPool_ReusesUpToRetainCountAndDisposesTheRest()
    {
        // With a retain count of 2, three Gets create three objects (Count 3). Releasing all three
        // keeps two free and disposes the extra one.
        var pool = new ObjectPool<MemoryStream>(2);
        MemoryStream a = pool.Get(), b = pool.Get(), c = pool.Get();
        Assert.Equal(3, pool.Count);
        pool.Release(a); pool.Release(b); pool.Release(c);
        Assert.Equal((2, 2), (pool.FreeCount, pool.Count));
        Assert.False(c.CanRead);        // 超出保留数的对象被释放
        Assert.Contains(pool.Get(), new[] { a, b });
        pool.Release(a);
        // Lowering the limit to 1 while two objects are free trims the free list to one.
        pool.MaxRetainCount = 1;
        Assert.Equal(1, pool.FreeCount);
        // The factory overload builds new objects, so Get returns a builder that already holds
        // "x".
        Assert.Equal("x", new ObjectPool<StringBuilder>(1, () => new StringBuilder("x")).Get().ToString());
    }

    [Fact]
    public void TimeoutCache_RefreshesOnlyAfterTimeout()
    {
        int n = 0;
        // The factory counts its own calls, so the value shows how often it ran: 1, then the
        // cached 1, then 2 once the 500 ms sleep has passed the 300 ms timeout.
        var cache = new TimeoutCache<int>(() => ++n, 300);
        Assert.Equal(1, cache.Value);
        Assert.Equal(1, cache.Value);
        Thread.Sleep(500);
        Assert.True(cache.IsExpired);
        Assert.Equal(2, cache.Value);
    }

    [Fact]
    public void DelayedTrigger_ResetsOnEachTriggerAndFiresOnce()
    {
        int fired = 0;
        // With an 800 ms delay and triggers at 0 and 450 ms, the deadline moves to about 1250 ms.
        // The final 200 ms sleep checks that it fires only once.
        using var trigger = new DelayedTrigger(800, () => Interlocked.Increment(ref fired));
        trigger.Trigger(); Thread.Sleep(450);
        trigger.Trigger(); Thread.Sleep(450);
        Assert.Equal(0, fired);         // 900 ms 后仍未触发：第二次触发重置了计时
        Assert.True(SpinWait.SpinUntil(() => fired == 1, 3000));
        Thread.Sleep(200);
        Assert.Equal(1, fired);
    }

    [Fact]
    public void ValuesMonitor_ReportsChangedIndexes()
    {
        // Handlers may run on another thread, so each event is queued and taken with a timeout.
        var changes = new BlockingCollection<ValueChangedEventArgs<int, int>>();
        var mon = new ValuesMonitor<int>([1, 2, 3]);
        mon.ValueChanged += (s, e) => changes.Add(e);
        // Only index 1 differs (2→5), so exactly one event is expected.
        mon.Update([1, 5, 3]);
        Assert.True(changes.TryTake(out var e1, 5000));
        Assert.Equal((1, 2, 5), (e1.Index, e1.OriginalValue, e1.NewValue));
        Assert.Equal(5, mon.GetValue(1));
        // Writing to Source directly raises nothing until Notify compares it with the stored
        // values, and then index 2 reports 3→9.
        mon.Source[2] = 9;
        mon.Notify();
        Assert.True(changes.TryTake(out var e2, 5000));
        Assert.Equal((2, 3, 9), (e2.Index, e2.OriginalValue, e2.NewValue));
        // No further event may arrive, because index 1 was already recorded as 5.
        Assert.False(changes.TryTake(out _, 200));
        Assert.Throws<ArgumentException>(() => new ValuesMonitor<DateTime>([]));
    }

    class Item(string key) : IDisposable { public string Key = key; public bool Disposed; public void Dispose() => Disposed = true; }
    /// <summary>
    /// The loader passes true to its base and records each load, using a ConcurrentBag because
    /// loads may run off the test thread.
    /// </summary>
    class Loader(string[] keys) : SilentLoader<string, Item>(keys, true)
    {
        public ConcurrentBag<string> Calls = [];
        protected override Item LoadItemHandler(string args) { Calls.Add(args); return new Item(args); }
    }

    [Fact]
    public void SilentLoader_LoadsLazilyOnceAndDisposesItems()
    {
        // The duplicate "a" collapses, leaving three keys in first-seen order.
        var loader = new Loader(["a", "b", "c", "a"]);
        Assert.Equal(["a", "b", "c"], loader.Keys);
        // The indexer loads "a" on demand, so the later LoadAsync must not load it again: each key
        // appears once in Calls, and the same instance comes back.
        var a = loader["a"];
        loader.LoadAsync().Wait(5000);
        Assert.Equal(Loader.LoadStatus.Loaded, loader.Status);
        Assert.Same(a, loader.GetItem("a"));
        Assert.Equal(["a", "b", "c"], loader.Calls.Order());
        // ReloadItem disposes the old instance, and disposing the loader disposes loaded items and
        // leaves the status Destroyed.
        loader.ReloadItem("a");
        Assert.True(a.Disposed);
        var b = loader["b"];
        loader.Dispose();
        Assert.True(b.Disposed);
        Assert.Equal(Loader.LoadStatus.Destroyed, loader.Status);
    }

    [Theory]
    [InlineData("Locked")]
    [InlineData("Utopia")]
    [InlineData("Floater")]
    [InlineData("LongTerm")]
    [InlineData("Waiter")]
    [InlineData("Shared")]
    public void TaskQueues_ProcessEveryItemInOrder(string kind)
    {
        var done = new ConcurrentQueue<int>();
        // The gate starts open for Locked and Utopia, so their handlers never block, and closed
        // for the other queues.
        using var gate = new ManualResetEventSlim(kind is "Locked" or "Utopia");
        Action<int> h = i => { gate.Wait(5000); done.Enqueue(i); };
        ITaskQueue<int> q = kind switch
        {
            "Locked" => new LockedTaskQueue<int>(h),
            "Utopia" => new UtopiaTaskQueue<int>(h),
            "Floater" => new FloaterTaskQueue<int>(h),
            "LongTerm" => new LongTermWorkerTaskQueue<int>(h, 200),
            "Waiter" => new WaiterTaskQueue<int>(h),
            _ => new SharedTaskQueue<int>(h),
        };
        // 异步队列的第一个任务等到全部加入后才放行，使各项排在同一工作者之后
        for (int i = 1; i <= 20; i++) q.Join(i);
        gate.Set();
        Assert.True(SpinWait.SpinUntil(() => done.Count == 20, 5000));
        // Completion order must equal join order 1..20.
        Assert.Equal(Enumerable.Range(1, 20), done);
        // Only these four queues are disposed and then required to reject Join with
        // ObjectDisposedException.
        if (q is LockedTaskQueue<int> or UtopiaTaskQueue<int> or FloaterTaskQueue<int> or LongTermWorkerTaskQueue<int>)
        {
            ((IDisposable)q).Dispose();
            Assert.Throws<ObjectDisposedException>(() => q.Join(0));
        }
    }

    [Fact]
    public void Comparator_OrdersTwoValues()
    {
        // Relation describes the first argument relative to the second, while GreatValue and
        // SmallValue hold the larger and smaller values whatever the argument order.
        var r = Comparator.Compare(3, 5);
        Assert.Equal((Comparator.CompareRelation.Less, 5, 3), (r.Relation, r.GreatValue, r.SmallValue));
        r = Comparator.Compare(5, 3);
        Assert.Equal((Comparator.CompareRelation.More, 5, 3), (r.Relation, r.GreatValue, r.SmallValue));
        Assert.Equal(Comparator.CompareRelation.Equal, Comparator.Compare("a", "a").Relation);
    }

    [Fact]
    public void StringConverters_RoundTripElementsArraysAndLists()
    {
        var ic = new StringConverter<int>(int.Parse, v => v.ToString());
        Assert.Equal(42, ic.ConvertFromString("42"));
        var arr = new ArrayStringConverter(ic);
        Assert.Equal(typeof(int[]), arr.ConvertibleType);
        // The array converter joins elements with '|', and an empty string converts to null.
        Assert.Equal("1|2|3", arr.ConvertToString(new[] { 1, 2, 3 }));
        Assert.Equal(new[] { 1, 2, 3 }, arr.ConvertFromString("1|2|3"));
        // The list converter takes its split and join functions from the caller, here using ';'.
        var list = new ListStringConverter(ic, s => s.Split(';'), a => string.Join(";", a));
        Assert.Equal(new List<int> { 4, 5 }, list.ConvertFromString("4;5"));
        Assert.Equal("4;5", list.ConvertToString(new List<int> { 4, 5 }));
        Assert.Null(arr.ConvertFromString(""));
    }

    public class Row
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool Ok { get; set; }
        [CsvColumn("value")] public double Val { get; set; }
        public int? Opt { get; set; }
        public int[] Arr { get; set; }
        [CsvIgnore] public int Skip { get; set; }
        public System.Drawing.Point P { get; set; }
    }

    [Fact]
    public void CsvSerializer_RoundTripsRowsInOrder()
    {
        // The 5000 rows cover null Opt on every third row, alternating Ok, fractional Val and
        // negative Point coordinates.
        var rows = Enumerable.Range(0, 5000).Select(i => new Row { Id = i, Name = "n" + i, Ok = i % 2 == 0, Val = i / 4.0, Opt = i % 3 == 0 ? null : i, Arr = [i, i + 1], Skip = 7, P = new(i, -i) }).ToArray();
        var csv = new CsvSerializer();
        string[] lines = csv.ConvertToCsvLines(rows);
        // Columns follow declaration order; CsvColumn renames Val to "value", and CsvIgnore drops
        // Skip.
        Assert.Equal("Id,Name,Ok,value,Opt,Arr,P", lines[0]);
        // Row 3 sits at lines[4] after the header: 3 is odd (False), 3/4.0=0.75, 3%3==0 leaves Opt
        // null as an empty field, Arr becomes "3|4" and the Point becomes "3_-3".
        Assert.Equal("3,n3,False,0.75,,3|4,3_-3", lines[4]);
        Row[] back = csv.ConvertFromCsvLines<Row>(lines);
        // Arr[1] is compared instead of Arr because tuple equality would compare the arrays by
        // reference.
        Assert.Equal(rows.Select(r => (r.Id, r.Name, r.Ok, r.Val, r.Opt, r.Arr[1], r.P)), back.Select(r => (r.Id, r.Name, r.Ok, r.Val, r.Opt, r.Arr[1], r.P)));
        // An ignored property is never read back, so it keeps its default 0.
        Assert.All(back, r => Assert.Equal(0, r.Skip));
        // The value "x" under the int column Id cannot be parsed, and this surfaces as
        // FormatException.
        Assert.Throws<FormatException>(() => csv.ConvertFromCsvLines<Row>(["Id", "x"]));
    }
}
