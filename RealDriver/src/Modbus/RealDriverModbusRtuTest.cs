/*
 * Standalone check: builds a ModbusRtu driver for station 1 with CRC16 checking on, attaches COM1
 * at 9600 baud, 8 data bits, no parity, 1 stop bit, and reads one 16-bit register at address "0".
 * Only a failed read is logged, with its message; the value is discarded.
 */
using HslCommunication;
using HslCommunication.ModBus;

using IxbeVex;

namespace RealDriver.Modbus
{
    public class RealDriverModbusRtuTest
    {
        /// <summary>
        /// CDAB word order reads an Int32 of 0x12345678 as registers 0x5678 then 0x1234;
        /// IsClearCacheBeforeRead is false, so pending bytes are not cleared before a request.
        /// </summary>
        public static void test()
        {
            //定义初始化

            HslCommunication.ModBus.ModbusRtu InnerDriver = new HslCommunication.ModBus.ModbusRtu()
            {
                AddressStartWithZero = true,
                IsStringReverse = false,
                DataFormat = HslCommunication.Core.DataFormat.CDAB,
                Station = 1,
                Crc16CheckEnable = true,
                IsClearCacheBeforeRead = false,
                StationCheckMacth = true,
                BroadcastStation = -1//广播站号为-1

            };

            var pipeSerialPort = new HslCommunication.Core.Pipe.PipeSerialPort();
            pipeSerialPort.SerialPortInni("COM1-9600-8-N-1");
            // RTS and DTR off and SleepTime 20 match the pipe settings in the channel driver.
            pipeSerialPort.RtsEnable = false;
            pipeSerialPort.DtrEnable = false;
            pipeSerialPort.SleepTime = 20;
            InnerDriver.CommunicationPipe = pipeSerialPort;


            //正式读取
            OperateResult<short> read = InnerDriver.ReadInt16("0");

            if (!read.IsSuccess)
            {
                MyLogger.Error("Read [0] failed: " + read.Message);
                return;
            }

        }
    }
}
