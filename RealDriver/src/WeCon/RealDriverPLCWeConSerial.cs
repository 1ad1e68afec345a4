/*
 * Reads several WeCon PLCs that share one serial line over Modbus RTU. BulkInit builds a single
 * ModbusRtu client on the channel's COM port and publishes it through InnerDriverBase;
 * BulkReadChannel then, device by device, loads that device's station and byte-order settings into
 * the shared client and hands the device to the base class's BulkReadDevice. Connect and Close
 * open and shut the port.
 */
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using IxbeVex;

namespace RealDriver.WeCon
{
    /// <summary>
    /// wecon的modbus rtu通讯
    /// </summary>
    public class RealDriverPLCWeConSerial : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// 内部驱动
        /// </summary>   
        private HslCommunication.ModBus.ModbusRtu InnerDriver = null!;

        /// <summary>
        /// 所有读取地址
        /// </summary>
        private List<MyReadPair> AllReadList = [];

        private MyChannelCom myChannel = null!;
        /// <summary>
        /// 批量初始化
        /// </summary>
        /// <param name="channel"></param>
        /// <returns></returns>
        public override bool BulkInit(MyChannel channel)
        {
            // The channel must be a MyChannelCom; otherwise myChannel is null and the port setup
            // below throws.
            myChannel = channel as MyChannelCom;
            InnerDriver = new HslCommunication.ModBus.ModbusRtu();
            //设置读写保持寄存器，内部使用者不要改变
            InnerDriver.RegisteredAddressMapping(ModbusMappingAddress.WeCon_Lx5v);
            //使用HSL内部类，也可以直接使用其他通信类的，比如西门子
            PipeSerialPort pipeSerialPort = new PipeSerialPort();
            pipeSerialPort.SerialPortInni(myChannel.Com);
            pipeSerialPort.RtsEnable = false; //控制是否使用请求以进行握手。有些设备如Rtu模块会使用Rts进行控制，此时必须设置为True。
            pipeSerialPort.DtrEnable = false; //控制是否使用dtr。有些设备如Rtu模块会使用Dtr进行控制，此时必须设置为True。
            pipeSerialPort.SleepTime = 20;   //频繁读写会导致串口工作不正常，增加此项解决
            InnerDriver.CommunicationPipe = pipeSerialPort;

            //把内层通讯设置对象赋值给上次的对象地址
            InnerDriverBase = InnerDriver;
            return true;
        }

        /// <summary>
        /// 批量读取
        /// </summary>
        /// <returns></returns>
        public override bool BulkReadChannel()
        {
            foreach (MyDevice device in myChannel.DeviceList.Values)
            {
                try
                {
                    // A device of another type makes device_1 null; the next line then throws, and
                    // the catch logs it and moves on to the next device.
                    MyDevicePLCWeConSerial device_1 = device as MyDevicePLCWeConSerial;
                    // The client is shared, so these four settings must be reloaded before each
                    // device's read; without them requests would go out with the previous device's
                    // station number and byte order.
                    InnerDriver.DataFormat = device_1.DataFormat;
                    InnerDriver.Station = device_1.Station;
                    InnerDriver.AddressStartWithZero = device_1.AddressStartWithZero;
                    InnerDriver.IsStringReverse = device_1.IsStringReverse;
                    BulkReadDevice(device);
                }
                catch (Exception ex)
                {
                    MyLogger.Error($"Exception: {device.Name},{ex.Message}");
                }
            }
            // Returns true even when every device failed, so this result says nothing about device
            // status.
            return true;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public override bool Close()
        {
            try
            {
                InnerDriver.Close();
            }
            catch (Exception ex)
            {
                MyLogger.Error("ConnectClose failed-----------" + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// 连接
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // Open acts on the single shared port, so it covers every device on the channel at
            // once.
            var ret = InnerDriver.Open();
            if (ret.IsSuccess)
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
