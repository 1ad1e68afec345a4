/*
 * Writes false to mx0.0 on a Vigor PLC at station 0 and logs whether the write succeeded. The
 * serial pipe is set up as in the serial driver's BulkInit, but from a fixed port string.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Main;
using HslCommunication.ModBus;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Vigor;
using HslCommunication.Profinet.XINJE;
using IxbeVex;

namespace RealDriver.Vigor
{
    public class RealDriverPLCVigorSerialTest
    {
        public static void test()
        {

            VigorSerial vigorSerial = new VigorSerial
            {
                Station = 0x00, // PLC站号

            };
            var pipe = new PipeSerialPort();  // com口通道
            // The whole port setup comes from one dash-separated string, the same form BulkInit
            // takes from the channel's Com value.
            pipe.SerialPortInni("COM3-9600-8-N-1");
            pipe.RtsEnable = false;
            pipe.DtrEnable = false;
            pipe.SleepTime = 20;
            vigorSerial.CommunicationPipe = pipe;

            OperateResult write = vigorSerial.Write("mx0.0", false);
            if (write.IsSuccess)
            {
                MyLogger.Info("Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error("Write [mx0.0] failed: " + write.Message);
            }



        }
    }
}
