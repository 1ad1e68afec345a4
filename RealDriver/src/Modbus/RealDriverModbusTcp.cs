/*
 * Drives one Modbus TCP device through its own ModbusTcpNet driver and socket. BulkInit copies the
 * device's address base, station, message-id check, string order and data format into the driver
 * and attaches a persistent TCP pipe to the device's IP and port. Connect and Close open and shut
 * the socket, and BulkReadDevice reads the device stored by BulkInit.
 */
using HslCommunication;
using HslCommunication.ModBus;
using System;
using System.Collections.Generic;
using IxbeVex;

namespace RealDriver.Modbus
{
    //DataFormat Set The Int32 Data Format，CDAB
    public class RealDriverModbusTcp : RealDriverBase
    {
        private HslCommunication.ModBus.ModbusTcpNet InnerDriver;
        private List<MyReadPair> AllReadList;

        private MyDeviceModbusTcp myDevice;
        public static int OneBulkMaxBytes = 100;


        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDeviceModbusTcp;
            
            InnerDriver = new HslCommunication.ModBus.ModbusTcpNet();
            InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
            InnerDriver.Station = myDevice.Station;
            // When enabled, a reply's Modbus TCP transaction id must match the request's; this is
            // the one setting the serial and RTU/ASCII-over-TCP drivers lack.
            InnerDriver.IsCheckMessageId = myDevice.IsCheckMessageId;
            InnerDriver.IsStringReverse = myDevice.IsStringReverse;


            // Word order for multi-register values: under CDAB an Int32 of 0x12345678 sits in
            // registers as 0x5678 then 0x1234.
            InnerDriver.DataFormat = myDevice.DataFormat;
            InnerDriver.BroadcastStation = -1;

            var pipeTcpNet = new HslCommunication.Core.Pipe.PipeTcpNet(myDevice.IP, myDevice.Port);
            // 5000 ms connect and receive limits; IsPersistentConnection keeps the socket open
            // between reads.
            pipeTcpNet.ConnectTimeOut =5000;
            pipeTcpNet.ReceiveTimeOut = 5000;
            pipeTcpNet.SleepTime = 0;
            pipeTcpNet.SocketKeepAliveTime = -1;
            pipeTcpNet.IsPersistentConnection = true;
            InnerDriver.CommunicationPipe = pipeTcpNet;

            InnerDriverBase = InnerDriver;
            return true;


        }




        /// <summary>
        /// 逐个读取本设备的标签
        /// </summary>
        public override bool BulkReadDevice()
        {
            // Valid only after BulkInit; before it, myDevice is null.
            return BulkReadDevice(myDevice);
        }

        public override bool Close()
        {

            var connclose = InnerDriver.ConnectClose();
            if (connclose.IsSuccess)
            {
                MyLogger.Info("ConnectClose success-----------");
                return true;
            }

            else
            {
                MyLogger.Error("ConnectClose failed-----------");
                return false;
            }


        }

        public override bool Connect()
        {

            var conn = InnerDriver.ConnectServer();
            if (conn.IsSuccess)
            {
                MyLogger.Info($"ConnectServer success  {myDevice.IP}:{myDevice.Port}-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectServer failed  {myDevice.IP}:{myDevice.Port}-----------");
                return false;
            }


        }

      
    }
}
