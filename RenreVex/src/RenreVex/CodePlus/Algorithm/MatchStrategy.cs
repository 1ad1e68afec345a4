/*
 * Values are implicit: ExactMatch is 0 (the default), LowerBound 1, UpperBound 2.
 */
namespace RenreVex.CodePlus.Algorithm
{
    /// <summary>
    /// 二分查找未命中时的取值策略
    /// </summary>
    public enum MatchStrategy
    {
        ExactMatch,
        LowerBound,
        UpperBound
    }
}
