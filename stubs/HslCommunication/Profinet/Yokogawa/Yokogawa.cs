// stand-in for HslCommunication: Yokogawa PLC class, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Yokogawa
{
    public class YokogawaLinkTcp : DeviceLineProtocol { public byte CpuNumber { get; set; } = 1; }
}
