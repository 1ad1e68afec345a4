/*
 * Drives one Keyence PLC reached over TCP with the KeyenceNanoSerialOverTcp protocol, polling its
 * tags one by one. BulkInit must run first: it binds the device, sets station addressing and
 * attaches a persistent TCP pipe, then exposes the driver as InnerDriverBase. BulkReadDevice reads
 * through InnerDriverBase, and Connect and Close open and close that connection. BulkReadDevice
 * walks every group and tag, reads each tag by its data type and writes the value, status and
 * counters back into the tag's own OperateResult. A static BrowserItem helper separately lists the
 * tags of an Allen-Bradley controller at a given host and port.
 */
using HslCommunication.Core;
using HslCommunication.Core.Net;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Inovance;
using HslCommunication.Profinet.Keyence;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Siemens;
using HslCommunication.Profinet.Panasonic;

using HslCommunication.Core.Device;
using System;
using System.Collections.Generic;
using HslCommunication;
using IxbeVex;
using System.IO.Ports;
using HslCommunication.Profinet.Omron;
using System.Net.Sockets;

namespace RealDriver.Keyence
{
    public class RealDriverPLCKeyenceNanoAsciiSerialOverTcp : RealDriverBase
    {
        /// <summary>
        /// There is one driver per device, so its station settings are fixed once in BulkInit.
        /// </summary>
        KeyenceNanoSerialOverTcp InnerDriver;
        List<MyReadPair> AllReadList;

        /// <summary>
        /// The device given to BulkInit; it is null if the argument is another device type, and
        /// every later member dereferences it.
        /// </summary>
        MyDevicePLCKeyenceNanoAsciiSerialOverTcp myDevice = null;

        //外部传进来自己driver实例
        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDevicePLCKeyenceNanoAsciiSerialOverTcp;


            InnerDriver = new KeyenceNanoSerialOverTcp();


            // The station fields are set once here, because this class serves a single device and
            // does not change them afterwards.
            InnerDriver.UseStation = myDevice.UseStation;
            InnerDriver.Station    = myDevice.Station;
            

            PipeTcpNet pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // Connect and receive waits are each capped at 5000 ms, so a silent PLC fails a read
            // after about five seconds rather than blocking the poll.
            pipeTcpNet.ConnectTimeOut = 5000;
            pipeTcpNet.ReceiveTimeOut = 5000;
            pipeTcpNet.SleepTime = 0;
            pipeTcpNet.SocketKeepAliveTime = -1;
            // A persistent connection keeps the socket open between reads instead of opening one
            // per request.
            pipeTcpNet.IsPersistentConnection = true;
            InnerDriver.CommunicationPipe = pipeTcpNet;

            // BulkReadDevice reads through InnerDriverBase, so this assignment must happen before
            // any poll.
            InnerDriverBase = InnerDriver;

            return true;

        }
    

