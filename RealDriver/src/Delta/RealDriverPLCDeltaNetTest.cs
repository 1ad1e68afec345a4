using System.Collections.Concurrent;
using IxbeVex;


using HslCommunication;
using HslCommunication.ModBus;
using HslCommunication.Profinet.Delta;
using HslCommunication.Core.Pipe;

namespace RealDriver.Delta
{
    public class RealDriverPLCDeltaNetTest
    {
		/// <summary>
		/// Writes false to one bit on a local endpoint at port 502 as station 1, then logs the
		/// outcome. Nothing is read back.
		/// </summary>
		public static void test()
		{
            var client = new DeltaTcpNet();
            client.Station = 0x01;
            client.Series = DeltaSeries.Dvp;
			var pipeTcpNet = new PipeTcpNet("127.0.0.1", 502)
			{
				ConnectTimeOut = 5000
			};
			pipeTcpNet.ReceiveTimeOut = 10000;
			client.CommunicationPipe = pipeTcpNet;

			var result = client.Write("mx0.0", false);
			if (result.IsSuccess)
			{
				MyLogger.Info($"Write [mx0.0] success");
			}
			else
			{
				MyLogger.Error("Write [mx0.0] failed: " + result.Message);

			}

		}

	}
}
