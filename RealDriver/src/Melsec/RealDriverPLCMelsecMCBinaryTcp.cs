/*
 * Polls an MC-protocol PLC one tag at a time over a persistent TCP link, using the
 * HslCommunication MelsecMcNet client. BulkInit has to run before anything else: it builds the
 * client from the device settings, attaches a TCP pipe and publishes the client as
 * InnerDriverBase, through which BulkReadDevice issues every read. Connect and Close open and drop
 * the link on that same client. A read pass stores its outcome in the OperateResult each tag
 * already holds, along with the tag's timestamp and good and bad counters. Its bool return only
 * says whether any tag is currently good.
 */
using HslCommunication;
using HslCommunication.Core.Device;
using HslCommunication.Core.IMessage;
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Melsec;
using IxbeVex;
using System;
using System.Collections.Generic;
using System.Runtime.Intrinsics.X86;

namespace RealDriver.Melsec
{
    /// <summary>
    /// One instance serves one device; after BulkInit, InnerDriver and the base-class
    /// InnerDriverBase refer to the same client object, the first used for connect and close and
    /// the second for reads.
    /// </summary>
    public class RealDriverPLCMelsecMCBinaryTcp : RealDriverBase
    {
        /// <summary>
        /// Null until BulkInit assigns it, so calling Connect or Close earlier throws
        /// NullReferenceException.
        /// </summary>
        private MelsecMcNet InnerDriver;

        private List<MyReadPair> AllReadList;
        /// <summary>
        /// Set by BulkInit from the device passed in; its GroupList supplies every tag that
        /// BulkReadDevice visits, and its IP and Port feed both the pipe and the connect log lines.
        /// </summary>
        MyDevicePLCMelsecMCBinaryTcp myDevice;
        public static int OneBulkMaxBytes = 100;
        /// <summary>
        /// Only builds and configures objects, and returns true whenever it completes; this method
        /// itself issues no read or connect call. A second call builds a fresh client and pipe and
        /// points both fields at them in place of the earlier ones.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {
            // Any device not of type MyDevicePLCMelsecMCBinaryTcp makes this as-cast yield null,
            // and the first access to myDevice further down then throws.
            myDevice = device as MyDevicePLCMelsecMCBinaryTcp;
            InnerDriver = new MelsecMcNet();

            // The network number, station number and target I/O station number are taken from the
            // device unchanged, with no range check in this class.
            InnerDriver.NetworkNumber = myDevice.NetworkNumber;
            InnerDriver.NetworkStationNumber = myDevice.NetworkStationNumber;
            InnerDriver.TargetIOStation = myDevice.TargetIOStation;
            // Passed through for the library's own write handling; this class issues no writes
            // itself.
            InnerDriver.EnableWriteBitToWordRegister = myDevice.EnableWriteBitToWordRegister;

            // The string byte-order switch lives on the client's ByteTransform rather than on the
            // client, so the device's IsStringReverse is applied there.
            InnerDriver.ByteTransform.IsStringReverseByteWord = myDevice.IsStringReverse;


            // Connect and receive timeouts are 5000 ms each and SleepTime is 0; with
            // IsPersistentConnection set, the one pipe stays open between calls, so a pass of many
            // tag reads runs over the same link instead of reconnecting for each.
            PipeTcpNet pipe = new PipeTcpNet(myDevice.IP, myDevice.Port) { ConnectTimeOut = 5000, ReceiveTimeOut = 5000, SleepTime = 0, SocketKeepAliveTime = -1, IsPersistentConnection = true };
            InnerDriver.CommunicationPipe = pipe;
            // BulkReadDevice reads only through InnerDriverBase, so this assignment is what ties
            // the new client to the read path.
            InnerDriverBase = InnerDriver;


            return true;
        }

        #region 连接设备到驱动的 初始化 连接 断开 关闭

