/*
 * Values are implicit: Less is 0 (the default), Equals 1, Greater 2.
 */
namespace RenreVex.CodePlus.Algorithm
{
    /// <summary>
    /// 二分查找中元素相对目标的位置
    /// </summary>
    public enum ComparisonResult
    {
        Less,
        Equals,
        Greater
    }
}
