/*
 * Message envelope with a type, id, sender box and untyped payload.
 */
namespace IxbeVex
{
    public class MyMsg
    {
        public string MsgType { get; set; }
        public string MsgId { get; set; }
        public string FromBox { get; set; }
        public object Data { get; set; }

        /// <summary>
        /// Ids read timestamp-random-prefix-index, where the random part is five digits from 10000
        /// to 99999.
        /// </summary>
        public static string CreatUuid( string prefix, int resendindex)
        {
            var s = new Random();
            var r = s.Next(10000, 100000);
            var t = DateTime.Now.ToString("yyyyMMddHHmmss-fff");
            return $"{t}-{r}-{prefix}-{resendindex}";
        }
    }
}