        /// <summary>
        /// Issues one request per tag, in sequence, then reports whether at least one tag holds a
        /// good result; N tags cost N requests per pass.
        /// </summary>
        public override bool BulkReadDevice()
        {
            // Groups and tags are visited in the enumeration order of GroupList.Values and
            // TagList.Values; with no groups or no tags the loops do nothing and the final check
            // returns false.
            foreach (MyGroup g in myDevice.GroupList.Values)
            {
                foreach (MyTag tag in g.TagList.Values)
                {
                    // Taken per tag in local time at one-second resolution, so tags in one pass
                    // can carry different stamps; it is written on failure as well, marking the
                    // last attempt rather than the last good value.
                    string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A tag whose DataType matches no case below is not read, and its result,
                    // stamp and counters stay as they were.
                    switch (tag.DataType)
                    {
                        case DataType.Bool:
                            {
                                // Each case requires tag.Value to already be an OperateResult of
                                // the matching type; for any other type the as-cast yields null
                                // and the first assignment to it throws.
                                var tmpResult = tag.Value as OperateResult<bool>;
                                var readResult = InnerDriverBase.ReadBool(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    // Success replaces Content, resets ErrorCode to 0 and adds one
                                    // to GoodTimes; every typed case below does the same.
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    // Failure sets ErrorCode to -1 but leaves Content alone, so
                                    // the last good value stays readable beside the error mark;
                                    // BadTimes goes up by one.
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Byte:
                            {
                                var tmpResult = tag.Value as OperateResult<byte>;
                                // Byte and SByte use the raw read with a length of 1 and keep only
                                // element 0 of the returned array; any further bytes are dropped.
                                var readResult = InnerDriverBase.Read(tag.AddrValue, 1);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content[0];
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.SByte:
                            {
                                var tmpResult = tag.Value as OperateResult<SByte>;
                                var readResult = InnerDriverBase.Read(tag.AddrValue, 1);
                                if (readResult.IsSuccess == true)
                                {
                                    // The cast reinterprets the byte as signed in the default
                                    // unchecked context: a raw 200 becomes -56, while 0 to 127
                                    // pass through unchanged.
                                    tmpResult.Content = (SByte)readResult.Content[0];
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Int16:
                            {
                                var tmpResult = tag.Value as OperateResult<Int16>;
                                // The address string in tag.AddrValue is handed to the library as
                                // stored; no parsing or validation happens in this class.
                                var readResult = InnerDriverBase.ReadInt16(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.UInt16:
                            {
                                var tmpResult = tag.Value as OperateResult<UInt16>;
                                var readResult = InnerDriverBase.ReadUInt16(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;

                                   
                                    
                                    // Only the UInt16 case copies the library's error text into
                                    // the tag result; in every other case Message keeps whatever
                                    // it held before.
                                    tmpResult.Message = readResult.Message;
                                }
                                break;
                            }
                        case DataType.Int32:
                            {
                                var tmpResult = tag.Value as OperateResult<Int32>;
                                // The Int32, UInt32, Int64, UInt64, Float32 and Double64 cases
                                // differ from Int16 only in the typed read called and the result
                                // type cast to.
                                var readResult = InnerDriverBase.ReadInt32(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.UInt32:
                            {
                                var tmpResult = tag.Value as OperateResult<UInt32>;
                                var readResult = InnerDriverBase.ReadUInt32(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Int64:
                            {
                                var tmpResult = tag.Value as OperateResult<Int64>;
                                var readResult = InnerDriverBase.ReadInt64(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.UInt64:
                            {
                                var tmpResult = tag.Value as OperateResult<UInt64>;
                                var readResult = InnerDriverBase.ReadUInt64(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Float32:
                            {

                                var tmpResult = tag.Value as OperateResult<float>;
                                // Float32 maps to the library's ReadFloat and an
                                // OperateResult<float>; Double64 below pairs ReadDouble with
                                // OperateResult<double>.
                                var readResult = InnerDriverBase.ReadFloat(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Double64:
                            {
                                var tmpResult = tag.Value as OperateResult<double>;
                                var readResult = InnerDriverBase.ReadDouble(tag.AddrValue);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.String:
                            {
                                var tmpResult = tag.Value as OperateResult<string>;
                                // The length argument is fixed at 1 for every string tag; no
                                // per-tag length is consulted.
                                var readResult = InnerDriverBase.ReadString(tag.AddrValue, 1);
                                if (readResult.IsSuccess == true)
                                {
                                    tmpResult.Content = readResult.Content;
                                    tmpResult.ErrorCode = 0;
                                    tag.UpdateTime = time;
                                    tag.GoodTimes++;
                                }
                                else
                                {
                                    tmpResult.ErrorCode = -1;
                                    tag.UpdateTime = time;
                                    tag.BadTimes++;
                                }
                                break;
                            }
                    }
                }
            }

            // Scans all tags again and returns true at the first ErrorCode of 0, so with three
            // tags where two failed and one succeeded the pass reports true. Tags of unhandled
            // types count too, with whatever code they kept from earlier.
            foreach (MyGroup g in myDevice.GroupList.Values)
            {
                foreach (MyTag tag in g.TagList.Values)
                {
                    if (tag.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }
            // Reached only when no tag at all holds ErrorCode 0, which includes a device with no
            // tags.
            return false;
        }
        /// <summary>
        /// Drops the link through the typed client, logs the outcome and returns
        /// ConnectClose().IsSuccess; BulkInit must have run first.
        /// </summary>
        public override bool Close()
        {
            if (InnerDriver.ConnectClose().IsSuccess)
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

        /// <summary>
        /// Opens the link to myDevice.IP and Port over the pipe set up in BulkInit, logs the
        /// endpoint with the outcome and returns ConnectServer().IsSuccess. BulkReadDevice does not
        /// call it itself.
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

        #endregion
    }
}
