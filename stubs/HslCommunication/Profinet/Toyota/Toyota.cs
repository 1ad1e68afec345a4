// stand-in for HslCommunication: Toyota ToyoPuc class, for the driver that wraps it.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Toyota
{
    public class ToyoPucNet : DeviceLineProtocol
    {
        public ToyoPucNet() { }
        public ToyoPucNet(string ipAddress, int port) : base(ipAddress, port) { }
    }
}
