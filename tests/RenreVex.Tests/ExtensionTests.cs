/*
 * Pins the outputs of the extension methods on bytes, sequences, dictionaries, queues, strings,
 * numbers, objects, tasks, files, XML elements and points using small literal inputs. Each test is
 * self-contained; the file test writes a temp file and deletes it in finally, so a failed
 * assertion does not leave it behind.
 */
using System.Drawing;
using System.Xml.Linq;
using RenreVex.CodePlus;

namespace RenreVex.Tests;

public class ExtensionTests
{
    [Fact]
    public void BytesExtensions()
    {
        byte[] d = [0x0A, 0xFF];
        // The default hex output is uppercase, and a custom format string is applied to each byte,
        // trailing space included.
        Assert.Equal(("0x0A,0xFF", "0AFF", "0a ff "), (d.ToHexCodeString(), d.ToHexString(), d.ToHexString("{0:x2} ")));
        Assert.Equal(("Cv8=", "abc"), (d.ToBase64String(), "abc"u8.ToArray().EncodeToString()));
        Assert.Equal("900150983CD24FB0D6963F7D28E17F72", "abc"u8.ToArray().GetMD5String());
        // 0x0A+0xFF=0x109, and truncating to a byte gives 0x09.
        Assert.Equal((byte)0x09, d.CheckSum());
        // Padding to length 4 with 7 prepends two 7s. PadRight fills with 0 by default, and a
        // target shorter than the data returns it unchanged.
        Assert.Equal(new byte[] { 7, 7, 0x0A, 0xFF }, d.PadLeft(4, 7));
        Assert.Equal(new byte[] { 0x0A, 0xFF, 0 }, d.PadRight(3));
        Assert.Equal(d, d.PadRight(1));
    }

    [Fact]
    public void IEnumerableExtensions()
    {
        var ten = Enumerable.Range(0, 10).ToArray();
        // Slice takes a chunk size (10→4,4,2), whereas Balance takes a part count and uses
        // ceil(n/k) per part. For example 10/3→4 gives 4,4,2, 7/5→2 gives 2,2,2,1, and 3/5 gives
        // three parts of 1, so fewer than k parts can come out.
        Assert.Equal([4, 4, 2], ten.Slice(4).Select(b => b.Length));
        Assert.Equal([4, 4, 2], ten.SliceToArraySegment(4).Select(b => b.Count));
        Assert.Equal([4, 4, 2], ten.BalanceToArraySegment(3).Select(b => b.Count));
        Assert.Equal([2, 2, 2, 1], ten.Take(7).Balance(5).Select(b => b.Length));
        Assert.Equal([1, 1, 1], ten.Take(3).Balance(5).Select(b => b.Length));
        Assert.Equal(ten.Take(7), ten.Take(7).Balance(5).SelectMany(b => b));
        Assert.Equal(ten.Take(7), ten.Take(7).BalanceToArraySegment(5).SelectMany(b => b));
        Assert.Equal([1, 2, 3], new[] { 1 }.Merge([2], [3]));
        Assert.True(ten.StartWith([0, 1]));
        Assert.False(ten.StartWith([1]));
        int sum = 0;
        // ForEach also passes the index, so the sum is Σi² for 0..9 = 285.
        ten.ForEach((v, i) => sum += v * i);
        Assert.Equal(285, sum);
    }

    [Fact]
    public void DictionaryAndQueueExtensions()
    {
        var d = new Dictionary<string, string> { ["a"] = "1", ["n"] = null, ["x"] = "9" };
        Assert.True(d.ContainsKeyAndValueNotNull("a"));
        // A key with a null value counts as absent.
        Assert.False(d.ContainsKeyAndValueNotNull("n"));
        Assert.Equal("dflt", d.GetValue("n", "dflt"));
        // GetValue returns the fallback for both a null value and a missing key. For the missing
        // key it also adds "new", as the key check below shows.
        Assert.Equal("dflt", d.GetValue("new", "dflt"));
        d.RemoveFromKeys(new[] { "x", "zz" });
        // Absent keys such as "zz" are ignored. RemoveOutsideKeys drops every key not listed,
        // which removes "n".
        d.RemoveOutsideKeys(new[] { "a", "new" });
        Assert.Equal(["a", "new"], d.Keys.Order());
        var q = new Queue<int>([1, 2, 3, 4]);
        // Discard(2) drops two items from the front and returns what remains.
        Assert.Equal([3, 4], q.Discard(2));
    }

