/*
 * Manual check: builds a MelsecFxSerial client with the new-version flag on and baud-rate
 * switching off, over a serial pipe configured from one port-settings string. It writes false to
 * mx0.0 and logs either success or the failure message.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecFXSerialTest
    {
        public static void test()
        {
            var inner = new MelsecFxSerial();
            inner.IsNewVersion = true;
            inner.AutoChangeBaudRate = false;
            PipeSerialPort ps = new();
            ps.SerialPortInni("COM1-9600-7-E-1");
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
