// stand-in for HslCommunication: Beckhoff ADS class, for the driver that wraps it.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Beckhoff
{
    public class BeckhoffAdsNet : DeviceLineProtocol
    {
        public BeckhoffAdsNet() { }
        public BeckhoffAdsNet(string ipAddress, int port) : base(ipAddress, port) { }
        public bool UseAutoAmsNetID { get; set; }
        public bool UseTagCache { get; set; }
    }
}
