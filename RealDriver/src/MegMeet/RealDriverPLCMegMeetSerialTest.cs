/*
 * A standalone check that configures a MegMeetSerial driver with the same settings as the TCP
 * test, attaches it to a COM1 serial pipe and writes false to mx0.0, logging success or failure.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using HslCommunication.Profinet.MegMeet;
using IxbeVex;

namespace RealDriver.MegMeet
{
    public class RealDriverPLCMegMeetSerialTest
    {
        public static void test()
        {
            MegMeetSerial serial = new MegMeetSerial();
            serial.AddressStartWithZero = true; //地址起始下标为0，M000
            serial.IsStringReverse = false;     //是否字符串反转
            serial.DataFormat = DataFormat.CDAB; //按照CDAB方式排序
            serial.Station = 1;  //默认站号1

            //连接PLC
            PipeSerialPort pipeSerialPort = new PipeSerialPort();
            pipeSerialPort.SerialPortInni("COM1-9600-8-N-1");  //com1   波特率  位数  校验  停止位
            pipeSerialPort.RtsEnable = false;
            pipeSerialPort.DtrEnable = false;
            pipeSerialPort.SleepTime = 20;
            serial.CommunicationPipe = pipeSerialPort;



            // The write goes straight to the serial pipe with no explicit open call. The logged
            // result, which includes the driver's message on failure, is the only output.
            var write1 = serial.Write("mx0.0", false);
            if (write1.IsSuccess)
            {
                MyLogger.Info("Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error("Write [mx0.0] failed: " + write1.Message);
            }
        }
    }
}
