/*
 * Drives Omron Host Link devices that share one serial channel. BulkInit builds a single
 * OmronHostLink on a serial pipe configured from the channel's Com settings. It stores that driver
 * both as InnerDriver and as the base-class InnerDriverBase. Connect opens the pipe,
 * BulkReadChannel then walks every device on the channel, and Close shuts the pipe. Because all
 * devices share one driver, each device's addressing fields and data format are copied onto it
 * just before that device is read.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using System;
using System.Collections.Generic;

namespace RealDriver.PLCOmron
{
	public class RealDrivePLCOmronHostLink : RealDriverBase
	{
		private OmronHostLink? InnerDriver;
		private List<MyReadPair>? AllReadList;
		public static int OneBulkMaxBytes = 100;
		private MyChannelCom? myChannel;
		public override bool BulkInit(MyChannel channel)
		{
			myChannel = channel as MyChannelCom;

            OmronHostLink omronHostLink = new OmronHostLink();

            /*根据自己所属的串口，设置串口号，波特率等参数*/

            PipeSerialPort pipe = new PipeSerialPort();
            // The serial port settings come entirely from the channel's Com string, which the
            // connect log lines below also report.
            pipe.SerialPortInni(myChannel.Com);
            pipe.RtsEnable = false;//client发送数据的时候，监控RTS标记
            pipe.DtrEnable = false;
            pipe.SleepTime = 20;
            omronHostLink.CommunicationPipe = pipe;

            InnerDriver = omronHostLink;
            InnerDriverBase = omronHostLink;

            return true;
		}



		public override bool BulkReadChannel()
		{
            foreach (MyDevice device in myChannel.DeviceList.Values)
            {
                // A failure on one device is logged with its name and the loop moves on to the
                // next device. This includes a null cast when the device is not a
                // MyDevicePLCOmronHostLink.
                try
                {
                    var myplcdevice = device as MyDevicePLCOmronHostLink;

                    // Copying these values before each device is read lets one shared driver
                    // address several units. Without this, a request would go out with the
                    // previous device's settings.
                    InnerDriver.UnitNumber = myplcdevice.UnitNumber;
                    InnerDriver.SID = myplcdevice.SID;
                    InnerDriver.DA2 = myplcdevice.DA2;
                    InnerDriver.SA2 = myplcdevice.SA2;
                    InnerDriver.ByteTransform.DataFormat = myplcdevice.DataFormat;
                    BulkReadDevice(myplcdevice);
                }
                catch (Exception ec)
                {
                    MyLogger.Error("Exception: " + device.Name + "," + ec.Message);
                }

            }

            // Returns true no matter how many device reads failed.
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
            var connect = InnerDriver!.Open();
            if (connect.IsSuccess)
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