        /// <summary>
        /// Returns true when at least one tag ends the pass with ErrorCode 0, and false otherwise,
        /// including when the device has no tags. Each tag costs its own driver call, so a device
        /// with n tags makes n calls per poll.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach(MyGroup group in  myDevice.GroupList.Values)
            {

                // Tags are read one at a time in the dictionary's enumeration order, and a read
                // that throws is not caught here, so it ends the whole pass.
                foreach (MyTag tag in group.TagList.Values )
                {
                    // The timestamp is taken per tag, so tags later in the loop carry later times;
                    // success and failure both stamp it.
                    string updatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


                    // Types with no case below are skipped, and their value, time and counters
                    // stay untouched.
                    switch (tag.DataType)
                    {
                        case DataType.Bool:
                            // tag.Value must already hold an OperateResult of the matching type;
                            // otherwise the as cast gives null and the assignments below throw.
                            var resultBit = tag.Value as OperateResult<bool>;
                            var readresultBit = InnerDriverBase.ReadBool(tag.AddrValue);
                            if (readresultBit.IsSuccess)
                            {
                                resultBit.Content = readresultBit.Content;
                                resultBit.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                // GoodTimes and BadTimes only grow, so together they count every
                                // handled read of this tag.
                                tag.GoodTimes += 1;

                            }
                            else
                            {
                                // On failure the previous Content is kept; only ErrorCode -1 and
                                // BadTimes mark the read as bad.
                                resultBit.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.Byte:
                            var resultByte = tag.Value as OperateResult<byte>;
                            // This is a one-unit read, and only the first byte of the returned
                            // array is kept.
                            var readresultByte = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (readresultByte.IsSuccess)
                            {
                                resultByte.Content = readresultByte.Content[0];
                                resultByte.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultByte.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.SByte:
                            var resultsByte = tag.Value as OperateResult<sbyte>;
                            var readresultsByte = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (readresultsByte.IsSuccess)
                            {
                                // The raw byte is reinterpreted as signed, so 0xFF becomes -1 and
                                // 0x7F stays 127.
                                resultsByte.Content = (sbyte)readresultsByte.Content[0];
                                resultsByte.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                                
                            }
                            else
                            {
                                resultsByte.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.Int16:
                            var resultInt16 = tag.Value as OperateResult<Int16>;
                            // Int16 through Double64 are decoded by the driver's own byte
                            // handling, and this code copies the result without further
                            // conversion.
                            var readresultInt16 = InnerDriverBase.ReadInt16(tag.AddrValue);
                            if (readresultInt16.IsSuccess)
                            {
                                resultInt16.Content = readresultInt16.Content;
                                resultInt16.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultInt16.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.UInt16:
                            var resultUInt16 = tag.Value as OperateResult<UInt16>;
                            var readresultUInt16 = InnerDriverBase.ReadUInt16(tag.AddrValue);
                            if (readresultUInt16.IsSuccess)
                            {
                                resultUInt16.Content = readresultUInt16.Content;
                                resultUInt16.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultUInt16.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                                // Only the UInt16 case copies the driver's failure message into
                                // the tag; the other types leave Message as it was.
                                resultUInt16.Message = readresultUInt16.Message;
                            }
                            break;

                        case DataType.Int32:
                            var resultInt32 = tag.Value as OperateResult<Int32>;
                            var readresultInt32 = InnerDriverBase.ReadInt32(tag.AddrValue);
                            if (readresultInt32.IsSuccess)
                            {
                                resultInt32.Content = readresultInt32.Content;
                                resultInt32.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultInt32.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.UInt32:
                            var resultUInt32 = tag.Value as OperateResult<UInt32>;
                            var readresultUInt32 = InnerDriverBase.ReadUInt32(tag.AddrValue);
                            if (readresultUInt32.IsSuccess)
                            {
                                resultUInt32.Content = readresultUInt32.Content;
                                resultUInt32.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultUInt32.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.Int64:
                            var resultInt64 = tag.Value as OperateResult<Int64>;
                            var readresultInt64 = InnerDriverBase.ReadInt64(tag.AddrValue);
                            if (readresultInt64.IsSuccess)
                            {
                                resultInt64.Content = readresultInt64.Content;
                                resultInt64.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultInt64.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;
                        case DataType.UInt64:
                            var resultUInt64 = tag.Value as OperateResult<UInt64>;
                            var readresultUInt64 = InnerDriverBase.ReadUInt64(tag.AddrValue);
                            if (readresultUInt64.IsSuccess)
                            {
                                resultUInt64.Content = readresultUInt64.Content;
                                resultUInt64.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultUInt64.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;
                        case DataType.Float32:
                            // Float32 maps to Single, so tag.Value must be an
                            // OperateResult<Single>, not an OperateResult<Double>.
                            var resultFloat = tag.Value as OperateResult<Single>;
                            var readresultFloat = InnerDriverBase.ReadFloat(tag.AddrValue);
                            if (readresultFloat.IsSuccess)
                            {
                                resultFloat.Content = readresultFloat.Content;
                                resultFloat.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultFloat.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;
                        case DataType.Double64:
                            // Double64 needs an OperateResult<Double>; a Single result object
                            // would make the cast yield null.
                            var resultDouble = tag.Value as OperateResult<Double>;
                            var readresultDouble = InnerDriverBase.ReadDouble(tag.AddrValue);
                            if (readresultDouble.IsSuccess)
                            {
                                resultDouble.Content = readresultDouble.Content;
                                resultDouble.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultDouble.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;
                        case DataType.String:
                            var resultString = tag.Value as OperateResult<string>;
                            // The length argument is fixed at 1, so the string is read with that
                            // same length on every poll.
                            var readresultString = InnerDriverBase.ReadString(tag.AddrValue,1);
                            if (readresultString.IsSuccess)
                            {
                                resultString.Content = readresultString.Content;
                                resultString.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                resultString.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;
                    }
                } 
            }

            // This second pass checks each ErrorCode as it stands, so a tag of an unhandled type
            // counts as good if its ErrorCode was already 0 before the pass.
            foreach (MyGroup group in myDevice.GroupList.Values)
            {

                foreach (var po in group.TagList.Values)
                {
                    if (po.Value.ErrorCode == 0)
                    {
                        // The first good tag ends the check, because one success is enough for the
                        // device to report true.
                        return true;
                    }
                }
            }

            return false;
        }
        public override bool Close()
        {
            // The outcome is logged either way, and the method returns the success of ConnectClose
            // as a bool.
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
        public override bool Connect()
        {

            // Opens the TCP pipe built in BulkInit; the log names the device's IP and port.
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
        /// Enumerates the tags of an Allen-Bradley controller at node and port, using slot 0, a
        /// 5000 ms connect timeout and a 10000 ms receive timeout. It returns null if enumeration
        /// fails and otherwise one PSBrowseItem per tag with its name and type text, so an empty
        /// enumeration gives an empty list. It builds its own connection and does not use
        /// InnerDriver.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            var iJKSJ = new AllenBradleyNet()
            {
                Slot = 0
            };

            iJKSJ.CommunicationPipe = new PipeTcpNet(node, port)
            {
                ConnectTimeOut = 5000,
            };
            iJKSJ.CommunicationPipe.ReceiveTimeOut = 10000;

            OperateResult<AbTagItem[]> readResult = iJKSJ.TagEnumerator();
            // A failed enumeration gives null rather than an empty list, so callers must check for
            // null.
            if (readResult.IsSuccess == false)
            { return null; }

            var strv = readResult.Content;
            // The list is filled in enumeration order, so the items keep the controller's tag
            // order.
            List<PSBrowseItem> l = new List<PSBrowseItem>();

            foreach (var item in strv)
            {
                PSBrowseItem it = new PSBrowseItem();
                it.Name = item.Name;
                // GetTypeText gives the type as text, so PSBrowseItem carries no numeric type
                // code.
                it.DataType = item.GetTypeText();
                l.Add(it);
            }

            return l;
        }

        public static int OneBulkMaxBytes = 100;
    }

}
