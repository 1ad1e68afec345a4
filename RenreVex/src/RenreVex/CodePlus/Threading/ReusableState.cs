namespace RenreVex.CodePlus.Threading
{
    /// <summary>
    /// 可复用线程的状态，Free 须为默认值
    /// </summary>
    public enum ReusableState
    {
        Free,
        Busy,
        Disposed
    }
}
