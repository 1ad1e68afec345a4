using HslCommunication;
using HslCommunication.ModBus;

using IxbeVex;

namespace RealDriver.Modbus
{
    public class RealDriverModbusTcpTest
    {
        public static void test()
        {
            //定义初始化
            HslCommunication.ModBus.ModbusTcpNet InnerDriver = new HslCommunication.ModBus.ModbusTcpNet()
            {
                Station = 1,
                AddressStartWithZero = true,
                IsCheckMessageId = true,
                IsStringReverse = false,
                DataFormat = HslCommunication.Core.DataFormat.CDAB,
                BroadcastStation = -1//广播站号为-1

            };

            // 502 is the standard Modbus TCP port; receive waits up to 10000 ms.
            var pipeTcpNet = new HslCommunication.Core.Pipe.PipeTcpNet("127.0.0.1",502) { ConnectTimeOut=5000, ReceiveTimeOut=10000 };
            InnerDriver.CommunicationPipe = pipeTcpNet;



            //正式读取
            OperateResult<short> read = InnerDriver.ReadInt16("0");

            if (!read.IsSuccess)
            {
                // read.Message carries the library's reason for the failure into the log.
                MyLogger.Error("Read [0] failed: " + read.Message);
                return;
            }

        }
    }
}
