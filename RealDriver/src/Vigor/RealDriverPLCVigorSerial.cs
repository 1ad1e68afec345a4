/*
 * Polls the PLC devices sharing one serial channel through a single VigorSerial driver. BulkInit
 * must run first, building the driver and its serial pipe from the channel's port string. Connect
 * and Close then open and close that pipe. BulkReadChannel walks the channel's devices and
 * switches the driver's station before each one is read.
 */
using HslCommunication.Core.Device;
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Main;
using HslCommunication.ModBus;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Vigor;
using HslCommunication.Profinet.XINJE;
using HslCommunication.Reflection;
using IxbeVex;
using System;
using System.Collections.Generic;

namespace RealDriver.Vigor
{
    public class RealDriverPLCVigorSerial : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;
        VigorSerial InnerDriver;
        List<MyReadPair> AllReadList;
        MyChannelCom myChannel;

        public override bool BulkInit(MyChannel channel)
        {
            // BulkInit assumes a MyChannelCom; any other channel type leaves myChannel null, and
            // reading its Com a few lines below then throws.
            myChannel = channel as MyChannelCom;

            InnerDriver = new VigorSerial();
            var pipe = new PipeSerialPort();
            pipe.SerialPortInni(myChannel.Com);
            pipe.RtsEnable = false;
            pipe.DtrEnable = false;
            pipe.SleepTime = 20;
            InnerDriver.CommunicationPipe = pipe;
            // The same driver instance is exposed through InnerDriverBase as well as through the
            // typed InnerDriver field.
            InnerDriverBase = InnerDriver;

            return true;
        }

        public override bool BulkReadChannel()
        {

            foreach (var device in myChannel.DeviceList.Values)
            {
                try
                {
                    var myDevice = device as MyDevicePLCVigorSerial;
                    // All devices share one driver, so the station number must be set before each
                    // device's read; otherwise requests go to whichever station was read last.
                    InnerDriver.Station = myDevice.Station;
                    this.BulkReadDevice(myDevice);
                }
                catch (Exception ex)
                {
                    // A failing device is logged and skipped so the remaining devices still get
                    // polled, and the method reports true regardless.
                    MyLogger.Error($"Exception: {device.Name},{ex.Message}");
                }
            }

            return true;   

        }

        public override bool Close()
        {
            try
            {
                // Returns false only if closing throws, after logging the exception message.
                var ret = InnerDriver.Close();
            }
            catch (Exception ex)
            {
                MyLogger.Error($"ConnectClose failed-----------" + ex.Message);
                return false;
            }
            return true;

        }
        public override bool Connect()
        {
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
