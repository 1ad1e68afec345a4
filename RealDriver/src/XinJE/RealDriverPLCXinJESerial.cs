/*
 * Serves a serial channel of XinJE PLCs through one shared XinJESerial driver. BulkInit takes a
 * COM channel, puts the driver on a serial-port pipe and hands it to the base class as
 * InnerDriverBase. BulkReadChannel walks the channel's devices one at a time and loads each
 * device's format, station, string order and series into the shared driver before the base class
 * reads that device's tags. BulkInit must run before Connect, Close or BulkReadChannel, because
 * all three use the driver and channel it sets.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.XINJE;
using IxbeVex;

namespace RealDriver.XinJE
{
    public class RealDriverPLCXinJESerial : RealDriverBase
    {
        XinJESerial InnerDriver;
        MyChannelCom myChannel;

        public override bool BulkInit(MyChannel channel)
        {
            // Any other channel type gives null here, and reading myChannel.Com below throws.
            myChannel = channel as MyChannelCom;

            InnerDriver = new XinJESerial();
            var pipe = new PipeSerialPort();
            pipe.SerialPortInni(myChannel.Com);
            pipe.RtsEnable = false;
            pipe.DtrEnable = false;
            pipe.SleepTime = 20;
            InnerDriver.CommunicationPipe = pipe;
            InnerDriverBase = InnerDriver;

            return true;
        }

        /// <summary>
        /// A failing device is only logged and the loop moves on to the next one, so this always
        /// returns true.
        /// </summary>
        public override bool BulkReadChannel()
        {
            foreach (var device in myChannel.DeviceList.Values)
            {
                try
                {
                    // A device of another type gives null here; the exception is caught below.
                    var myDevice = device as MyDevicePLCXinJESerial;
                    InnerDriver.DataFormat = myDevice.DataFormat;
                    InnerDriver.Station = myDevice.Station;
                    // Tag addresses are taken as zero-based, as in the other XinJE drivers.
                    InnerDriver.AddressStartWithZero = true;
                    InnerDriver.IsStringReverse = myDevice.IsStringReverse;
                    InnerDriver.Series = myDevice.PlcType;
                    // InnerDriverBase is this same driver, so the base read uses the settings just
                    // loaded; they stay in place until the next device overwrites them.
                    BulkReadDevice(myDevice);
                }
                catch (Exception ex)
                {
                    MyLogger.Error($"Exception: {device.Name},{ex.Message}");
                }
            }
            return true;
        }

        public override bool Close()
        {
            try
            {
                // Failure shows up here only as an exception, which is logged and turned into
                // false.
                InnerDriver.Close();
            }
            catch (Exception ex)
            {
                MyLogger.Error("ConnectClose failed-----------" + ex.Message);
                return false;
            }
            return true;
        }

        public override bool Connect()
        {
            if (InnerDriver.Open().IsSuccess)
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
}
