/*
 * Builds a standalone MelsecA1EAsciiNet client on a local TCP pipe, writes false to one bit
 * address, and logs whether the write succeeded.
 */
using HslCommunication.Core;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication;
using IxbeVex;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecA1EAsciiTcpTest
    {
        public static  void test()
        {
            MelsecA1EAsciiNet melsecA1EAsciiNet=new MelsecA1EAsciiNet();
            // The receive timeout here is 10000, twice the 5000 the driver class uses.
            melsecA1EAsciiNet.CommunicationPipe = new PipeTcpNet("127.0.0.1", 6000) { ConnectTimeOut = 5000, ReceiveTimeOut = 10000 };
            OperateResult write = melsecA1EAsciiNet.Write("mx0.0", false);
            if (write.IsSuccess)
            {
                MyLogger.Info("Write [mx0.0] success");
            }
            else
            {
                // The library's Message is appended so the log shows why the write failed.
                MyLogger.Error("Write [mx0.0] failed: " + write.Message);
            }



        }



    }
}
