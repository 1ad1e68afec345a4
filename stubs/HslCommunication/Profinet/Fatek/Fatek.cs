// stand-in for HslCommunication: Fatek programming-port classes, for the drivers that wrap them.
namespace HslCommunication.Profinet.Fatek
{
    public class FatekProgramSerial : StationDevice { }

    public class FatekProgramOverTcp : StationDevice
    {
        public FatekProgramOverTcp() { }
        public FatekProgramOverTcp(string ipAddress, int port) : base(ipAddress, port) { }
    }
}