    [Fact]
    public void StringExtensions()
    {
        // Unlike the byte-array version, the string MD5 is lowercase.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", "abc".GetMD5String());
        // Strings are encoded as UTF-8, so this character takes three bytes.
        Assert.Equal(new byte[] { 0xE4, 0xB8, 0xAD }, "中".GetBytes());
        // The odd trailing nibble "1" is dropped.
        Assert.Equal(new byte[] { 0x0A }, "0A1".HexStringToBytes());
        // A missing suffix yields an empty string.
        Assert.Equal(("a", ""), ("x[a]y".MiddleExtract("[", "]"), "x[a".MiddleExtract("[", "]")));
        // A separator is inserted after every 3 characters but not after the final partial group.
        Assert.Equal("abc-def-g", "abcdefg".IsometricInsert(3, "-"));
        Assert.Equal(("ababab", "***"), ("ab".Times(3), '*'.Times(3)));
        Assert.Equal(["a", "b"], "[a][b]".CutString("[", "]"));
        // The result fits applying the pairs in listed order, each on the previous result: y→z
        // gives "x-z", then x→y gives "y-z".
        Assert.Equal("y-z", "x-y".Replace(new Dictionary<string, string> { ["y"] = "z", ["x"] = "y" }));
        // Matching ignores case and is anchored at the start, so "xabc.txt" fails "a?c.txt".
        Assert.True("ABC.TXT".MatchByWildcard("a*.txt"));
        Assert.False("xabc.txt".MatchByWildcard("a?c.txt"));
        Assert.Equal("a,b", new[] { "a", "b" }.Join(","));
        Assert.Equal(["1", "22"], "<1><22>".MatchByPrefixAndSuffix("<", ">"));
    }

    [Fact]
    public void EndianConvertExtensions()
    {
        Assert.Equal((short)0x3412, ((short)0x1234).ConvertEndianness());
        Assert.Equal(0x78563412u, 0x12345678u.ConvertEndianness());
        Assert.Equal(0x0807060504030201UL, 0x0102030405060708UL.ConvertEndianness());
        // A double survives a double swap, and a float's swapped bytes equal its original bytes
        // reversed.
        Assert.Equal(1.5, 1.5.ConvertEndianness().ConvertEndianness());
        Assert.Equal(BitConverter.GetBytes(2.5f).Reverse(), BitConverter.GetBytes(2.5f.ConvertEndianness()));
    }

    [Fact]
    public void ObjectTypeArrayDelegateAndTaskExtensions()
    {
        Assert.Equal(3, new List<int>().With(l => l.Add(3)).Single());
        // An unparsable name returns the given fallback.
        Assert.Equal((DayOfWeek.Friday, DayOfWeek.Monday), ("Friday".ToEnum<DayOfWeek>(), "x".ToEnum(DayOfWeek.Monday)));
        Assert.Equal([1, 2], ((Array)new[] { 1, 2 }).ToList<int>());
        Func<int, int, int> add = (a, b) => a + b;
        Assert.Equal(5, add.InvokeAndTime(2, 3, out long ms));
        Assert.True(ms >= 0);
        var results = new System.Collections.Concurrent.BlockingCollection<(TaskStatus, int)>();
        // Callbacks may arrive in any order, so the results are sorted. The non-short-circuit &
        // makes sure both takes run, and a faulted task reports default 0.
        Task.FromResult(7).WaitResult((s, v) => results.Add((s, v)));
        Task.FromException<int>(new IOException()).WaitResult((s, v) => results.Add((s, v)));
        Assert.True(results.TryTake(out var r1, 5000) & results.TryTake(out var r2, 5000));
        Assert.Equal([(TaskStatus.RanToCompletion, 7), (TaskStatus.Faulted, 0)], new[] { r1, r2 }.Order());
    }

    [Fact]
    public void FileInfoExtensions()
    {
        string path = Path.GetTempFileName();
        try
        {
            File.WriteAllText(path, "abc");
            var fi = new FileInfo(path);
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", fi.GetMD5().ToHexString());
            // The small-file and large-file hashes must agree.
            Assert.Equal(fi.GetMD5ForSmallFile(), fi.GetMD5ForLargeFile());
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public void XmlExtension()
    {
        var root = XElement.Parse("<a><b1 x='1' y='2'/><b2/><c/></a>");
        // Element names are matched by wildcard in document order, so b* picks b1 and b2 but not
        // c.
        Assert.Equal(["b1", "b2"], root.MatchElementsWithWildcard("b*").Select(e => e.Name.LocalName));
        var x = root.Element("b1").MatchAttributesWithWildcard("?").First();
        // "?" matches the one-letter attribute x. Tracing walks up through b1 to a, and GetPath
        // joins the names from the root down.
        Assert.Equal(3, x.Tracing().Count());
        Assert.Equal("a/b1/x", x.GetPath("/"));
    }

    [Fact]
    public void PointExtensions()
    {
        Assert.Equal(5, new Point(0, 0).Distance(new Point(3, 4)));
        Assert.Equal(5, new PointF(0, 0).Distance(new PointF(3, 4)), 6);
        Assert.Equal(5, new PointD(0, 0).Distance(new PointD(3, 4)), 6);
        // The 3-4-5 triangle gives distance 5; the neighbour test passes at threshold 5 and fails
        // at 4.
        Assert.True(new Point(0, 0).IsNeighborPoint(new Point(3, 4), 5));
        Assert.False(new Point(0, 0).IsNeighborPoint(new Point(3, 4), 4));
    }
}
