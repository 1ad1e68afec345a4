// Stand-in for a DDE client (DDEML, Windows only): one conversation (service, topic), reached over TCP at the stand-in device.
using Opc.Ua.Client;

namespace Dde
{
    /// <summary>
    /// DDE names no host: every conversation goes to the stand-in device at Host:Port (default
    /// 127.0.0.1:51341). Item "I" of service "S", topic "T" is the device address "S|T!I"; its data
    /// is text (Session.ReadText). A lost connection throws.
    /// </summary>
    public class DdeClient
    {
        public static string Host = "127.0.0.1";
        public static int Port = 51341;
        Session session;

        readonly string conversation;

        public DdeClient(string service, string topic) { conversation = $"{service}|{topic}!"; }

        public void Connect()
        {
            Disconnect();
            session = Session.Open(Host, Port).GetAwaiter().GetResult();
        }

        public void Disconnect()
        {
            session?.Dispose();
            session = null;
        }

        Session Connected => session ?? throw new InvalidOperationException("not connected");

        /// <summary>The item's text, or null when the server refuses the item.</summary>
        public string Request(string item)
        {
            try { return Connected.ReadText(conversation + item); }
            catch (DeviceErrorException) { return null; }
        }

        public void Poke(string item, string text) => Connected.WriteText(conversation + item, text);
    }
}
