// Stand-in for HslCommunication: one client connection of a server.
using System.Net;
using System.Net.Sockets;

namespace HslCommunication.Core.Net
{
    public class PipeSession
    {
        public PipeSession(Socket socket) { EndPoint = socket.RemoteEndPoint as IPEndPoint; }
        public IPEndPoint EndPoint { get; }
        public override string ToString() => $"PipeSession[{EndPoint}]";
    }
}
