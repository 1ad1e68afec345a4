/*
 * Standalone check: builds a ModbusAscii driver for station 1, attaches the fixed serial port COM3
 * at 9600 baud, 8 data bits, no parity, 1 stop bit, and reads one 16-bit register at address "0".
 * Only a failure is logged, with the library's message; the value read is discarded.
 */
using HslCommunication;
using HslCommunication.ModBus;

using IxbeVex;

namespace RealDriver.Modbus
{   
    public class RealDriverModbusAsciiTest
    {
        /// <summary>
        /// CDAB word order means an Int32 of 0x12345678 is read as registers 0x5678 then 0x1234;
        /// AddressStartWithZero makes "0" the first register.
        /// </summary>
        public static void test()
        {
            //定义初始化

            HslCommunication.ModBus.ModbusAscii InnerDriver = new HslCommunication.ModBus.ModbusAscii()
            {
                AddressStartWithZero = true,
                IsStringReverse = false,
                DataFormat = HslCommunication.Core.DataFormat.CDAB,
                Station = 1,
                StationCheckMacth = true,
                BroadcastStation = -1//广播站号为-1

            };

            var pipeSerialPort = new HslCommunication.Core.Pipe.PipeSerialPort();
            pipeSerialPort.SerialPortInni("COM3-9600-8-N-1");
            // RTS and DTR are held off and SleepTime is 20, the same pipe settings the channel
            // driver uses.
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
