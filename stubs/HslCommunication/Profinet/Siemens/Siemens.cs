// stand-in for HslCommunication: Siemens S7 classes, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Siemens
{
    public enum SiemensPLCS { S1200, S200Smart, S200 }

    public class SiemensS7Net : DeviceLineProtocol
    {
        public SiemensS7Net(SiemensPLCS plcType) { }
        public SiemensS7Net(SiemensPLCS plcType, string ipAddress, int port = 102) : base(ipAddress, port) { }
        public byte Rack { get; set; }
        public byte Slot { get; set; }
        public int LocalTSAP { get; set; } = 0x4D57;
        public int DestTSAP { get; set; } = 0x4D57;
    }
}
