/*
 * Drives one Modbus ASCII device reached over TCP, giving each device its own ModbusAsciiOverTcp
 * driver and socket instead of sharing a channel. BulkInit copies the device's address base,
 * station, string order and data format into the driver once and attaches a persistent TCP pipe to
 * the device's IP and port. Connect and Close open and shut that socket, and the parameterless
 * BulkReadDevice reads the stored device. The static BrowserItem stands apart: it lists tags from
 * an Allen-Bradley controller at a given host and port.
 */
using HslCommunication;
using HslCommunication.Core.Net;
using HslCommunication.ModBus;
using System.Collections.Generic;

using IxbeVex;

using HslCommunication.Profinet.AllenBradley;

namespace RealDriver.Modbus
{
    // * 支持混合Ascii协议，即设备是modbus-ascii协议，连接是tcp连接
    public class RealDriverModbusAsciiOverTcp : RealDriverBase
    {
        private HslCommunication.ModBus.ModbusAsciiOverTcp InnerDriver;
        private List<MyReadPair> AllReadList;

        public static int OneBulkMaxBytes = 100;
        private MyDeviceModbusAsciiOverTcp myDevice;



        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDeviceModbusAsciiOverTcp;

            InnerDriver = new HslCommunication.ModBus.ModbusAsciiOverTcp();


            // Settings are fixed once here because this instance serves a single device, unlike
            // the serial drivers that reload them for each device on every scan.
            InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
            //在channel已经连接，不需要在checkmacthin下
            InnerDriver.Station = myDevice.Station;
            InnerDriver.IsStringReverse = myDevice.IsStringReverse;
            InnerDriver.DataFormat = myDevice.DataFormat;
            // -1 is the broadcast station number, the same value the test files set.
            InnerDriver.BroadcastStation = -1;

            var pipeTcpNet = new HslCommunication.Core.Pipe.PipeTcpNet(myDevice.IP, myDevice.Port);
            // Connect and receive both time out after 5000 ms; IsPersistentConnection keeps the
            // socket open between reads.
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
            // Relies on BulkInit having stored myDevice; before that it passes null.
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



        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            // Creates its own controller connection, independent of any Modbus driver instance, so
            // it can run without BulkInit.
            AllenBradleyNet abPlc = new AllenBradleyNet();
            abPlc.Slot = 0;
            // Slot 0 and a 10000 ms receive timeout, double the 5000 ms used for the Modbus pipe.
            abPlc.CommunicationPipe = new HslCommunication.Core.Pipe.PipeTcpNet(node, port) { ConnectTimeOut = 5000, ReceiveTimeOut = 10000 };

            var ret = abPlc.TagEnumerator();
            // A failed enumeration returns null, while a controller reporting no tags gives an
            // empty list, so callers must handle both.
            if (!ret.IsSuccess)
                return null;

            var tags = ret.Content;

            var items = new List<PSBrowseItem>();
            foreach (var tag in tags)
            {
                var item = new PSBrowseItem();
                item.Name = tag.Name;
                // Each tag becomes one item holding its name and its type as text.
                item.DataType = tag.GetTypeText();
                items.Add(item);

            }
            return items;

        }


    }
}
