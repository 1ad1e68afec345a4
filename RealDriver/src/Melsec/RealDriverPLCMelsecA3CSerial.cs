/*
 * Drives several PLC stations sharing one serial port through HslCommunication's MelsecA3CNet
 * client. BulkInit builds the client on a PipeSerialPort configured from the channel's Com
 * setting, and Connect and Close open and close that port. Each BulkReadChannel pass reuses the
 * single client for every device on the channel. It first copies that device's Station,
 * EnableWriteBitToWordRegister, SumCheck and Format onto the client, then calls BulkReadDevice.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Address;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecA3CSerial : RealDriverBase
    {

        

        public static int OneBulkMaxBytes = 100;

        private MelsecA3CNet InnerDriver;
        private List<MyReadPair> AllReadList;

        private MyChannelCom myChannel;
        public override bool BulkInit(MyChannel channel)
        {
            myChannel= channel as MyChannelCom;


            InnerDriver = new MelsecA3CNet();
            // These values last only until BulkReadChannel, which overwrites all four for each
            // device before reading it.
            InnerDriver.Station = 0x00;
            InnerDriver.EnableWriteBitToWordRegister = false;
            InnerDriver.SumCheck = true;
            InnerDriver.Format = 1;

            PipeSerialPort pipeSerialPort = new PipeSerialPort();
            // 串口的初始化方法，需要指定串口的信息
            pipeSerialPort.SerialPortInni(myChannel.Com);

            pipeSerialPort.RtsEnable = false;
            pipeSerialPort.DtrEnable = false;
            pipeSerialPort.SleepTime = 20;


            InnerDriver.CommunicationPipe = pipeSerialPort;

            InnerDriverBase = InnerDriver;


            return true;
        }




        public override bool BulkReadChannel()
        {



            foreach (MyDevice myDevice in myChannel.DeviceList.Values)
            {
                // A device whose setup or read throws is logged and skipped, and the loop moves
                // on. That includes a device that is not a MyDevicePLCMelsecA3CSerial and so casts
                // to null.
                try
                {


                    MyDevicePLCMelsecA3CSerial myDevice1 = myDevice as MyDevicePLCMelsecA3CSerial;

                    // Because the client is shared, these must be set before every BulkReadDevice
                    // call, or the previous device's settings would apply.
                    InnerDriver.Station = myDevice1.Station;
                    InnerDriver.EnableWriteBitToWordRegister = myDevice1.EnableWriteBitToWordRegister;
                    InnerDriver.SumCheck = myDevice1.SumCheck;
                    InnerDriver.Format = myDevice1.Format;

                    BulkReadDevice(myDevice);





                }
                catch (Exception e)
                {

                    MyLogger.Error("Exception: " + myDevice.Name + "," + e.Message);

                }




            }

            // Returns true even when every device failed; failures appear only in the log.
            return true;
        }


        public override bool Close()
        {
            // Any exception from closing the port is logged and turned into false.
            try
            {
                InnerDriver.Close();
            }
            catch (Exception ex)
            {

                MyLogger.Error("ConnectClose failed-----------"+ex.Message);
                return false;
            }
           
          
            return true;

        }

        public override bool Connect()
        {
            // Opens the serial port and returns its success flag, logging the port setting either
            // way.
            if (InnerDriver.Open().IsSuccess)
            {
                MyLogger.Info("ConnectServer success "+ myChannel.Com + "-----------");
                return true;
            }
            else
            {
                MyLogger.Error("ConnectServer failed "+ myChannel.Com + "-----------");
                return false;
            }
        }


    }
}
