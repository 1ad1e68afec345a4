using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.XINJE;
using IxbeVex;

namespace RealDriver.Inovance
{
    public class RealDriverPLCXinJESerialOverTcpTest
    {
        public static void test()
        {

            XinJESerialOverTcp inovanceTCPtest = new XinJESerialOverTcp();

            inovanceTCPtest.AddressStartWithZero = true;
            inovanceTCPtest.IsStringReverse = false;
            inovanceTCPtest.Series = XinJESeries.XL;
            inovanceTCPtest.DataFormat = HslCommunication.Core.DataFormat.ABCD;
            inovanceTCPtest.Station = 1;
            // The receive timeout here is 10000, twice the driver's 5000.
            inovanceTCPtest.CommunicationPipe = new PipeTcpNet("127.0.0.1", 502)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000
            };


            OperateResult<Int16> rResult;

            rResult = inovanceTCPtest.ReadInt16("D0");
            if (!rResult.IsSuccess)
            {
                MyLogger.Error("Read [D0] failed: " + rResult.Message);
                return;
            }

        }
    }
}
