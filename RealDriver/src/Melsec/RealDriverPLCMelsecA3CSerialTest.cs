/*
 * Manual check: sets up a MelsecA3CNet client with station 0, sum check on and format 1, over a
 * serial pipe configured from one port-settings string. It then writes false to mx0.0 and logs
 * either success or the failure message.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecA3CSerialTest
    {
        public static void test()
        {
            var inner = new MelsecA3CNet();
            inner.Station = 0x00;
            inner.EnableWriteBitToWordRegister = false;
            inner.SumCheck = true;
            inner.Format = 1;
            PipeSerialPort ps = new();
            ps.SerialPortInni("COM2-9600-8-N-1");
            ps.RtsEnable = false;
            ps.DtrEnable = false;
            ps.SleepTime = 20;
            inner.CommunicationPipe = ps;
            var operateResult = inner.Write("mx0.0", false);
            if (operateResult.IsSuccess)
            {
                MyLogger.Info("Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error("Write [mx0.0] failed: " + operateResult.Message);
            }
        }
    }


}
