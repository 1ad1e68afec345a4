/*
 * Manual check that builds a Memobus TCP client for CPU numbers 1 and 2, points it at loopback
 * port 9999 and logs the outcome of one 16-bit register read.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.YASKAWA;
using IxbeVex;

namespace RealDriver.Yaskawa;

public class RealDriverPLCYaskawaMemobusTcpTest
{
    public static void test3()
    {
        var plc = new MemobusTcpNet //这两个是实际能连上plc的编号,不是表示实际的tcp地址,抓报文可以看到,另maintenance 也是这么配置的,20秒后超时断连,是自己测试端的问题
        {
            CpuFrom = 1,
            CpuTo = 2
        };
        // CDAB sets the byte and word order the client uses for values that span registers.
        plc.ByteTransform.DataFormat = HslCommunication.Core.DataFormat.CDAB;

        // 设置通信管道为网络通信，IP地址为 127.0.0.1，端口号为 9999
        plc.CommunicationPipe = new PipeTcpNet("127.0.0.1", 9999)
        {
            ConnectTimeOut = 5000
        };

        // Set after the pipe is assigned so that it applies to that pipe; 10000 ms is twice the
        // 5000 ms used by the driver.
        plc.CommunicationPipe.ReceiveTimeOut = 10000;
        //发送数据等待的超时时间，以及接收数据的超时时间，主要是readstring会用到,交个用户去设置


        // 尝试读取 PLC 中的一个整数值
        var readResult = plc.ReadInt16("D0");
        if (readResult.IsSuccess)
            MyLogger.Info("Read [D100] Success, Value: " + readResult.Content);
        else
            MyLogger.Error("Read [D100] failed: " + readResult.Message);
    }
}
