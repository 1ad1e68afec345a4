/*
 * A stand-alone sample that sets up an OmronHostLink on a serial pipe the same way the serial
 * driver's BulkInit does, but with zeroed unit addressing, CDAB word order and a fixed port
 * settings string. It then writes false to a single bit address and logs the outcome.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using IxbeVex;

namespace RealDriver.PLCOmron
{

    public class RealDrivePLCOmronHostLinkTest
    {
        /// <summary>
        /// 通过HostLink协议的串口编程访问读取数据和写入数据 -- 写入变量 mx0.0 线圈
        /// </summary>
        public static void test()
        {
            /*实例化对象即可*/
            var omronHostLink = new HslCommunication.Profinet.Omron.OmronHostLink()
            {
                /*根据需要直接设置UnitNumber 、 SID 、 DA2 、 SA2 属性值。*/
                UnitNumber = 0x00,
                SID = 0x00,
                DA2 = 0x00,
                SA2 = 0x00,
            };

            /*根据需要设置数据读取的高低位和高低字*/
            omronHostLink.ByteTransform.DataFormat = HslCommunication.Core.DataFormat.CDAB; //如果时欧姆龙的PLC,这一句可以不添加

            /*根据自己所属的串口，设置串口号，波特率等参数*/

            var pipe = new PipeSerialPort();
            // Port, baud rate and framing are all packed into this one string, passed to the same
            // call the serial driver makes with the channel's Com value.
            pipe.SerialPortInni("COM4-9600-7-E-1");
            pipe.RtsEnable = false;//client发送数据的时候，监控RTS标记
            pipe.DtrEnable = false;
            pipe.SleepTime = 20; //发送后暂停时间
            omronHostLink.CommunicationPipe = pipe;

            // Writing false clears the bit; a failure is logged with the library's message and is
            // not retried.
            var result = omronHostLink.Write("mx0.0", false);
            if (result.IsSuccess)
            {
                MyLogger.Info($"Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error($"Write [mx0.0] failed: {result.Message}");
            }
        }
    }
}
