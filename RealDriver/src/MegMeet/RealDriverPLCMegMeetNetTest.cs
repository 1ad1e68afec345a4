/*
 * Manual check that configures a MegMeetTcpNet client by hand (station 1, CDAB word order,
 * zero-based addresses) against a local endpoint on port 502. It writes false to the bit at mx0.0
 * and logs whether the write succeeded, adding the library's message on failure.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.MegMeet;
using IxbeVex;

namespace RealDriver.MegMeet
{
    public class RealDriverPLCMegMeetNetTest
    {
        public static void test()
        {
            MegMeetTcpNet pLCNet = new MegMeetTcpNet();
            pLCNet.AddressStartWithZero = true;
            pLCNet.IsStringReverse = false;
            pLCNet.DataFormat = DataFormat.CDAB;
            pLCNet.Station = 0X01;

            pLCNet.CommunicationPipe = new PipeTcpNet("127.0.0.1", 502)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000
            };

            OperateResult operateResult;
            operateResult = pLCNet.Write("mx0.0", false);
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
