/*
 * A standalone check that builds a MegMeetSerialOverTcp driver with fixed settings, points it at a
 * local TCP port and reads D0 as a 16-bit integer, logging only a failure.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using HslCommunication.Profinet.MegMeet;
using IxbeVex;

namespace RealDriver.MegMeet
{
    public class RealDriverPLCMegMeetSerialOverTcpTest
    {
        public static void test()
        {
            MegMeetSerialOverTcp serial = new MegMeetSerialOverTcp();
            serial.AddressStartWithZero = true; //地址起始下标为0    M000 for modbus is M001
            serial.IsStringReverse = false;     //是否字符串反转
            serial.DataFormat = DataFormat.CDAB; //按照CDAB方式排序
            serial.Station = 1;  //默认站号1
            PipeTcpNet net = new PipeTcpNet("127.0.0.1", 502);
            net.ConnectTimeOut = 5000; //连接超时时间为5秒
            net.ReceiveTimeOut = 10000; //接收超时时间为10秒
            serial.CommunicationPipe = net;


            // No explicit ConnectServer call comes before this read, and a successful read
            // produces no log output.
            var read1 = serial.ReadInt16("D0");
            if (!read1.IsSuccess)
            {
                MyLogger.Error("Read [D0] failed: " + read1.Message);
            }
        }
    }
}
