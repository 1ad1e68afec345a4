using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Inovance;
using HslCommunication.Profinet.Keyence;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Panasonic;
using HslCommunication.Profinet.Siemens;
using IxbeVex;
using System;

namespace RealDriver.Keyence
{
    /// <summary>
    /// Manual check that opens a fresh client rather than using a configured device.
    /// </summary>
    public class RealDriverPLCKeyenceNanoAsciiSerialOverTcpTest
    {
        public static void test()
        {
            var iJKSJ = new KeyenceNanoSerialOverTcp()
            {
                UseStation = false,
                Station = 0
            };

            // Timeouts are in milliseconds, so connecting may take up to 5 seconds.
            iJKSJ.CommunicationPipe = new PipeTcpNet("127.0.0.1", 8501)
            {
                ConnectTimeOut = 5000,
            };
            // A reply may take up to 10 seconds, twice the connect limit.
            iJKSJ.CommunicationPipe.ReceiveTimeOut = 10000;


            OperateResult<Int16> readResult = iJKSJ.ReadInt16("DM0");
            // A successful read is neither logged nor used; only a failure is reported.
            if (readResult.IsSuccess == false)
            {
                MyLogger.Error("Read [DM0] failed: " + readResult.Message);
            }
        }
    }
}
