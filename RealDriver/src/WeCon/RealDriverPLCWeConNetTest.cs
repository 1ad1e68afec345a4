/*
 * Builds a standalone Modbus TCP client with the WeCon LX5V address mapping, points it at a local
 * server on port 502, and checks the link by writing false to bit address mx0.0, logging the
 * outcome. Nothing here reads tags or closes the client.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using HslCommunication;
using IxbeVex;

namespace RealDriver.WeCon             
{
    public class RealDriverPLCWeConNetTest
    {
        public static void test()
        {
            // 1. 创建 ModbusTcpNet 实例（TCP 方式连接 PLC）
            var device = new ModbusTcpNet
            {
                Station = 0x01,              // PLC 站号（默认0x01）
                AddressStartWithZero = true, // 地址是否从0开始（部分PLC为0开始，需与配置一致）
                IsCheckMessageId = true,     // 开启报文ID校验（提高响应可靠性）
                IsStringReverse = false,      // 字符串高低位交换（根据PLC配置调整，如需交换设为true）
                DataFormat = HslCommunication.Core.DataFormat.CDAB           
            };

            // 如何配置Wecon LX5V Modbus写入的地址类型，读写保持寄存器: 40001,地址将从1开始
            device.RegisteredAddressMapping(ModbusMappingAddress.WeCon_Lx5v);

            // 使用同一个 ModbusTcpNet 对象
            var modbusTcpNet = device;

            // 使用 PipeTcpNet 配置通讯管道（Modbus TCP 推荐方式）
            var pipeTcpNet = new PipeTcpNet("127.0.0.1", 502)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000
            };
            // No explicit connect is made before the write below; its result is the only signal of
            // whether the link works, and on success it changes the mx0.0 bit on the PLC.
            modbusTcpNet.CommunicationPipe = pipeTcpNet;

            // 验证通信连接（核心）
            var writeResult = device.Write("mx0.0", false);
            if (writeResult.IsSuccess)
            {
                MyLogger.Info($"Write [mx0.0] success");
            }
            else
            {
                MyLogger.Error($"Write [mx0.0] failed: {writeResult.Message}");
            }
        }
    }
}
