/*
 * Polls one Delta PLC over TCP through the HslCommunication DeltaTcpNet client and copies each
 * configured tag's value into that tag's own result object. BulkInit must run first. It stores the
 * device, builds the client with the device's station and PLC series, attaches a persistent TCP
 * pipe and publishes the client as InnerDriverBase. After that, Connect and Close open and shut
 * the client. BulkReadDevice walks every group and tag, picks the typed read for the tag's
 * DataType and records success or failure on the tag. The state shared with the rest of the
 * program is the tag objects: every poll overwrites their Value, UpdateTime and counters.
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
    public class RealDriverPLCDeltaNet : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// Concrete client created in BulkInit. Connect and Close call it directly, and the tag
        /// reads reach the same object through InnerDriverBase.
        /// </summary>
        DeltaTcpNet InnerDriver;

        List<MyReadPair> AllReadList;


        /// <summary>
        /// Device captured in BulkInit. It supplies the tag groups that BulkReadDevice walks and
        /// the IP and port written in the connect log lines.
        /// </summary>
        MyDevicePLCDeltaNet myDevice;


        /// <summary>
        /// Only configures objects and always returns true. No connection is attempted here, so an
        /// unreachable IP or port shows up only later, in Connect or a read. The device must be a
        /// MyDevicePLCDeltaNet: for any other type the as-cast gives null and the Station
        /// assignment below throws a NullReferenceException.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDevicePLCDeltaNet;
            InnerDriver = new DeltaTcpNet();
            InnerDriver.Station = myDevice.Station;
            InnerDriver.Series = myDevice.PlcType;
            var pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);

            // Both timeouts are in milliseconds, so a silent peer can stall a connect, or a single
            // tag read, for up to 5 seconds.
            pipeTcpNet.ConnectTimeOut = 5000;
            pipeTcpNet.ReceiveTimeOut = 5000;
            pipeTcpNet.SleepTime = 0;
            pipeTcpNet.SocketKeepAliveTime = -1;
            pipeTcpNet.IsPersistentConnection = true;

            InnerDriver.CommunicationPipe = pipeTcpNet;
            // BulkReadDevice reads through InnerDriverBase rather than InnerDriver, so this
            // assignment is what routes every tag read to the Delta client.
            InnerDriverBase = InnerDriver;

            return true;
        }
        /// <summary>
        /// Makes one library call per tag, in the enumeration order of the group and tag
        /// dictionaries. A failed read sets ErrorCode to -1 but leaves Content at its last good
        /// value, so consumers must check ErrorCode before trusting Content.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                        // Taken before the read, so UpdateTime marks when the attempt started, in
                        // local time to the second. It is set on failure as well as on success.
                        var time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


                        // A tag whose DataType matches no case is skipped, and its Value,
                        // UpdateTime and counters stay as they were.
                        switch (tag.DataType)
                        {
                            case DataType.Bool:
                                {
                                    OperateResult<bool> fvalue=null;
                                    // tag.Value must already hold an OperateResult of the matching
                                    // type. For any other type the as-cast yields null, the writes
                                    // below throw, and the poll stops for all remaining tags.
                                    fvalue = tag.Value as OperateResult<bool>;
                                    var rr = InnerDriverBase.ReadBool(tag.AddrValue);
                                        if (rr.IsSuccess)
                                        {
                                            fvalue.Content = rr.Content;
                                            fvalue.ErrorCode = 0;
                                            tag.UpdateTime = time;
                                            tag.GoodTimes++;
                                        }
                                        else
                                        {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                        }
                                }
                                break;
                            case DataType.Byte:
                                {
                                    OperateResult<byte> fvalue = null;
                                    fvalue = tag.Value as OperateResult<byte>;
                                    // Reads one unit and keeps only its low byte.
                                    var rr = InnerDriverBase.Read(tag.AddrValue, 1);
                                    if (rr.IsSuccess)
                                    {
                                        // Index 1 requires the returned array to have at least two
                                        // bytes. Byte 0 is discarded.
                                        fvalue.Content = rr.Content[1];
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                                break;
                            case DataType.SByte:
                                {
                                    OperateResult<sbyte> fvalue = null;
                                    fvalue = tag.Value as OperateResult<sbyte>;
                                    var rr = InnerDriverBase.Read(tag.AddrValue, 1);
                                    if (rr.IsSuccess)
                                    {
                                        // The cast reinterprets the same byte as signed, so a raw
                                        // 255 becomes -1 and 128 becomes -128.
                                        fvalue.Content =(sbyte) rr.Content[1];
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                                break;
                            case DataType.Int16:
                                {
                                    OperateResult<short> fvalue = null;
                                    fvalue = tag.Value as OperateResult<short>;
                                    var rr = InnerDriverBase.ReadInt16(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                                break;
                            case DataType.UInt16:
                                {
                                    OperateResult<ushort> fvalue = null;
                                    fvalue = tag.Value as OperateResult<ushort>;
                                    var rr = InnerDriverBase.ReadUInt16(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;

                                        // Only the UInt16 case copies the library's error text
                                        // into Message. The other types leave Message as it was.
                                        fvalue.Message = rr.Message;

                                }
                            }
                                break;
                           
                            case DataType.Int32:
                                {
                                    OperateResult<int> fvalue = null;
                                    fvalue = tag.Value as OperateResult<int>;
                                    var rr = InnerDriverBase.ReadInt32(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                            }
                                break;
                            case DataType.UInt32:
                                {
                                    OperateResult<uint> fvalue = null;
                                    fvalue = tag.Value as OperateResult<uint>;
                                    var rr = InnerDriverBase.ReadUInt32(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                }
                                break;
                            case DataType.Int64:
                                {
                                    OperateResult<long> fvalue = null;
                                    fvalue = tag.Value as OperateResult<long>;
                                    var rr = InnerDriverBase.ReadInt64(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                }
                                break;
                            case DataType.UInt64:
                                {
                                    OperateResult<ulong> fvalue = null;
                                    fvalue = tag.Value as OperateResult<ulong>;
                                    var rr = InnerDriverBase.ReadUInt64(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                }
                                break;
                            case DataType.Float32:
                                {
                                    OperateResult<float> fvalue = null;
                                    fvalue = tag.Value as OperateResult<float>;
                                    
                                    var rr = InnerDriverBase.ReadFloat(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                }
                                break;
                            case DataType.Double64:
                                {
                                    OperateResult<double> fvalue = null;
                                    fvalue = tag.Value as OperateResult<double>;
                                    
                                    var rr = InnerDriverBase.ReadDouble(tag.AddrValue);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                }
                                break;
                            case DataType.String:
                                {
                                    OperateResult<string> fvalue = null;
                                    fvalue = tag.Value as OperateResult<string>;
                                    
                                    // The length argument is fixed at 1 for every string tag, so
                                    // the tag configuration cannot ask for a different length
                                    // here.
                                    var rr = InnerDriverBase.ReadString(tag.AddrValue, 1);
                                    if (rr.IsSuccess)
                                    {
                                        fvalue.Content = rr.Content;
                                        fvalue.ErrorCode = 0;
                                        tag.UpdateTime = time;
                                        tag.GoodTimes++;
                                    }
                                    else
                                    {
                                    fvalue.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                }
                            break;
                        }
                }
            }

            //check value ok,not check tag ok
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                    // The poll counts as successful if at least one tag currently has ErrorCode 0,
                    // even when all the others failed. Skipped tags that still carry an old
                    // ErrorCode of 0 count too.
                    if (tag.Value.ErrorCode == 0)
                        return true;
                }
            }

            // Reached when every tag has a nonzero ErrorCode, or when the device has no tags at
            // all.
            return false;
        }
        /// <summary>
        /// Turns the ConnectClose result into a bool and logs it. It uses InnerDriver, so BulkInit
        /// must have run first.
        /// </summary>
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
        /// <summary>
        /// Opens the TCP connection explicitly and logs the outcome with the device's IP and port.
        /// A failed connect is reported by returning false.
        /// </summary>
        public override bool Connect()
        {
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

    }
}
