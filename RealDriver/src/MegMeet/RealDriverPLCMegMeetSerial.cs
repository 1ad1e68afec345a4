/*
 * Drives several MegMeet devices that share one serial port through a single MegMeetSerial client.
 * BulkInit attaches the channel's port settings to that client, and Connect and Close open and
 * release the port. BulkReadChannel visits each device in turn, copying its station, format and
 * address settings onto the shared client before reading it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using HslCommunication.Profinet.MegMeet;
using IxbeVex;

namespace RealDriver.MegMeet
{
    public class RealDriverPLCMegMeetSerial : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;
        MegMeetSerial InnerDriver;
        
        
        List<MyReadPair> AllReadList;
       
        MyChannelCom myChannel;

       

        public override bool BulkInit(MyChannel channel)
        {
            this.myChannel = channel as MyChannelCom;
            
            this.InnerDriver = new MegMeetSerial();
            // The explicit cast throws on any device of another type, so a mixed channel fails
            // during init instead of later.
            foreach (MyDevice dev in channel.DeviceList.Values)
            {
                MyDevicePLCMegMeetSerial megdev = (MyDevicePLCMegMeetSerial)dev;

            }  
            
            
            PipeSerialPort serial = new PipeSerialPort();

            serial.SerialPortInni(this.myChannel.Com);

            serial.RtsEnable = false;
            serial.DtrEnable = false;
            serial.SleepTime = 20;  //发送数据后延时20ms


            this.InnerDriver.CommunicationPipe = serial;

            this.InnerDriverBase = this.InnerDriver;

            return true;

        }

        public override bool BulkReadChannel()
        {
            // A failure on one device, including a wrong device type that leaves megdev null, is
            // logged under the device's name and the loop moves on. The method returns true
            // regardless.
            foreach (MyDevice dev in this.myChannel.DeviceList.Values)
            {
                try
                {
                    MyDevicePLCMegMeetSerial megdev = dev as MyDevicePLCMegMeetSerial;
                    
                    // These must be set before each read, because the shared client still holds
                    // the previous device's values.
                    this.InnerDriver.DataFormat = megdev.DataFormat;
                    this.InnerDriver.Station = megdev.Station;
                    this.InnerDriver.IsStringReverse = megdev.IsStringReverse;
                    this.InnerDriver.AddressStartWithZero = megdev.AddressStartWithZero;
                    

                    BulkReadDevice(megdev);

                    
                }
                catch (Exception ex)
                {
                    MyLogger.Error("Exception: "+dev.Name+","+ex.Message);
                }
            }

            return true;

        }


        public override bool Close()
        {
            try
            {
                // Any exception while closing is logged and reported as false instead of
                // propagating.
                this.InnerDriver.Close();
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
            if (this.InnerDriver.Open().IsSuccess)
            {
                MyLogger.Info("ConnectServer success " + this.myChannel.Com+ "-----------");
                return true;
            }
            else
            {
                MyLogger.Error("ConnectServer failed " + this.myChannel.Com + "-----------");
                return false;
            }
        }

        

    }
}
