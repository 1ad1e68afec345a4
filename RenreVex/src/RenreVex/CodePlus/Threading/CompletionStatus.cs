/*
 * Success is 0, the default, so an unset status reads as Success.
 */
namespace RenreVex.CodePlus.Threading
{
    /// <summary>
    /// 任务完成状态
    /// </summary>
    public enum CompletionStatus
    {
        Success,
        Failed
    }
}
