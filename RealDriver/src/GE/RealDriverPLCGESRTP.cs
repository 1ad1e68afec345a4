using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.GE;
using IxbeVex;

namespace RealDriver.PLC.GE
{
    /// <summary>
    /// Polls one GE controller over SRTP (TCP) through GeSRTPNet. BulkInit must run before Connect,
    /// Close or BulkReadDevice, which use the driver it creates.
    /// </summary>
    public class RealDriverPLCGESRTP : RealDriverBase
    {
        GeSRTPNet InnerDriver;
        MyDevicePLCGESRTP myDevice;

        public override bool BulkInit(MyDevice device)
        {
            // Any other device type gives null here, and the next line throws.
            myDevice = device as MyDevicePLCGESRTP;
            InnerDriver = new GeSRTPNet();
            // One socket is kept open across polls; connect and each reply wait at most 5000 ms.
            InnerDriver.CommunicationPipe = new PipeTcpNet(myDevice.IP, myDevice.Port) { ConnectTimeOut = 5000, ReceiveTimeOut = 5000, SleepTime = 0, SocketKeepAliveTime = -1, IsPersistentConnection = true };
            // The reads go through InnerDriverBase.
            InnerDriverBase = InnerDriver;
            return true;
        }

        /// <summary>
        /// Reads every tag of the device one request at a time, with the base class's loop.
        /// </summary>
        public override bool BulkReadDevice()
        {
            return BulkReadDevice(myDevice);
        }

        public override bool Close()
        {
            if (InnerDriver.ConnectClose().IsSuccess)
            {
                MyLogger.Info("ConnectClose success-----------");
                return true;
            }
            else
            {
                MyLogger.Error("ConnectClose failed-----------");
                return false;
            }
        }

        public override bool Connect()
        {
            if (InnerDriver.ConnectServer().IsSuccess)
            {
                MyLogger.Info($"ConnectServer success  {myDevice.IP}:{myDevice.Port}-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectServer failed  {myDevice.IP}:{myDevice.Port}-----------");
                return false;
            }
        }
    }
}
