/*
 * Manual check: builds a MelsecA3CNetOverTcp client for station 0 with sum check on and format 1,
 * points it at a local TCP endpoint on port 6000, reads D0 as a 16-bit integer, and logs the
 * library's message only when the read fails.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecA3CSerialOverTcpTest
    {
        public static void test()
        {
            var inner = new MelsecA3CNetOverTcp();
            inner.Station = 0x00;
            inner.EnableWriteBitToWordRegister = false;
            inner.SumCheck = true;
            inner.Format = 1;
            inner.CommunicationPipe = new PipeTcpNet("127.0.0.1", 6000)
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
