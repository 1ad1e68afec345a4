/*
 * Builds an OmronFinsNet for a CV-type PLC with CDAB word order, reversed string bytes and a TCP
 * pipe (5 s connect timeout, 10 s receive timeout), then reads one Int16 from D0 and logs either
 * the value or the library's failure message.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Omron;
using IxbeVex;

namespace RealDriver.PLCOmron;

	public class RealDriverPLCOmronFinsTcpTest
	{
		public static void test3()
		{
			OmronFinsNet omronFinsNet = new()
			{
				PlcType = OmronPlcType.CV,
				DA2 = 0x00,
				ReceiveUntilEmpty = false,
			};
			omronFinsNet.ByteTransform.DataFormat = DataFormat.CDAB;
			// Both byte-order settings are in place before ReadInt16, so the returned value is
			// decoded with them.
			omronFinsNet.ByteTransform.IsStringReverseByteWord = true;

			//自定义pipe
			var pipeTcpNet = new PipeTcpNet("192.168.10.251", 9600)
			{
				ConnectTimeOut = 5000,
				ReceiveTimeOut = 10000, //接收超时时间
			};
			omronFinsNet.CommunicationPipe = pipeTcpNet;

			OperateResult<short> read = omronFinsNet.ReadInt16("D0");
			if (read.IsSuccess)
			{
				MyLogger.Info($"Read [D100] Success, Value: {read.Content}");
			}
			else
			{
				MyLogger.Error($"Read [D100] failed: {read.Message}");
			}
		}
}
