/*
 * Manual check that builds a MelsecMcNet client for a loopback endpoint on port 6000 and writes
 * false to the address "mx0.0", logging success or the library's failure message. It shares no
 * state with the driver classes.
 */
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;


namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecMCBinaryTcpTest
    {
        public static void test()
        {
            MelsecMcNet melsecMcNet = new MelsecMcNet
            {
                NetworkNumber = 0,
                NetworkStationNumber = 0,
                TargetIOStation = 0x3ff,
                EnableWriteBitToWordRegister = false
            };
            melsecMcNet.ByteTransform.IsStringReverseByteWord = false;
            // The receive timeout is 10000 ms, twice the driver's, and no persistent-connection
            // flag is set.
            melsecMcNet.CommunicationPipe = new PipeTcpNet("127.0.0.1", 6000)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000,
            };
            var writeres = melsecMcNet.Write("mx0.0", false);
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
