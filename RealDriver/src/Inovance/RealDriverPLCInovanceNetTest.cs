/*
 * Writes false to the bit address "mx0.0" on an AM-series PLC with CDAB word order through a fixed
 * host and port, and logs whether the write succeeded.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Inovance;
using IxbeVex;

namespace RealDriver.Inovance;
public class RealDriverPLCInovanceNetTest
{
    public static void test()
    {
        InovanceTcpNet driver = new InovanceTcpNet();

        driver.Station = 1;
        driver.AddressStartWithZero = true;
        driver.IsStringReverse = false;
        driver.Series = InovanceSeries.AM;
        driver.DataFormat = DataFormat.CDAB;
        PipeTcpNet pipe = new PipeTcpNet("192.168.1.186", 502);
        pipe.ConnectTimeOut = 5000;
        // The receive timeout here is 10000 ms, double the value the Ethernet driver uses.
        pipe.ReceiveTimeOut = 10000;
        driver.CommunicationPipe = pipe;
        // No explicit ConnectServer call precedes the write; the outcome is reported only through
        // IsSuccess and Message.
        OperateResult result = driver.Write("mx0.0", false);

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
