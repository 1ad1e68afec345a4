// stand-in for HslCommunication: MegMeet PLC classes, written from the callers in this tree.
namespace HslCommunication.Profinet.MegMeet
{
    public class MegMeetTcpNet : StationDevice { }
    public class MegMeetSerial : StationDevice { }
    public class MegMeetSerialOverTcp : StationDevice { }
}
