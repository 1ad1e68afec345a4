/*
 * Runs a one-off manual read of an Int16 from a YokogawaLinkTcp client at a loopback address and
 * logs success or failure.
 */
using HslCommunication.Profinet.Yokogawa;
using HslCommunication.Core.Pipe;
using IxbeVex;

namespace RealDriver.Yokogawa
{
    public class RealDriverPLCYokogawaLinkTcpTest
    {
        public static void test3()
        {
            var dri = new YokogawaLinkTcp { CpuNumber = 1 };
            dri.CommunicationPipe = new PipeTcpNet("127.0.0.1", 12289) { ConnectTimeOut = 5000, ReceiveTimeOut = 10000 };
            var result = dri.ReadInt16("D0");
            if (result.IsSuccess)
            {
                MyLogger.Info($"Read [D100] Success, Value: {result.Content}");
            }
            else

            {
                MyLogger.Error($"Read [D100] failed: {result.Message}");
            }

        }
    }
}
