// stand-in for HslCommunication: Omron PLC classes, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.Omron
{
    public enum OmronPlcType { CSCJ, CV }

    /// <summary>
    /// Unlike HslCommunication's OmronFinsNet, no constructor here takes an IP address and port.
    /// </summary>
    public class OmronFinsNet : DeviceLineProtocol
    {
        public OmronPlcType PlcType { get; set; }
        public byte DA2 { get; set; }
        public bool ReceiveUntilEmpty { get; set; }
    }

    public class OmronFinsUdp : DeviceLineProtocol
    {
        public OmronPlcType PlcType { get; set; }
        public byte SA1 { get; set; }
        public byte DA1 { get; set; }
        public byte GCT { get; set; } = 2;
        public byte SID { get; set; }
    }

    public class OmronHostLink : DeviceLineProtocol
    {
        public byte UnitNumber { get; set; }
        public byte SID { get; set; }
        public byte DA2 { get; set; }
        public byte SA2 { get; set; }
    }

    public class OmronHostLinkOverTcp : OmronHostLink { }
}
