/*
 * Polls several Modbus ASCII stations that share one serial line, using a single HslCommunication
 * ModbusAscii instance. BulkInit must run first. It binds the channel, checks the type of each
 * device and attaches a serial pipe built from the channel's Com string. Connect then opens the
 * port and Close shuts it. Each BulkReadChannel pass walks the channel's devices, loads that
 * device's station and format settings into the shared driver, and hands the device to the
 * inherited BulkReadDevice.
 */
using HslCommunication;
using HslCommunication.ModBus;
using System;
using System.Collections.Generic;
using IxbeVex;

//modbus ascii
namespace RealDriver.Modbus
{

    public class RealDriverModbusAscii : RealDriverBase
    {
        private HslCommunication.ModBus.ModbusAscii InnerDriver;
        private List<MyReadPair> AllReadList;
        private MyChannelCom myChannel;

        public static int OneBulkMaxBytes = 100;

        public override bool BulkInit(MyChannel channel)
        {
            //基本连接
            myChannel = channel as MyChannelCom;

            //HslCommunication里的ModBus驱动
            InnerDriver =new HslCommunication.ModBus.ModbusAscii();


            //MyChannel ps驱动里的结构
            //本驱动要求连接下面的设备要么是普通int register，要么是Array register
            foreach (var item in channel.DeviceList.Values)
            {
                // The explicit cast throws InvalidCastException for any device of another type, so
                // a channel with mixed device types fails here, before the serial pipe is built.
                MyDeviceModbusAscii myChannel = (MyDeviceModbusAscii)item;
            }

            var pipeSerialPort = new HslCommunication.Core.Pipe.PipeSerialPort();
            // Com is a spec string in the form used by the test, e.g. "COM3-9600-8-N-1": port,
            // baud rate, data bits, parity, stop bits.
            pipeSerialPort.SerialPortInni(myChannel.Com);
            pipeSerialPort.RtsEnable = false;
            pipeSerialPort.DtrEnable = false;
            pipeSerialPort.SleepTime = 20;
            InnerDriver.CommunicationPipe = pipeSerialPort;

            // The inherited InnerDriverBase field refers to this same driver instance.
            InnerDriverBase = InnerDriver;
            return true;
        }

        public override bool Close()
        {
            try
            {
                InnerDriver.Close();
            }
            catch (Exception e)
            {
                MyLogger.Error("ConnectClose failed-----------" + e.Message);
                return false;
            }

            return true;
        }

        public override bool Connect()
        {
            var connect = InnerDriver.Open();
            if (connect.IsSuccess)
            {
                MyLogger.Info("ConnectServer success " + myChannel.Com + "-----------");
                return true;
            }
            else
            {
                MyLogger.Error("ConnectServer failed " + myChannel.Com + "-----------");
                return false;
            }
        }

        //驱动主循环，在周期时间内扫描一遍所有在线设备
        public override bool BulkReadChannel()
        {
            foreach (var device in myChannel.DeviceList.Values)
            {

                try
                {
                    var dev = device as MyDeviceModbusAscii;
                    // All devices share one driver, so station, word order, address base and
                    // string order must be set before each device's read, or it would use the
                    // previous device's values.
                    InnerDriver.Station = dev.Station;
                    InnerDriver.DataFormat = dev.DataFormat;
                    InnerDriver.AddressStartWithZero = dev.AddressStartWithZero;
                    InnerDriver.IsStringReverse = dev.IsStringReverse;
                    BulkReadDevice(dev);
                }
                catch (Exception e)
                {
                    // A failing device is logged and skipped so the rest of the scan still runs.
                    // This includes the null from the "as" cast above. The method returns true
                    // whatever happened to individual devices.
                    MyLogger.Error("Exception: " + device.Name + "," + e.Message);
                    continue;
                }
            }

            return true;

        }



    }
}
