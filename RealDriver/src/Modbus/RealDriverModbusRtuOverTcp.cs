/*
 * Drives one Modbus RTU device whose frames travel over TCP, with one ModbusRtuOverTcp driver and
 * one socket per device. BulkInit fixes the device's address base, station, string order and data
 * format in the driver and attaches a persistent TCP pipe to its IP and port. Connect and Close
 * open and shut that socket; the parameterless BulkReadDevice reads the device stored by BulkInit.
 */
using HslCommunication;
using HslCommunication.Core.Net;
using HslCommunication.ModBus;
using System.Collections.Generic;
using IxbeVex;
using HslCommunication.Profinet.AllenBradley;


//modbus rtu over tcp
namespace RealDriver.Modbus
{
    //modbus的报文在tcp上传输，就是modbus rtu over tcp
    public class RealDriverModbusRtuOverTcp : RealDriverBase
    {
        private HslCommunication.ModBus.ModbusRtuOverTcp InnerDriver;
        private List<MyReadPair> AllReadList;

        public static int OneBulkMaxBytes = 100;
        private MyDeviceModbusRtuOverTcp myDevice;



        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDeviceModbusRtuOverTcp;

            InnerDriver = new HslCommunication.ModBus.ModbusRtuOverTcp();


            // Set once, since this instance never serves another device.
            InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
            //在channel已经连接，不需要在checkmacthin下
            InnerDriver.Station = myDevice.Station;
            InnerDriver.IsStringReverse = myDevice.IsStringReverse;
            InnerDriver.DataFormat = myDevice.DataFormat;
            // -1 marks the broadcast station number, as in the test files.
            InnerDriver.BroadcastStation = -1;

            var pipeTcpNet = new HslCommunication.Core.Pipe.PipeTcpNet(myDevice.IP, myDevice.Port);
            // 5000 ms connect and receive limits; the persistent connection keeps one socket open
            // across reads.
            pipeTcpNet.ConnectTimeOut = 5000;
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
            // Requires BulkInit first, otherwise myDevice is null.
            return BulkReadDevice(myDevice);
        }

        public override bool Close()
        {

            // Failure is only logged, without the library's message, and reported as false.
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
