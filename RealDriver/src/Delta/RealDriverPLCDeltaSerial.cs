/*
 * Drives every Delta PLC on one serial port through a single shared DeltaSerial client. BulkInit
 * builds the client and attaches a serial pipe configured from the channel's Com setting. Connect
 * opens the port, Close closes it, and BulkReadChannel visits each device in turn. Because all
 * devices share one client, the station number and PLC series are switched to each device's values
 * just before its read.
 */
using System;
using System.Collections.Generic;

using System.IO.Ports;

using System.Collections.Concurrent;
using IxbeVex;

using HslCommunication;

using HslCommunication.ModBus;
using HslCommunication.Profinet.Delta;
using HslCommunication.Core.Pipe;

namespace RealDriver.Delta
{
    public class RealDriverPLCDeltaSerial : RealDriverBase
    {

        public static int OneBulkMaxBytes = 100;

        DeltaSerial InnerDriver;

        List<MyReadPair> AllReadList;


        MyChannelCom myChannel;


        /// <summary>
        /// The channel must be a MyChannelCom; otherwise the as-cast gives null and SerialPortInni
        /// below throws. The method only builds objects and always returns true, leaving the port
        /// closed until Connect.
        /// </summary>
        public override bool BulkInit(MyChannel channel)
        {
            myChannel = channel as MyChannelCom;
            InnerDriver = new DeltaSerial();

            

            foreach(var device in channel.DeviceList.Values)
            {
                var mydevice = (MyDevicePLCDeltaSerial)device;
                
            }

            var pipeSerialPort = new PipeSerialPort();
            pipeSerialPort.SerialPortInni(myChannel.Com);
            pipeSerialPort.RtsEnable = false;
            pipeSerialPort.DtrEnable = false;

            pipeSerialPort.SleepTime = 20;
            InnerDriver.CommunicationPipe = pipeSerialPort;

            // Inherited reads go through InnerDriverBase, so this hands them the serial client.
            InnerDriverBase = InnerDriver;

            return true;
        }
        public override bool Close()
        {
            // An exception from closing is logged and reported as false instead of propagating.
            try
            {
                InnerDriver.Close();
            }
            catch(Exception ex)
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
                MyLogger.Info("ConnectServer success " + myChannel.Com + "-----------");
                return true;
            }
            else
            {
                MyLogger.Error("ConnectServer failed " + myChannel.Com+ "-----------");
                return false;
            }

        }
        public override bool BulkReadChannel()
        {
            foreach(var device in myChannel.DeviceList.Values)
            {
                try
                {
                    var d1 = device as MyDevicePLCDeltaSerial;
                    // Must be set before BulkReadDevice. Otherwise the read is addressed to the
                    // station and series left over from the previous device.
                    InnerDriver.Station = d1.Station;
                    InnerDriver.Series = d1.PlcType;
                    BulkReadDevice(device);
                }
                catch (Exception e)
                {
                    // A failing device is logged by name and skipped, so one faulty station does
                    // not stop the poll for the rest of the port.
                    MyLogger.Error($"Exception: {device.Name},{e.Message}");
                }
            }
            // Always true, even when every device threw.
            return true;
        }

    }
}
