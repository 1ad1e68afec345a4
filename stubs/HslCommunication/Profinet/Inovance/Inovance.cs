// stand-in for HslCommunication: Inovance PLC classes, written from the callers in this tree.
namespace HslCommunication.Profinet.Inovance
{
    public enum InovanceSeries { AM, H3U, H5U }

    public class InovanceTcpNet : StationDevice { public InovanceSeries Series { get; set; } }
    public class InovanceSerial : StationDevice { public InovanceSeries Series { get; set; } }
    public class InovanceSerialOverTcp : StationDevice { public InovanceSeries Series { get; set; } }
}
