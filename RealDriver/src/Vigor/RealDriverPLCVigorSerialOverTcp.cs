/*
 * Polls one Vigor PLC over TCP, one tag at a time, and stores each result in the tag itself.
 * BulkInit must run before Connect, Close or BulkReadDevice: it binds the device, creates a
 * VigorSerialOverTcp driver with the device's station number and a persistent TCP pipe to its IP
 * and port, and exposes that driver as InnerDriverBase. BulkReadDevice reads every tag of every
 * group, picking the typed read from the tag's DataType, then reports whether any tag holds a good
 * value. A separate static helper lists tags from an Allen-Bradley controller.
 */
using HslCommunication.Core.Pipe;
using HslCommunication.Main;
using HslCommunication.ModBus;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Vigor;
using HslCommunication.Profinet.XINJE;
using IxbeVex;
using System;
using System.Collections.Generic;

namespace RealDriver.Vigor
{
    public class RealDriverPLCVigorSerialOverTcp : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;
        VigorSerialOverTcp InnerDriver;
        List<MyReadPair> AllReadList;
        /// <summary>
        /// Set by BulkInit; its IP, Port and Station configure the driver, and its GroupList drives
        /// every read.
        /// </summary>
        MyDevicePLCVigorSerialOverTcp myDevice;


        public override bool BulkInit(MyDevice device)
        {
            // Assumes the device is a MyDevicePLCVigorSerialOverTcp; otherwise the cast gives null
            // and reading Station on the lines below throws.
            myDevice = device as MyDevicePLCVigorSerialOverTcp;

            InnerDriver = new VigorSerialOverTcp();
            InnerDriver.Station = myDevice.Station;
            var pipe = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // Timeouts are in milliseconds, so connecting and each receive give up after 5 s.
            pipe.ConnectTimeOut = 5000;
            pipe.ReceiveTimeOut = 5000;
            // SleepTime is 0 here, whereas the serial driver uses 20.
            pipe.SleepTime = 0;
            pipe.SocketKeepAliveTime = -1;
            // A persistent connection keeps the socket open across reads instead of reconnecting
            // for each request.
            pipe.IsPersistentConnection = true;

            InnerDriver.CommunicationPipe = pipe;
            // The same driver is stored twice: InnerDriver serves the Vigor-specific connect and
            // close calls, and InnerDriverBase serves the typed reads in BulkReadDevice.
            InnerDriverBase = InnerDriver;

            return true;
        }

