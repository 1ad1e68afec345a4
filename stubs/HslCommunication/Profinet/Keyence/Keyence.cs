// stand-in for HslCommunication: Keyence PLC classes, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Keyence
{
    public class KeyenceMcNet : DeviceLineProtocol
    {
        public KeyenceMcNet() { }
        public KeyenceMcNet(string ipAddress, int port) : base(ipAddress, port) { }
        public bool EnableWriteBitToWordRegister { get; set; }
    }

    public class KeyenceMcAsciiNet : KeyenceMcNet { }

    public class KeyenceNanoSerial : StationDevice { public bool UseStation { get; set; } }
    public class KeyenceNanoSerialOverTcp : KeyenceNanoSerial { }
}
