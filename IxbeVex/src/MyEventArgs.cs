/*
 * Event payload carrying one message record in the public field item.
 */
namespace IxbeVex
{
    public class MyEventArgs : EventArgs
    {
        public MyMsgMsg item;
    }
}
