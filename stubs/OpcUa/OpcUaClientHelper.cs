// Stand-in for the OPC UA helper client (OpcUaHelper.OpcUaClientHelper, outside code): browse, read, write over a Session to the stand-in device.
using Opc.Ua;
using Opc.Ua.Client;

namespace OpcUaHelper
{
    /// <summary>
    /// Connects to the stand-in device at opc.tcp://host:port; a node's id text is its device
    /// address (value and type convention: see Session). A node the device refuses reads with a
    /// Bad status; a lost connection throws.
    /// </summary>
    public class OpcUaClientHelper
    {
        Session session;

        public async Task ConnectServer(string serverUrl)
        {
            var uri = new Uri(serverUrl);
            Disconnect();
            session = await Session.Open(uri.Host, uri.Port);
        }

        public void Disconnect()
        {
            session?.Dispose();
            session = null;
        }

        Session Connected => session ?? throw new InvalidOperationException("not connected");

        public DataValue ReadNode(NodeId nodeId) => ReadNodes(new[] { nodeId })[0];

        /// <summary>One value per node, in the order of nodeIds.</summary>
        public List<DataValue> ReadNodes(NodeId[] nodeIds) => nodeIds.Select(n => Attempt(() => Connected.ReadValue(n.ToString()))).ToList();

        public bool WriteNode(NodeId nodeId, object value)
        {
            Connected.WriteValue(nodeId.ToString(), value);
            return true;
        }

        /// <summary>The device's nodes whose id starts with the node's id (all of them for ObjectsFolder).</summary>
        public ReferenceDescription[] BrowseNodeReference(NodeId nodeId) =>
            Connected.Browse(nodeId.ToString()).Select(n => new ReferenceDescription { NodeId = new NodeId(n), BrowseName = BrowseName(n) }).ToArray();

        /// <summary>Five values per node, in this order: NodeId, BrowseName, DisplayName, DataType, Value.</summary>
        public DataValue[] ReadOneNode5Attr(List<NodeId> nodeIds) => nodeIds.SelectMany(n =>
        {
            string id = n.ToString();
            return new[] { new DataValue(id), new DataValue(BrowseName(id)), new DataValue(BrowseName(id)), Attempt(() => Connected.ReadType(id)), Attempt(() => Connected.ReadValue(id)) };
        }).ToArray();

        /// <summary>"ns=2;s=Channel1.Device1.Tag1" -> "Tag1".</summary>
        static string BrowseName(string id) => id.Substring(id.LastIndexOfAny(new[] { '.', '=' }) + 1);

        static DataValue Attempt(Func<object> read)
        {
            try { return new DataValue(read()); }
            catch (DeviceErrorException e) { return new DataValue(null, new StatusCode(StatusCodes.Bad, e.Message)); }
        }
    }
}
