namespace DotNet.GsmModem
{
    /// <summary>
    /// 短信状态（PDU模式 AT+CMGL 的 stat 参数）
    /// </summary>
    public enum GsmModemMsgType
    {
        SM_UnRead = 0,
        SM_Read = 1,
        SM_UnSent = 2,
        SM_Sent = 3,
        SM_All = 4
    }
}
