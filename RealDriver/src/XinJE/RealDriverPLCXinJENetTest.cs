using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.XINJE;
using IxbeVex;

namespace RealDriver.XinJE
{
    public class RealDriverPLCXinJENetTest
    {
        public static void test()
        {

             XinJETcpNet inovanceTCPtest = new XinJETcpNet();
            inovanceTCPtest.AddressStartWithZero = true;
            inovanceTCPtest.IsStringReverse = false;
            inovanceTCPtest.DataFormat = HslCommunication.Core.DataFormat.ABCD;
            inovanceTCPtest.Station = 1;
            inovanceTCPtest.Series = XinJESeries.XL;
            inovanceTCPtest.CommunicationPipe = new PipeTcpNet("127.0.0.1", 502)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000
            };


            // This write changes the target PLC's state, so running the check against a live
            // controller clears that bit.
            OperateResult writeResult = inovanceTCPtest.Write("mx0.0", false);
            if (writeResult.IsSuccess)
            {
                MyLogger.Info("Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error("Write [mx0.0] failed: " + writeResult.Message);
            }

        }
    }
}
