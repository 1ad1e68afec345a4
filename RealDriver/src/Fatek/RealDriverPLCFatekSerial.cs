using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Fatek;
using IxbeVex;

namespace RealDriver.Fatek
{
    /// <summary>
    /// Serial driver with one port per channel. Every device on the channel shares this single
    /// FatekProgramSerial and its pipe; only the station number changes between devices.
    /// </summary>
    public class RealDriverPLCFatekSerial : RealDriverBase
    {
        FatekProgramSerial InnerDriver;
        MyChannelCom myChannel;

        public override bool BulkInit(MyChannel channel)
        {
            // The channel must be a MyChannelCom. With any other type, myChannel is null and the
            // next use of myChannel.Com throws.
            myChannel = channel as MyChannelCom;

            InnerDriver = new FatekProgramSerial();
            var pipe = new PipeSerialPort();
            // The port name and line settings all come from the one myChannel.Com string.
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
                    var myDevice = device as MyDevicePLCFatekSerial;
                    // One driver serves every station on the bus, so the station is set just
                    // before each device is read.
                    InnerDriver.Station = myDevice.Station;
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
                // The result of Close is not inspected; only an exception makes this return false.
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
