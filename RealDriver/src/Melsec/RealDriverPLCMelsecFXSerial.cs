/*
 * Drives every Melsec FX device that shares one serial channel through a single MelsecFxSerial
 * client. BulkInit builds the client and its serial pipe from the channel's port-settings string,
 * and Connect and Close open and close that port. BulkReadChannel walks the channel's devices in
 * order. It copies each device's protocol flags onto the shared client before reading that device.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecFXSerial : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        MelsecFxSerial InnerDriver;

        List<MyReadPair> AllReadList;

        MyChannelCom myChannel;
        public override bool BulkInit(MyChannel channel)
        {
            // The channel supplies the port string used in BulkInit and in the logs, and the
            // device list that BulkReadChannel walks.
            myChannel = channel as MyChannelCom;

            InnerDriver = new MelsecFxSerial();

            foreach (var dev in channel.DeviceList.Values)
            {
                var mydev = dev as MyDevicePLCInovenceSerial;


            }


            var pcp = new PipeSerialPort();
            pcp.SerialPortInni(myChannel.Com);
            pcp.RtsEnable = false;
            pcp.DtrEnable = false;
            pcp.SleepTime = 20;
            InnerDriver.CommunicationPipe = pcp;


            InnerDriverBase = InnerDriver;

            return true;
        }


        public override bool BulkReadChannel()
        {
            foreach (var mydev in myChannel.DeviceList.Values)
            {
                try
                {
                    var device = mydev as MyDevicePLCMelsecFXSerial;
                    // The client is shared, so these flags are reset for each device right before
                    // its read; otherwise a device would be read with the previous device's
                    // settings.
                    InnerDriver.IsNewVersion = device.IsNewVersion;
                    InnerDriver.AutoChangeBaudRate = device.AutoChangeBaudRate;
                    BulkReadDevice(device);
                }
                catch (Exception ex)
                {
                    // A failure on one device is logged and the loop moves on to the next. This
                    // includes a device whose cast gives null, which throws on the flag copy
                    // above. BulkReadDevice's result is not checked, and the method returns true
                    // whatever happens.
                    MyLogger.Error("Exception: " + mydev.Name + "," + ex.Message);
                }
            }

            return true;
        }


        public override bool Close()
        {
            try
            {
                InnerDriver.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from closing the port is logged and reported as false instead of
                // propagating.
                MyLogger.Error("ConnectClose failed-----------" + ex.Message);
                return false;
            }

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
                MyLogger.Error("ConnectServer failed " + myChannel.Com + "-----------");
                return false;
            }
        }


    }



}
