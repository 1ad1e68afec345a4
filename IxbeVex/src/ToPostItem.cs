/*
 * Plain holder pairing a user, send method, alarm, message type and optional text to be posted.
 */
namespace IxbeVex
{
    public class ToPostItem
    {
        public SendMethod sendMethod;
        public MyUser myUser;
        public string? content;
        public MyAlarm alarmitem;
        public AlmMsgType AlmMsgType;

    }
}
