// stand-in for HslCommunication: Fuji SPH and SPB classes, for the drivers that wrap them.
namespace HslCommunication.Profinet.Fuji
{
    public class FujiSPHNet : StationDevice
    {
        public FujiSPHNet() { }
        public FujiSPHNet(string ipAddress, int port) : base(ipAddress, port) { }
    }

    public class FujiSPBSerial : StationDevice { }

    public class FujiSPBOverTcp : StationDevice
    {
        public FujiSPBOverTcp() { }
        public FujiSPBOverTcp(string ipAddress, int port) : base(ipAddress, port) { }
    }
}
