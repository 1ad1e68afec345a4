/*
 * Manual check that writes false to the address "mx0.0" through a MelsecMcUdp client aimed at a
 * loopback endpoint on port 6000 and logs the outcome, including the library's message on failure.
 */
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;


namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecMCBinaryUdpTest
    {
        public static void test()
        {
            MelsecMcUdp melsecMcUdp = new MelsecMcUdp
            {
                EnableWriteBitToWordRegister = false
            };
            melsecMcUdp.ByteTransform.IsStringReverseByteWord = false;
            // The receive timeout here is 10000 ms, twice the UDP driver's.
            melsecMcUdp.CommunicationPipe = new PipeUdpNet("127.0.0.1", 6000)
            {
                ReceiveTimeOut = 10000
            };
            var writeres = melsecMcUdp.Write("mx0.0", false);
            if (writeres.IsSuccess)
            {
                MyLogger.Info($"Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error($"Write [mx0.0] failed: {writeres.Message}");
            }

        }
    }
}
