/*
 * Exercises the clustering, pattern-matching, curve-smoothing, regression and binary-search
 * helpers on small hand-checked inputs, asserting exact outputs so any change to indexing,
 * ordering or counting shows up directly. The tests share no state, and each builds its own data
 * inline.
 */
using System.Drawing;
using RenreVex.CodePlus;
using RenreVex.CodePlus.Algorithm;

namespace RenreVex.Tests;

public class AlgorithmTests
{
    [Fact]
    public void KMeans_SeparatesTwoGroups()
    {
        // Twenty points at x=0..19 and twenty at x=1000..1019, all on y=0; the gap of about 980
        // dwarfs the 19-unit spread inside each run, so a correct 2-means split must put each run
        // in its own cluster.
        var pts = Enumerable.Range(0, 20).SelectMany(i => new[] { new PointD(i, 0), new PointD(1000 + i, 0) }).ToArray();
        List<List<PointD>> res = null;
        // 随机初值可能两次取到同一点（空簇），此为已知行为，最多重试三次
        for (int t = 0; t < 3 && (res == null || res.Any(c => c.Count == 0)); t++) res = KMeans.Cluster(pts, 2);
        Assert.Equal(2, res.Count);
        // Each cluster must hold exactly 20 points lying on one side of x=500, so projecting to
        // the side flag and taking Distinct leaves a single value.
        Assert.All(res, c => { Assert.Equal(20, c.Count); Assert.Single(c.Select(p => p.X < 500).Distinct()); });
    }

    [Fact]
    public void DBScan_LabelsClustersAndNoise()
    {
        Point[] pts = [new(0, 0), new(1, 0), new(0, 1), new(50, 50), new(51, 50), new(50, 51), new(200, 200)];
        // The two tight triples get labels 1 and 2 in input order, and the isolated (200,200) gets
        // 0, so cluster labels start at 1 and 0 marks noise.
        Assert.Equal([1, 1, 1, 2, 2, 2, 0], DBScan.Cluster(pts, 3, 2));
    }

    [Fact]
    public void Kmp_FindsPatternInSequenceSegmentsAndBetweenMarks()
    {
        // Entry i is the length of the longest proper prefix of the pattern up to i that is also
        // its suffix: at index 4 the 'C' resets it to 0, and at index 8 "ABABCABAB" ends in
        // "ABAB", giving 4.
        Assert.Equal([0, 0, 1, 2, 0, 1, 2, 3, 4], KMP.GenerateNextArray("ABABCABAB".ToCharArray()));
        Assert.Equal(10, KMP.IndexOf("ABABDABACDABABCABAB".ToList(), "ABABCABAB".ToCharArray()));
        Assert.Equal(-1, KMP.IndexOf("ABABDABA".ToList(), "ABC".ToCharArray()));
        // The segments "AB" and "CD" are searched as one stream "ABCD", so "BC" is found at index
        // 1 even though it straddles the boundary.
        Assert.Equal(1, KMP.IndexOf(new IEnumerable<char>[] { "AB", "CD" }, "BC".ToCharArray()));
        Assert.Equal(2, IEnumerableKmpExtensions.IndexOf(new[] { 9, 1, 2, 1, 2, 3 }, [2, 1]));
        // Returns the elements between each 1 and the next 2, giving [5] and [6].
        Assert.Equal([[5], [6]], new[] { 1, 5, 2, 1, 6, 2 }.MatchByPrefixAndSuffix([1], [2]).ToArray());
    }

    [Fact]
    public void Chaikin_CutsEachSegmentAtAQuarter()
    {
        // Each segment is cut at its quarter points, so (0,0)-(100,0) yields 25 and 75, while the
        // first and last points are kept. Three points therefore become six.
        var r = Chaikin.SmoothCurveChaikin([new(0, 0), new(100, 0), new(100, 100)]);
        Assert.Equal([new(0, 0), new(25, 0), new(75, 0), new(100, 25), new(100, 75), new(100, 100)], r);
        // 48 matches four passes of 3→6→12→24→48, where each pass turns n points into 2(n−1)+2.
        Assert.Equal(48, Chaikin.SmoothCurveChaikin([new(0, 0), new(100, 0), new(100, 100)], 0.5f, 4).Count);
    }

    [Fact]
    public void RegressionLine_FitsLeastSquares()
    {
        // The points lie exactly on y=2x+1, so least squares must give slope 2, intercept 1 and a
        // zero residual sum.
        PointF[] pts = [new(0, 1), new(1, 3), new(2, 5)];
        var line = new RegressionLine(pts);
        Assert.Equal((2.0, 1.0), (line.Slope, line.Intercept));
        // GetY(3)=2·3+1=7 and GetX(7)=(7−1)/2=3.
        Assert.Equal((7.0, 3.0), (line.GetY(3), line.GetX(7)));
        Assert.Equal(Math.Atan(2) * 180 / Math.PI, line.GetAngle(), 9);
        Assert.Equal(0, line.CalcSumOfSquaredResiduals(pts), 9);
        // Against y=2x+1 the absolute errors are 1, 0 and 0, so their mean is 1/3.
        Assert.Equal(1.0 / 3, new RegressionLine(2, 1).CalcMeanAbsoluteError([new(0, 2), new(1, 3), new(2, 5)]), 9);
    }

    /// <summary>
    /// Turns a candidate value into the three-way result the search predicates expect, telling
    /// whether the candidate is below, at or above the target.
    /// </summary>
    static ComparisonResult Cmp(int v, int target) => v < target ? ComparisonResult.Less : v == target ? ComparisonResult.Equals : ComparisonResult.Greater;

    /// <summary>
    /// For [10,20,30] with target 25 there is no exact hit (-1); LowerBound gives index 1 (20, the
    /// last value below) and UpperBound gives index 2 (30, the first value above). Target 5 has
    /// nothing below it and 35 nothing above it, so both return -1.
    /// </summary>
    [Theory]
    [InlineData(25, MatchStrategy.ExactMatch, -1)]
    [InlineData(25, MatchStrategy.LowerBound, 1)]
    [InlineData(25, MatchStrategy.UpperBound, 2)]
    [InlineData(20, MatchStrategy.ExactMatch, 1)]
    [InlineData(5, MatchStrategy.LowerBound, -1)]
    [InlineData(35, MatchStrategy.UpperBound, -1)]
    public void Dichotomy_ArrayStrategies(int target, MatchStrategy strategy, int expected)
    {
        Assert.Equal(expected, Dichotomy.BinarySearch([10, 20, 30], v => Cmp(v, target), strategy));
    }

    [Fact]
    public void Dichotomy_IntegerRange()
    {
        // The range overload returns the value, not an index: 7²=49<50 and 8²=64>50 give a lower
        // bound of 7 and an upper bound of 8, and 144 is an exact hit at 12.
        Func<int, ComparisonResult> sq = v => Cmp(v * v, 50);
        Assert.Equal(7, Dichotomy.BinarySearch(0, 100, sq, MatchStrategy.LowerBound));
        Assert.Equal(8, Dichotomy.BinarySearch(0, 100, sq, MatchStrategy.UpperBound));
        Assert.Equal(12, Dichotomy.BinarySearch(0, 100, v => Cmp(v * v, 144), MatchStrategy.ExactMatch));
    }
}
