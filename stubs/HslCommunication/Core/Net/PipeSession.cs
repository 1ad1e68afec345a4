// Stand-in for HslCommunication: one client connection of a server.
using System.Net;
using System.Net.Sockets;

namespace HslCommunication.Core.Net
{
    public class PipeSession
    {
        public PipeSession(Socket socket) { Socket = socket; EndPoint = socket.RemoteEndPoint as IPEndPoint; }
        public Socket Socket { get; }
        public IPEndPoint EndPoint { get; }
        public DateTime OnlineTime { get; } = DateTime.Now;
        public override string ToString() => $"PipeSession[{EndPoint}]";
    }
}
