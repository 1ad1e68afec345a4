/*
 * Polls every Keyence device that shares one serial port through a single KeyenceNanoSerial
 * driver. BulkInit must run first: it builds the driver, attaches a serial pipe configured from
 * the channel's port settings, and publishes it as InnerDriverBase. Connect then opens the port,
 * BulkReadChannel reads each device in turn, and Close releases the port. Because the driver is
 * shared, each device's station settings are pushed onto it right before that device is read.
 */
using HslCommunication.Core;
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Inovance;
using HslCommunication.Profinet.Keyence;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Siemens;
using HslCommunication.Profinet.Panasonic;

using HslCommunication.Core.Device;
using System;
using System.Collections.Generic;
using HslCommunication;
using IxbeVex;
using System.IO.Ports;
using HslCommunication.Profinet.Omron;
using System.Net.Sockets;

namespace RealDriver.Keyence
{
    public class RealDriverPLCKeyenceNanoAsciiSerial : RealDriverBase
    {
        /// <summary>
        /// One driver serves the whole channel; its station fields are changed for each device
        /// during BulkReadChannel.
        /// </summary>
        KeyenceNanoSerial InnerDriver;
        List<MyReadPair> AllReadList;
        /// <summary>
        /// Set by BulkInit from the channel argument; it stays null if that channel is not a
        /// MyChannelCom, and the later reads of Com would then throw.
        /// </summary>
        MyChannelCom myChannel = null;

        //外部传进来自己driver实例
        public override bool BulkInit(MyChannel channel)
        {
            myChannel = channel as MyChannelCom;

            InnerDriver = new KeyenceNanoSerial();

            foreach (var eqp in channel.DeviceList.Values)
            {
                MyDevicePLCKeyenceNanoAsciiSerial device = (MyDevicePLCKeyenceNanoAsciiSerial)eqp;
              
            }

            var PipeSerialPort = new PipeSerialPort();
            PipeSerialPort.SerialPortInni(myChannel.Com);
            PipeSerialPort.RtsEnable = false;
            PipeSerialPort.DtrEnable = false;
            PipeSerialPort.SleepTime = 20;
            InnerDriver.CommunicationPipe = PipeSerialPort;

            InnerDriverBase = InnerDriver;

            return true;
             
        }
      
        public override bool BulkReadChannel()
        {
             
          
            foreach (var eqp in myChannel.DeviceList.Values)
            {
                try
                {
                    MyDevicePLCKeyenceNanoAsciiSerial device = eqp as MyDevicePLCKeyenceNanoAsciiSerial;

                    // Station addressing belongs to each device, so it must be set before
                    // BulkReadDevice; without it a device would be polled with the previous
                    // device's station.
                    InnerDriver.UseStation = device.UseStation;
                    InnerDriver.Station   = device.Station;

                    BulkReadDevice(device);
                }
                catch (Exception ex)
                {
                    // A failure on one device is logged and the loop moves on to the next, so
                    // BulkReadChannel returns true even when every device failed.
                    MyLogger.Error("Exception: " + eqp.Name + "," + ex.Message);
                }
            }
            return true;
        }
        public static int OneBulkMaxBytes = 100;
        public override bool Close()
        {
            try
            {
                // This method reports false only when this call throws.
                var result = InnerDriver.Close();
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

            var isConnected = InnerDriver.Open();

            if (isConnected.IsSuccess)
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
    }
}
