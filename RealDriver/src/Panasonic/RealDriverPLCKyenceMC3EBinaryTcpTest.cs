/*
 * Writes false to PLC address mx0.0 through a PanasonicMcNet driver over a TCP pipe to the local
 * machine on port 5000. The pipe has a 5000 ms connect timeout and a 10000 ms receive timeout, and
 * the method then logs either success or the library's failure message.
 */
using HslCommunication.Profinet.Panasonic;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using HslCommunication.Core.Pipe;
using HslCommunication.Core;

namespace RealDriver.Panasonic
{
    public class RealDriverPLCKyenceMC3EBinaryTcpTest
    {
        public static void test()
        {
            PanasonicMcNet panasonicMcNet = new PanasonicMcNet();
            panasonicMcNet.CommunicationPipe = new HslCommunication.Core.Pipe.PipeTcpNet("127.0.0.1", 5000) { ConnectTimeOut = 5000 };
            panasonicMcNet.CommunicationPipe.ReceiveTimeOut = 10000;
            HslCommunication.OperateResult result = panasonicMcNet.Write("mx0.0", false);
            if (result.IsSuccess)
            {
                MyLogger.Info("Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error("Write [mx0.0] failed: " + result.Message);
            }
        }
    }
}
