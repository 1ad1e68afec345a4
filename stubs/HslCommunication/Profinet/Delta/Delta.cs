// stand-in for HslCommunication: Delta PLC classes, written from the callers in this tree.
namespace HslCommunication.Profinet.Delta
{
    public enum DeltaSeries { Dvp, AS }

    public class DeltaTcpNet : StationDevice { public DeltaSeries Series { get; set; } }
    public class DeltaSerial : StationDevice { public DeltaSeries Series { get; set; } }
    public class DeltaSerialOverTcp : StationDevice { public DeltaSeries Series { get; set; } }
}