        /// <summary>
        /// Reads tags one after another, one request per tag, with no batching. Each read result is
        /// written into the OperateResult&lt;T&gt; already held in tag.Value. On success, Content
        /// gets the new value and ErrorCode becomes 0. On failure, ErrorCode becomes -1 and the old
        /// Content stays in place. UpdateTime is stamped either way, and GoodTimes or BadTimes is
        /// incremented, so the counters tally attempts by outcome.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                    // The timestamp is taken before the read, at one-second resolution, and the
                    // same string is stored whether the read succeeds or fails.
                    var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A DataType with no case below is neither read nor stamped, so its tag keeps
                    // its previous value, time and counters.
                    switch (tag.DataType)
                    {
                        case DataType.Bool:
                            {
                                // tag.Value must already be an OperateResult<bool>. With any other
                                // type, the as-cast gives null, and assigning to it throws a
                                // NullReferenceException that this method does not catch.
                                var value = tag.Value as HslCommunication.OperateResult<bool>;
                                var result = InnerDriverBase.ReadBool(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    // The driver's result is copied into the tag's own result
                                    // object rather than replacing tag.Value, so any holder of
                                    // that object sees the update.
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.SByte:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<sbyte>;
                                // Reads one unit at the address and keeps only the first byte of
                                // the returned array; a first byte of 0xFF, for example, becomes
                                // -1 after the cast to sbyte.
                                var result = InnerDriverBase.Read(tag.AddrValue, 1);
                                if (result.IsSuccess)
                                {
                                    value.Content = (sbyte)result.Content[0];
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.Byte:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<byte>;
                                var result = InnerDriverBase.Read(tag.AddrValue, 1);
                                if (result.IsSuccess)
                                {
                                    // Uses the same one-unit read as SByte, but keeps the first
                                    // byte unsigned, so 0xFF stays 255.
                                    value.Content = (byte)result.Content[0];
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.Int16:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<short>;
                                var result = InnerDriverBase.ReadInt16(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }

                            }
                            break;
                        case DataType.UInt16:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<ushort>;
                                var result = InnerDriverBase.ReadUInt16(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                    // Only the UInt16 branch copies the driver's failure message
                                    // into the tag's value; every other type records just
                                    // ErrorCode -1.
                                    value.Message = result.Message;
                                }
                            }
                            break;
                        case DataType.Int32:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<int>;
                                // Multi-word types such as Int32, Int64, float and double are
                                // decoded by the driver's typed read methods, so word and byte
                                // order follow the driver's own conversion; nothing here sets
                                // them.
                                var result = InnerDriverBase.ReadInt32(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.UInt32:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<uint>;
                                var result = InnerDriverBase.ReadUInt32(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.Int64:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<long>;
                                var result = InnerDriverBase.ReadInt64(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.UInt64:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<ulong>;
                                var result = InnerDriverBase.ReadUInt64(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.Float32:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<float>;
                                var result = InnerDriverBase.ReadFloat(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.Double64:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<double>;
                                var result = InnerDriverBase.ReadDouble(tag.AddrValue);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                        case DataType.String:
                            {
                                var value = tag.Value as HslCommunication.OperateResult<string>;
                                // The length argument is 1, so the string read covers a single
                                // unit at the address.
                                var result = InnerDriverBase.ReadString(tag.AddrValue, 1);
                                if (result.IsSuccess)
                                {
                                    value.Content = result.Content;
                                    value.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    value.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                            break;
                    }
                }
            }

            // Succeeds if at least one tag has ErrorCode 0. With three tags where two reads fail
            // and one succeeds, for example, the method returns true. It returns false only when
            // no tag is good, including when the device has no tags at all. A tag whose DataType
            // had no case keeps its earlier ErrorCode and still counts.
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                    if (tag.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        public override bool Close()
        {
            // Closes the TCP connection through the driver and logs the outcome; the return value
            // mirrors the driver's IsSuccess.
            var result = InnerDriver.ConnectClose();
            if (result.IsSuccess)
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
            // Opens the persistent TCP connection; the log line carries the device's IP and port
            // so a failure can be matched to its device.
            var result = InnerDriver.ConnectServer();
            if (result.IsSuccess)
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
        /// Lists the tags of the controller at node and port by enumerating them with an
        /// Allen-Bradley client on slot 0, independent of any instance or BulkInit. Returns null
        /// when enumeration fails and an empty list when it succeeds with no tags. Otherwise each
        /// tag becomes a PSBrowseItem holding its name and type text.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {

            var plc = new AllenBradleyNet
            {
                Slot = 0x00,


            };
            // Connecting gives up after 5 s and each receive after 10 s, twice the receive timeout
            // that BulkInit uses.
            plc.CommunicationPipe = new PipeTcpNet(node, port)
            {
                // 连接超时时间,避免死机请求
                ConnectTimeOut = 5000,
                // 接收数据的超时时间,避免对方死机，或是对方发送异常导致死循环
                ReceiveTimeOut = 10000,
            };

            var read = plc.TagEnumerator();
            if (!read.IsSuccess)
            {
                return null;
            }

            var list = new List<PSBrowseItem>();
            var items = read.Content;
            // Items are mapped in the order the enumerator returned them, with no filtering.
            foreach (var item in items)
            {
                PSBrowseItem tag = new PSBrowseItem();
                tag.Name = item.Name;
                tag.DataType = item.GetTypeText();
                list.Add(tag);
            }

            return list;
        }

    }
}
