/*
 * Builds a standalone Modbus RTU client for station 1 with CRC checking and the WeCon LX5V mapping
 * on COM3 at 9600 baud, then writes false to bit mx0.0 once and logs whether it worked.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using HslCommunication;
using IxbeVex;

namespace RealDriver.WeCon             
{
    public class RealDriverPLCWeConSerialTest
    {
        public static void test()
        {
            var modbusRtu = new ModbusRtu
            {
                AddressStartWithZero = true, // 地址是否从0开始（部分PLC为0开始，需与配置一致）
                IsStringReverse = false,      // 字符串高低位交换（根据PLC配置调整）
                DataFormat = HslCommunication.Core.DataFormat.CDAB,
                // 关键：添加设备站点号（根据你的PLC配置修改，比如从站号为1）
                Station = 0x01, // 若从站号为1，用0x01；若为2则用0x02

                // 开启CRC校验
                Crc16CheckEnable = true
            };
            // IsClearCacheBeforeRead and StationCheckMacth are set here but not in
            // RealDriverPLCWeConSerial, whose client keeps whatever the library defaults are.
            modbusRtu.IsClearCacheBeforeRead = false;
            modbusRtu.StationCheckMacth = true; // 开启从站号匹配校验（可选）
            // 如何配置Wecon LX5V Modbus写入的地址类型，读写保持寄存器: 40001,地址将从1开始
            modbusRtu.RegisteredAddressMapping(ModbusMappingAddress.WeCon_Lx5v);

            // 创建串口通讯管道
            var pipeSerial = new PipeSerialPort();
            pipeSerial.SerialPortInni("COM3-9600-8-N-1");
            pipeSerial.RtsEnable = false; //控制是否使用请求以进行握手。有些设备如Rtu模块会使用Rts进行控制，此时必须设置为True。
            pipeSerial.DtrEnable = false; //控制是否使用dtr。有些设备如Rtu模块会使用Dtr进行控制，此时必须设置为True。
            pipeSerial.SleepTime = 20;   //频繁读写会导致串口工作不正常，增加此项解决
            modbusRtu.CommunicationPipe = pipeSerial;

            // 验证通信连接（核心）
            var writeResult = modbusRtu.Write("mx0.0", false);
            if (writeResult.IsSuccess)
            {
                MyLogger.Info($"Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error($"Write [mx0.0] failed: {writeResult.Message}");
            }
        }
    }
}
