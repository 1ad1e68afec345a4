/*
 * Wraps an HslCommunication MelsecA3CNetOverTcp client as a RealDriverBase driver for one device
 * reached over TCP. BulkInit must run before the other members. It copies the device's station,
 * bit-write, sum-check and format settings onto a new client, attaches a persistent TCP pipe, and
 * hands the client to the base class. Connect and Close open and close that pipe and log the
 * outcome. A static helper lists tags from an Allen-Bradley endpoint and needs no instance.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System.Collections.Generic;
using System.IO.Ports;

namespace RealDriver.Melsec
{
    public class RealDriverPLCMelsecA3CSerialOverTcp : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        MelsecA3CNetOverTcp InnerDriver;

        List<MyReadPair> AllReadList;

        MyDevicePLCMelsecA3CSerialOverTcp myDevice;
        public override bool BulkInit(MyDevice device)
        {
            // The as cast yields null for any other device type, and the next property access then
            // throws a NullReferenceException, so callers must pass a
            // MyDevicePLCMelsecA3CSerialOverTcp.
            myDevice = device as MyDevicePLCMelsecA3CSerialOverTcp;

            InnerDriver = new MelsecA3CNetOverTcp();
            InnerDriver.Station = myDevice.Station;
            // 是否启用计算机链接方式支持对字的bit位操作在
            InnerDriver.EnableWriteBitToWordRegister = myDevice.EnableWriteBitToWordRegister;
            // 是否需要进行和校验
            InnerDriver.SumCheck = myDevice.SumCheck;
            InnerDriver.Format = myDevice.Format;
            // The pipe keeps its socket between requests, allows five seconds to connect or
            // receive, and adds no sleep between exchanges; Connect opens it explicitly.
            PipeTcpNet pcp = new PipeTcpNet(myDevice.IP,myDevice.Port)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 5000,
                SleepTime = 0,
                SocketKeepAliveTime = -1,//socket keep alive, default 60s, -1 :not SetKeepAliveValues
                IsPersistentConnection = true
            };
            InnerDriver.CommunicationPipe = pcp;

            // The base class reads through InnerDriverBase, so this links those reads to the
            // client configured above.
            InnerDriverBase = InnerDriver;

            return true;
        }

        /// <summary>
        /// Passes the device stored by BulkInit to the base class's reader, so it depends on
        /// BulkInit having run.
        /// </summary>
        public override bool BulkReadDevice()
        {
            return BulkReadDevice(myDevice);
        }

        public override bool Close()
        {
            if (InnerDriver.ConnectClose().IsSuccess)
            {
                MyLogger.Info($"ConnectClose success-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectClose failed-----------");
                return false;
            }
        }

        public override bool Connect()
        {
            // Only a bool comes back; the library's failure message is not logged here.
            if (InnerDriver.ConnectServer().IsSuccess)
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

        /// <summary>
        /// Builds a throwaway AllenBradleyNet client at slot 0 with its own pipe. It returns null
        /// when tag enumeration fails; otherwise it returns one PSBrowseItem per tag, holding the
        /// name and type text, in enumeration order.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            var af = new HslCommunication.Profinet.AllenBradley.AllenBradleyNet
            {
                Slot = 0,
            };
            af.CommunicationPipe = new PipeTcpNet(node, port)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 10000,
            };
            var or = af.TagEnumerator();
            if (!or.IsSuccess)
            {
                return null;
            }
            var tags = or.Content;
            List<PSBrowseItem> outList = new();
            foreach (var tag in tags)
            {
                PSBrowseItem b = new();

                b.Name = tag.Name;
                b.DataType = tag.GetTypeText();

                outList.Add(b);
            }

            return outList;
        }
    }



}
