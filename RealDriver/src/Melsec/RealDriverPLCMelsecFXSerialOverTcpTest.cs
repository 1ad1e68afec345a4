/*
 * Manual check: builds a MelsecFxSerialOverTcp client with the new-version flag on, GOT off and no
 * sleep time. It reads D0 as a 16-bit integer from a local TCP endpoint on port 5014 and logs the
 * message only on failure.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecFXSerialOverTcpTest
    {
        public static void test()
        {
            var inner = new MelsecFxSerialOverTcp();
            inner.IsNewVersion = true;
            inner.UseGOT = false;
            inner.SleepTime = 0;
            inner.CommunicationPipe = new PipeTcpNet("127.0.0.1", 5014)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000,
            };
            var af = inner.ReadInt16("D0");
            if (!af.IsSuccess)
            {
                MyLogger.Error("Read [D0] failed: " + af.Message);
            }
        }
    }


}
