// stand-in for HslCommunication: GE SRTP class, for the driver that wraps it.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.GE
{
    public class GeSRTPNet : DeviceLineProtocol
    {
        public GeSRTPNet() { }
        public GeSRTPNet(string ipAddress, int port) : base(ipAddress, port) { }
    }
}
