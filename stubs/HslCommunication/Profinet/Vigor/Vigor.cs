// stand-in for HslCommunication: Vigor PLC classes, written from the callers in this tree.
namespace HslCommunication.Profinet.Vigor
{
    public class VigorSerial : StationDevice { }
    public class VigorSerialOverTcp : StationDevice { }
}
