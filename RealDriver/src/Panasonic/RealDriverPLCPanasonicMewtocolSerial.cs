/*
 * Polls several Panasonic PLC devices that share one serial port through a single
 * PanasonicMewtocol driver, switching the driver's Station before each device is read. BulkInit
 * builds the driver and serial pipe and exposes the driver as InnerDriverBase. Connect opens the
 * port, BulkReadChannel reads each device in turn, and Close shuts the port.
 */
using System;
using System.Collections.Generic;
using HslCommunication.Profinet.Panasonic;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using HslCommunication.Core.Pipe;
using HslCommunication.Core;

namespace RealDriver.Panasonic
{
    public class RealDriverPLCPanasonicMewtocolSerial : RealDriverBase
    {
        PanasonicMewtocol InnerDriver;
        List<MyReadPair> AllReadList;

        public static int OneBulkMaxBytes = 100;

        MyChannelCom myChannel;
        public override bool BulkInit(MyChannel channel)
        {
            myChannel = channel as MyChannelCom;
            // The driver starts with station 0xEE, but the loop below overwrites it with each
            // device's Station and leaves the last device's value. The hard cast throws
            // InvalidCastException for a device of any other type.
            InnerDriver = new PanasonicMewtocol(0xEE);
            foreach (MyDevice device in channel.DeviceList.Values)
            {
                MyDevicePLCPanasonicMewtocolSerial myDevice = (MyDevicePLCPanasonicMewtocolSerial)device;
                InnerDriver.Station = myDevice.Station;
            }
            PipeSerialPort pipeSerialPort = new PipeSerialPort();
            pipeSerialPort.SerialPortInni(myChannel.Com);

            pipeSerialPort.RtsEnable = false;
            pipeSerialPort.DtrEnable = false;
            pipeSerialPort.SleepTime = 20;

            InnerDriver.CommunicationPipe = pipeSerialPort;
            this.InnerDriverBase = InnerDriver;
            return true;
        }
        public override bool BulkReadChannel()
        {
            foreach (MyDevice device in myChannel.DeviceList.Values)
            {
                try
                {
                    MyDevicePLCPanasonicMewtocolSerial myDevicePLCPanasonicMC3EBinaryTcp = device as MyDevicePLCPanasonicMewtocolSerial;

                    // Station must be set before each device's read because all devices share one
                    // driver and one port. Any exception, such as one from a null as-cast result,
                    // is logged and the loop moves on, so the method returns true even if every
                    // device fails.
                    InnerDriver.Station = myDevicePLCPanasonicMC3EBinaryTcp.Station;
                    BulkReadDevice(device);
                }
                catch (Exception ex)
                {
                    MyLogger.Error($"Exception: {device.Name}," + ex.Message);
                }
            }
            return true;
        }
        public override bool Close()
        {
            try
            {
                InnerDriver.Close();
            }
            catch (Exception ex)
            {
                MyLogger.Error($"ConnectClose failed-----------{ex.Message}");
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
