/*
 * Reads every device on one serial channel through a single shared ModbusRtu client. BulkInit
 * binds the client to the channel's serial port. BulkReadChannel then walks the channel's devices,
 * reapplies each device's station, byte order and addressing settings to the shared client, and
 * hands it to BulkReadDevice. Because those settings are overwritten per device, every device must
 * go through that reapply step before its read.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using IxbeVex;

namespace RealDriver.Invt;

public class RealDriverPLCInvtSerial : RealDriverBase
{
    public static int OneBulkMaxBytes = 100;
    private ModbusRtu InnerDriver;
    private List<MyReadPair> AllReadList;
    private MyChannelCom myChannel;


    public override bool BulkInit(MyChannel channel)
    {
        myChannel = channel as MyChannelCom;
        InnerDriver = new ModbusRtu();
        var pipe = new PipeSerialPort();
        pipe.SerialPortInni(myChannel.Com);
        pipe.RtsEnable = false;
        pipe.DtrEnable = false;
        // A 20 ms sleep is set on the pipe.
        pipe.SleepTime = 20;
        InnerDriver.CommunicationPipe = pipe;

        InnerDriverBase = InnerDriver;
        return true;
    }
    /// <summary>
    /// An exception from one device is logged with its name and the loop continues with the next
    /// device. The method returns true whatever the per-device outcomes.
    /// </summary>
    public override bool BulkReadChannel()
    {
        foreach (var device in myChannel.DeviceList.Values)
        {
            try
            {
                var myDevice = device as MyDevicePLCInvtSerial;
                //Apply device propties to driveroo
                InnerDriver.DataFormat = myDevice.DataFormat;
                InnerDriver.Station = myDevice.Station;
                InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
                InnerDriver.IsStringReverse = myDevice.IsStringReverse;
                // The mapping is registered again for each device, together with that device's
                // other settings.
                InnerDriver.RegisteredAddressMapping(ModbusMappingAddress.Invt_Ts);
                BulkReadDevice(myDevice);
            }
            catch (Exception e)
            {
                MyLogger.Error($"Exception: {device.Name}," + e.Message, "BulkReadChannel");
            }
        }

        return true;
    }

    /// <summary>
    /// Any exception from closing the port is caught and logged, and reported as false.
    /// </summary>
    public override bool Close()
    {
        try
        {
            InnerDriver.Close();
        }
        catch (Exception e)
        {
            MyLogger.Error($"ConnectClose failed-----------" + e.Message, "Close");
            return false;
        }
        return true;
    }
    /// <summary>
    /// Opens the serial port; failure is logged with the port setting and returned as false.
    /// </summary>
    public override bool Connect()
    {
        var _result = InnerDriver.Open();
        if (_result.IsSuccess)
        {
            MyLogger.Info($"ConnectServer success {myChannel.Com}-----------");
            return true;
        }
        else
        {
            MyLogger.Error($"ConnectServer failed {myChannel.Com}-----------");
            return false;
        }
    }
}
