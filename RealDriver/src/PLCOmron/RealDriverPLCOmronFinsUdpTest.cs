/*
 * Builds an OmronFinsUdp for a CV-type PLC with CDAB word order and reversed string bytes, sends
 * it through a UDP pipe with a 10 s receive timeout, then reads one Int16 from D100 and logs
 * either the value or the library's failure message.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Omron;
using IxbeVex;

namespace RealDriver.PLCOmron;

	public class RealDriverPLCOmronFinsUdpTest
	{
		public static void test()
		{
			OmronFinsUdp omronFinsNet = new OmronFinsUdp();
			//自定义pipe
			var pipeTcpNet = new PipeUdpNet("127.0.0.1", 9600)
			{
				ReceiveTimeOut = 10000, //接收超时时间
			};
			omronFinsNet.CommunicationPipe = pipeTcpNet;

			// The FINS header values and byte order are set after the pipe is attached but before
			// ReadInt16, which is the first call that talks to the PLC.
			omronFinsNet.PlcType = OmronPlcType.CV;
			omronFinsNet.SA1 = 0x01;
			omronFinsNet.GCT = 0x02;
			omronFinsNet.DA1 = 0x00;
			omronFinsNet.SID = 0x00;

			omronFinsNet.ByteTransform.DataFormat = DataFormat.CDAB;
			omronFinsNet.ByteTransform.IsStringReverseByteWord = true;

			OperateResult<short> read = omronFinsNet.ReadInt16("D100");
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
