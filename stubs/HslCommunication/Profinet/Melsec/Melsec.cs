// stand-in for HslCommunication: Melsec (Mitsubishi) PLC classes, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Melsec
{
    /// <summary>MC protocol, binary, over TCP.</summary>
    public class MelsecMcNet : DeviceLineProtocol
    {
        public MelsecMcNet() { }
        public MelsecMcNet(string ipAddress, int port) : base(ipAddress, port) { }
        public bool EnableWriteBitToWordRegister { get; set; }
        public byte NetworkNumber { get; set; }
        public byte NetworkStationNumber { get; set; }
        public ushort TargetIOStation { get; set; } = 0x3FF;
    }

    /// <summary>
    /// Unlike HslCommunication's MelsecMcUdp, no constructor here takes an IP address and port.
    /// </summary>
    public class MelsecMcUdp : MelsecMcNet { }
    public class MelsecMcAsciiNet : MelsecMcNet
    {
        public MelsecMcAsciiNet() { }
        public MelsecMcAsciiNet(string ipAddress, int port) : base(ipAddress, port) { }
    }

    public class MelsecA1ENet : DeviceLineProtocol { }
    public class MelsecA1EAsciiNet : DeviceLineProtocol { }

    public class MelsecA3CNet : StationDevice
    {
        public bool EnableWriteBitToWordRegister { get; set; }
        public bool SumCheck { get; set; } = true;
        public int Format { get; set; } = 1;
    }

    public class MelsecA3CNetOverTcp : MelsecA3CNet { }

    public class MelsecFxSerial : DeviceLineProtocol
    {
        public bool IsNewVersion { get; set; } = true;
        public bool AutoChangeBaudRate { get; set; }
    }

    public class MelsecFxSerialOverTcp : MelsecFxSerial
    {
        public bool UseGOT { get; set; }
        public int SleepTime { get; set; }
    }
}
