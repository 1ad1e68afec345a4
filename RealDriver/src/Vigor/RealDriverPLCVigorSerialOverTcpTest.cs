/*
 * Reads the Int16 at D0 from a Vigor PLC at station 0 through a TCP pipe to local port 5000, and
 * logs the driver's message when the read fails.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Vigor;
using IxbeVex;

namespace RealDriver.Vigor
{
    public class RealDriverPLCVigorSerialOverTcpTest
    {
        public static void test()
        {
            VigorSerialOverTcp vigorSerialOverTcp1 = new VigorSerialOverTcp
            {
                Station = 0x00,

            };
            vigorSerialOverTcp1.CommunicationPipe = new PipeTcpNet("127.0.0.1", 5000)
            {
                // 连接超时时间,避免死机请求
                ConnectTimeOut = 5000,
                // 接收数据的超时时间,避免对方死机，或是对方发送异常导致死循环
                ReceiveTimeOut = 10000,
            };
            // A successful read is neither logged nor returned; only a failure leaves a trace.
            var read = vigorSerialOverTcp1.ReadInt16("D0");
            if (read.IsSuccess)
            {
            }
            else
            {
                MyLogger.Error("Read [D0] failed: " + read.Message);
            }
        }
    }
}
