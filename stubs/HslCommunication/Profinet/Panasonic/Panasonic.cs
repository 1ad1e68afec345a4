// stand-in for HslCommunication: Panasonic PLC classes, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Panasonic
{
    public class PanasonicMcNet : DeviceLineProtocol { }

    public class PanasonicMewtocol : StationDevice { public PanasonicMewtocol(byte station = 0xEE) { Station = station; } }
    public class PanasonicMewtocolOverTcp : PanasonicMewtocol { public PanasonicMewtocolOverTcp(byte station = 0xEE) : base(station) { } }
}
