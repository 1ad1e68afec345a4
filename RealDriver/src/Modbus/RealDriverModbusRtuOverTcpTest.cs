using HslCommunication;
using HslCommunication.Core.Net;
using HslCommunication.ModBus;

using IxbeVex;

namespace RealDriver.Modbus
{
    public class RealDriverModbusRtuOverTcpTest
    {
        /// <summary>
        /// CDAB word order puts an Int32 of 0x12345678 in registers as 0x5678 then 0x1234;
        /// AddressStartWithZero makes "0" the first register.
        /// </summary>
        public static void test()
        {
            //定义初始化//定义初始化

            HslCommunication.ModBus.ModbusRtuOverTcp InnerDriver = new HslCommunication.ModBus.ModbusRtuOverTcp()
            {
                AddressStartWithZero = true,
                IsStringReverse = false,
                DataFormat = HslCommunication.Core.DataFormat.CDAB,
                Station = 1,
                StationCheckMacth = true,
                BroadcastStation = -1//广播站号为-1

            };

            // Port 502 is the standard Modbus TCP port; receive waits up to 10000 ms.
            var pipeTcpNet = new HslCommunication.Core.Pipe.PipeTcpNet("127.0.0.1", 502) { ConnectTimeOut = 5000, ReceiveTimeOut = 10000 };
            InnerDriver.CommunicationPipe = pipeTcpNet;



            //正式读取
            OperateResult<short> read = InnerDriver.ReadInt16("0");

            if (!read.IsSuccess)
            {
                // The library's failure text is appended so the log shows why the read failed.
                MyLogger.Error("Read [0] failed: " + read.Message);
                return;
            }

        }

    }
}
