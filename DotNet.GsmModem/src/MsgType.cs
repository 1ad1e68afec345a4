namespace DotNet.GsmModem
{
    /// <summary>
    /// 短信状态
    /// </summary>
    public static class MsgType
    {
        /// <summary>
        /// 未读
        /// </summary>
        public static string UnRead = "REC UNREAD";

        /// <summary>
        /// 已读
        /// </summary>
        public static string Read = "REC READ";

        /// <summary>
        /// 待发
        /// </summary>
        public static string DueSend = "STO UNSENT";

        /// <summary>
        /// 已发
        /// </summary>
        public static string HaveSend = "STO SENT";

        /// <summary>
        /// 所有
        /// </summary>
        public static string All = "ALL";
    }

}
