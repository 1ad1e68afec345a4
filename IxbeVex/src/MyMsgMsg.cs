/*
 * One notification message, holding the alarm source, recipient, content, delivery method, status,
 * send count and last error. Messages are stored in a JObject as one backtick-separated string of
 * ten fields keyed by MsgId. JsonToMsgValue reads that string back in the same field order.
 */
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;
using IxbeVex.Utils;

namespace IxbeVex
{
    public class MyMsgMsg : MyObject
    {

        public string AlmFullName { get; set; }
        public string DstUserName { get; set; }
        public string SendTime { get; set; }
        public string AlmTime { get; set; }
        public string Src { get; set; }
        public string Dst { get; set; }
        public string Content { get; set; }
        public string MsgId { get; set; }
        public string TagComment { get; set; }
        public int SendTimes { get; set; }
        public SendStatus SendStatus { get; set; }
        public SendMethod SendMethod { get; set; }
        public AlmMsgType AlmMsgType { get; set; }
        public string ErrorMessage { get; set; }

        public bool NotSendEnable { get; set; }
        public int NotSendIntVal { get; set; }
        /// <summary>
        /// Backticks in AlmFullName become dots and a null name becomes "Test"; the id is
        /// name:DstUserName:SendMethod:time to the millisecond.
        /// </summary>
        public string CreatMsgId()
        {
            var t = DateTime.Now.ToString("yyyyMMddHHmmss:fff");
            var fullname = AlmFullName?.Replace("`", ".") ?? "Test";
            return $"{fullname}:{DstUserName}:{SendMethod}:{t}";
        }

        /// <summary>
        /// Keeps the text before the first '-' and appends "-Retry" plus the count, so "abc-Retry1"
        /// with 2 gives "abc-Retry2" rather than stacking suffixes. A null msgid throws inside and
        /// returns "-ERR2".
        /// </summary>
        public static string GetIncMsgId(string msgid, int retryTimes)
        {
            try
            {
                var ss = msgid.Split('-');
                if (ss.Length >= 1)
                {
                    var id = ss[0];
                    return id + "-" + "Retry" + retryTimes;
                }
                return msgid + "-" + "ERR1";
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
                return msgid + "-" + "ERR2";
            }
        }
        public static MyMsgMsg FactoryProduct(MyObject parent, string name)
        {
            return new MyMsgMsg { MsgId = name, MyParent = parent };
        }
        /// <summary>
        /// The reflection copy is reparented afterwards, so the copy ends up attached to newParent.
        /// </summary>
        public MyMsgMsg Clone(MyObject newParent)
        {
            var deep = (MyMsgMsg)DeepCopy.DeepCopyWithReflect(this);
            deep.MyParent = newParent;
            return deep;
        }

        public void AddToJsonObject(JObject jObject)
        {
            // A backtick inside any field changes the part count, and the reader then skips the
            // whole entry. JObject.Add throws if MsgId is already a key.
            var r = $"{SendStatus}`{ErrorMessage}`{Content}`{SendMethod}`{SendTime}`{SendTimes}`{AlmTime}`{Src}`{Dst}`{DstUserName}";
            jObject.Add(MsgId, r);
        }

        public void JsonToMsgValue(JToken Content)
        {
            var s = Content.ToString().Split('`');
            // Entries without exactly ten parts are ignored and leave the message unchanged.
            if (s.Length != 10) return;
            // Bad enum or number text throws here or at the later parses, possibly after earlier
            // fields have already been set.
            SendStatus = (SendStatus)Enum.Parse(typeof(SendStatus), s[0]);
            ErrorMessage = s[1];
            this.Content = s[2];
            SendMethod = (SendMethod)Enum.Parse(typeof(SendMethod), s[3]);
            SendTime = s[4];
            SendTimes = int.Parse(s[5]);
            AlmTime = s[6];
            Src = s[7];
            Dst = s[8];
            DstUserName = s[9];
        }
    }
}
