// Stand-in for the OPC UA SDK: the Opc.Ua types the tree names (node ids, values, status codes, browse results, server discovery).
namespace Opc.Ua
{
    /// <summary>A node id kept as its text, e.g. "ns=2;s=Channel1.Device1.Tag1"; that text is the device address.</summary>
    public class NodeId
    {
        public NodeId(string text) { Text = text; }
        public string Text { get; }
        public static implicit operator NodeId(string text) => new NodeId(text);
        public override string ToString() => Text;
    }

    /// <summary>Code 0 is Good; codes with the top bit set are Bad.</summary>
    public struct StatusCode
    {
        readonly string text;
        public StatusCode(uint code, string text = null) { Code = code; this.text = text; }
        public uint Code { get; }
        public override string ToString() => Code == StatusCodes.Good ? "Good" : $"Bad 0x{Code:X8} {text}";
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint Bad = 0x80000000;
    }

    /// <summary>A value read from a node and its status.</summary>
    public class DataValue
    {
        public DataValue(object value, StatusCode statusCode = default) { Value = value; StatusCode = statusCode; }
        public object Value { get; }
        public StatusCode StatusCode { get; }
    }

    public static class ObjectIds
    {
        /// <summary>The root of the browse: its text is the empty prefix, so it lists every node of the device.</summary>
        public static readonly NodeId ObjectsFolder = new NodeId("");
    }

    /// <summary>One node found by a browse.</summary>
    public class ReferenceDescription
    {
        public NodeId NodeId { get; set; }
        public string BrowseName { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
        public ReferenceDescriptionCollection(IEnumerable<ReferenceDescription> items) : base(items) { }
        public static implicit operator ReferenceDescriptionCollection(ReferenceDescription[] items) => new ReferenceDescriptionCollection(items);
    }

    public class LocalizedText { }

    public class StringCollection : List<string> { }

    /// <summary>One server a discovery endpoint knows, with the URLs it is reached at.</summary>
    public class ApplicationDescription
    {
        public StringCollection DiscoveryUrls { get; } = new StringCollection();
    }

    public class ApplicationDescriptionCollection : List<ApplicationDescription> { }

    /// <summary>
    /// The discovery endpoint at opc.tcp://host:port. The stand-in device there is one server: once it
    /// answers a browse line, FindServers gives it with the endpoint's URL. A node that does not answer throws.
    /// </summary>
    public class DiscoveryClient : IDisposable
    {
        readonly Uri url;
        readonly Client.Session session;

        DiscoveryClient(Uri url, Client.Session session) { this.url = url; this.session = session; }

        public static DiscoveryClient Create(Uri discoveryUrl) =>
            new DiscoveryClient(discoveryUrl, Client.Session.Open(discoveryUrl.Host, discoveryUrl.Port).GetAwaiter().GetResult());

        public ApplicationDescriptionCollection FindServers(StringCollection serverUris)
        {
            session.Request("B");
            var server = new ApplicationDescription();
            server.DiscoveryUrls.Add(url.GetLeftPart(UriPartial.Authority));
            return new ApplicationDescriptionCollection { server };
        }

        public void Dispose() => session.Dispose();
    }
}
