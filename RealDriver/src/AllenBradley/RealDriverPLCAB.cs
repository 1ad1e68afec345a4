using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using IxbeVex;

namespace RealDriver.PLC.AB
{
    /// <summary>
    /// Polls one Allen-Bradley controller over CIP (TCP) through AllenBradleyNet. BulkInit must run
    /// before Connect, Close or BulkReadDevice, which use the driver it creates.
    /// </summary>
    public class RealDriverPLCAB : RealDriverBase
    {
        AllenBradleyNet InnerDriver;
        MyDevicePLCABCIP myDevice;

        public override bool BulkInit(MyDevice device)
        {
            // Any other device type gives null here, and the next line throws.
            myDevice = device as MyDevicePLCABCIP;
            InnerDriver = new AllenBradleyNet();
            InnerDriver.Slot = myDevice.Slot;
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

        /// <summary>
        /// 浏览本设备的标签（由 BrowseItem 任务调用）
        /// </summary>
        public override OperateResult BrowseItem()
        {
            List<PSBrowseItem> items = BrowserItem(myDevice.IP, myDevice.Port);
            return new OperateResult<List<PSBrowseItem>> { IsSuccess = items != null, Content = items };
        }

        /// <summary>
        /// Lists the tags found at node:port through AllenBradleyNet tag enumeration, for the
        /// remote API. It returns null when enumeration fails and an empty list when it succeeds but
        /// finds nothing.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            // Slot 0 is used for every browse; no slot can be passed in.
            var plc = new AllenBradleyNet { Slot = 0x00 };
            plc.CommunicationPipe = new PipeTcpNet(node, port)
            {
                // 连接超时时间,避免死机请求
                ConnectTimeOut = 5000,
                // 接收数据的超时时间,避免对方死机，或是对方发送异常导致死循环
                ReceiveTimeOut = 10000,
            };

            var read = plc.TagEnumerator();
            plc.ConnectClose();
            if (!read.IsSuccess)
            {
                return null;
            }

            var list = new List<PSBrowseItem>();
            foreach (var item in read.Content)
            {
                // The data type is kept only as display text, not as a DataType value.
                list.Add(new PSBrowseItem { Name = item.Name, DataType = item.GetTypeText() });
            }
            return list;
        }
    }
}
