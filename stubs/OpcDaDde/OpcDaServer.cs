// Stand-in for an OPC DA client (COM/DCOM, Windows only): one OPC DA server (ProgID) on a node, reached over TCP at the stand-in device.
using Opc.Ua.Client;

namespace OpcDa
{
    /// <summary>One item read: its value, or Good false and the device's error text.</summary>
    public class OpcDaItemValue
    {
        public string ItemId { get; set; }
        public object Value { get; set; }
        public bool Good { get; set; }
        public string Error { get; set; }
    }

    /// <summary>
    /// The node is "host" or "host:port" (port DefaultPort when missing). Item "X" of server "P"
    /// is the device address "P/X", typed as Session describes. A lost connection throws.
    /// </summary>
    public class OpcDaServer
    {
        public static int DefaultPort = 51340;
        Session session;

        readonly string progId;

        public OpcDaServer(string progId) { this.progId = progId; }

        public void Connect(string node)
        {
            Disconnect();
            session = Open(node);
        }

        public void Disconnect()
        {
            session?.Dispose();
            session = null;
        }

        Session Connected => session ?? throw new InvalidOperationException("not connected");

        public OpcDaItemValue[] Read(string[] itemIds) => itemIds.Select(id =>
        {
            try { return new OpcDaItemValue { ItemId = id, Value = Connected.ReadValue($"{progId}/{id}"), Good = true }; }
            catch (DeviceErrorException e) { return new OpcDaItemValue { ItemId = id, Error = e.Message }; }
        }).ToArray();

        public void Write(string itemId, object value) => Connected.WriteValue($"{progId}/{itemId}", value);

        /// <summary>The item ids of this server.</summary>
        public string[] Browse() => Connected.Browse(progId + "/").Select(n => n.Substring(progId.Length + 1)).ToArray();

        /// <summary>The ProgIDs of the servers on the node.</summary>
        public static string[] GetServers(string node)
        {
            using var session = Open(node);
            return session.Browse("").Where(n => n.Contains('/')).Select(n => n.Substring(0, n.IndexOf('/'))).Distinct().ToArray();
        }

        static Session Open(string node)
        {
            string[] parts = node.Split(':');
            return Session.Open(parts[0], parts.Length > 1 ? int.Parse(parts[1]) : DefaultPort).GetAwaiter().GetResult();
        }
    }
}
