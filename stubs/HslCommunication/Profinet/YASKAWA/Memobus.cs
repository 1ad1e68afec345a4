// stand-in for HslCommunication: Yaskawa Memobus classes, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.YASKAWA
{
    public class MemobusTcpNet : DeviceLineProtocol
    {
        public byte CpuFrom { get; set; } = 1;
        public byte CpuTo { get; set; } = 2;
    }

    public class MemobusUdpNet : MemobusTcpNet { }
}
