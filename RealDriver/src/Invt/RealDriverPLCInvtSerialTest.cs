/*
 * Manually checks the serial path. It builds a standalone ModbusRtu client with CRC and station
 * checking enabled on a fixed serial settings string, then writes false to "mx0.0" through the
 * Invt_Ts mapping and logs the result.
 */
using HslCommunication;
using HslCommunication.ModBus;
using IxbeVex;

namespace RealDriver.Invt;

public class RealDriverPLCInvtSerialTest
{
    public static void test()
    {
        var myClient = new HslCommunication.ModBus.ModbusRtu()
        {
            AddressStartWithZero = true,
            IsStringReverse = false,
            DataFormat = HslCommunication.Core.DataFormat.CDAB,
            Station = 1,
            Crc16CheckEnable = true,
            IsClearCacheBeforeRead = false,
            StationCheckMacth = true,
        };
        myClient.RegisteredAddressMapping(ModbusMappingAddress.Invt_Ts);
        var pipe = new HslCommunication.Core.Pipe.PipeSerialPort();
        pipe.SerialPortInni("COM3-9600-8-N-1");
        pipe.RtsEnable = false;
        pipe.DtrEnable = false;
        pipe.SleepTime = 20;
        myClient.CommunicationPipe = pipe;

        var writeResult = myClient.Write("mx0.0", false);
        if (writeResult.IsSuccess)
        {
            MyLogger.Info($"Write [mx0.0] success", "test");
        }
        else
        {
            MyLogger.Error($"Write [mx0.0] failed: {writeResult.Message}", "test");
        }

    }
}
