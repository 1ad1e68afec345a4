/*
 * A stand-alone sample that builds an OmronHostLinkOverTcp with all unit addressing fields at zero
 * and CDAB word order. It points the driver at a TCP pipe on the local machine, performs one Int16
 * read, and logs either the value or the library's failure message.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using IxbeVex;

namespace RealDriver.PLCOmron
{

    public class RealDrivePLCOmronHostLinkOverTcpTest
    {


        /// <summary>
        /// 通过HostLink协议的Tcp编程读取数据的操作 -- D100数据
        /// </summary>
        public static void test3()
        {
            /*实例化对象即可*/
            var omronHostLink = new HslCommunication.Profinet.Omron.OmronHostLinkOverTcp()
            {
                /*根据需要直接设置UnitNumber 、 SID 、 DA2 、 SA2 属性值。*/
                UnitNumber = 0x00,
                SID = 0x00,
                DA2 = 0x00,
                SA2 = 0x00,
            };

            /*根据需要设置数据读取的高低位和高低字*/
            omronHostLink.ByteTransform.DataFormat = HslCommunication.Core.DataFormat.CDAB;

            /*设置连接的tcp参数*/

            var ip = "127.0.0.1";

            omronHostLink.CommunicationPipe = new PipeTcpNet(ip, 2000)
            {
                ConnectTimeOut = 5000, //连接超时 单位毫秒
            };
            // The receive timeout is set after construction through the pipe property, giving
            // reads 10000 ms against the 5000 ms connect timeout.
            omronHostLink.CommunicationPipe.ReceiveTimeOut = 10000;//读取超时 单位毫秒

            var result = omronHostLink.ReadInt16("D0");
            if (result.IsSuccess)
            {
                MyLogger.Info($"Read [D100] Success, Value: {result.Content}");
            }
            else
            {
                MyLogger.Error($"Read [D100] failed: {result.Message}");
            }
        }

    }
}
