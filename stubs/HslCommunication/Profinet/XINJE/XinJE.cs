// stand-in for HslCommunication: XinJE PLC classes, written from the callers in this tree.
namespace HslCommunication.Profinet.XINJE
{
    public enum XinJESeries { XC, XD, XL }

    public class XinJETcpNet : StationDevice { public XinJESeries Series { get; set; } }
    public class XinJESerial : StationDevice { public XinJESeries Series { get; set; } }
    public class XinJESerialOverTcp : StationDevice { public XinJESeries Series { get; set; } }
}
