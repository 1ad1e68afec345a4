/*
 * Polls a MegMeet PLC over a TCP socket and writes each configured tag's latest value and health
 * into the device model. BulkInit must run first: it casts the device, copies its format and
 * station settings onto a MegMeetSerialOverTcp driver, gives that driver a persistent TCP pipe,
 * and stores it in InnerDriverBase. Connect and Close open and close that connection and log the
 * outcome. BulkReadDevice walks every group and tag, reads one value per tag through
 * InnerDriverBase, and updates the tag's result object and counters. A separate static helper
 * lists the tags of an Allen-Bradley controller for browsing and shares no state with the rest.
 */
using System;
using System.Collections.Generic;
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.MegMeet;
using IxbeVex;

namespace RealDriver.MegMeet
{
    /// <summary>
    /// Holds one driver instance per device: the state set in BulkInit is reused by every later
    /// call, so an object of this class serves a single device.
    /// </summary>
    public class RealDriverPLCMegMeetSerialOverTcp : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// The concrete MegMeet driver. Connect and Close call it directly, and after BulkInit
        /// InnerDriverBase refers to this same object, so reads use the same pipe.
        /// </summary>
        MegMeetSerialOverTcp InnerDriver;

        List<MyReadPair> AllReadList;

        /// <summary>
        /// Source of the IP, port, format settings and the group and tag tree that every method
        /// reads after BulkInit.
        /// </summary>
        MyDevicePLCMegMeetSerialOverTcp myDevice;

        public override bool BulkInit(MyDevice device)
        {
            // The device passed in must be a MyDevicePLCMegMeetSerialOverTcp, since its fields
            // are read straight after this cast.
            myDevice = device as MyDevicePLCMegMeetSerialOverTcp;
            InnerDriver = new MegMeetSerialOverTcp();
            // If the cast above gave null, this line throws NullReferenceException. These four
            // settings are copied once, so the driver uses the values myDevice held when BulkInit
            // ran.
            InnerDriver.DataFormat = myDevice.DataFormat; 
            InnerDriver.Station = myDevice.Station;
            InnerDriver.IsStringReverse = myDevice.IsStringReverse;
            InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;

            // BulkInit only configures the pipe and opens no connection; Connect calls
            // ConnectServer to do that.
            PipeTcpNet pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);
            pipeTcpNet.ConnectTimeOut = 5000; //建立连接的超时时间，提供5秒
            pipeTcpNet.ReceiveTimeOut = 5000;//如果建立连接成功了，那么接收数据的超时时间就为5秒
            pipeTcpNet.SleepTime = 0; //发送和接收动作间隔休息时间
            pipeTcpNet.SocketKeepAliveTime = -1;
            pipeTcpNet.IsPersistentConnection = true; //保持持续的连接
            InnerDriver.CommunicationPipe = pipeTcpNet;

            // BulkReadDevice reads only through InnerDriverBase, so it must be assigned before any
            // read. BulkInit returns true without checking whether anything succeeded.
            InnerDriverBase = InnerDriver;
            return true;
        }

        /// <summary>
        /// Reads each tag of each group one at a time, with one driver call per tag, then reports
        /// whether at least one tag currently has a good value.
        /// </summary>
        public override bool BulkReadDevice()
        {
            //标签赋值
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                    // Taken per tag at one-second resolution and stamped on both success and
                    // failure, so UpdateTime shows when the tag was last tried, not when it was
                    // last read successfully.
                    string updateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Each case expects tag.Value to already hold an OperateResult of the matching
                    // type. If it does not, the as-cast yields null and the first assignment
                    // throws, which ends the whole pass. A DataType outside these cases is skipped
                    // and its value is left untouched.
                    switch (tag.DataType)
                    {
                        case DataType.Bool:
                            OperateResult<bool> p1 = tag.Value as OperateResult<bool>;
                            OperateResult<bool> r1 = InnerDriverBase.ReadBool(tag.AddrValue);
                            // On success Content is replaced and ErrorCode is set to 0. On failure
                            // Content keeps the last good value and only ErrorCode becomes -1, so
                            // readers must check ErrorCode before trusting Content. Every case
                            // below follows this pattern.
                            if (r1.IsSuccess)
                            {
                                p1.Content = r1.Content;
                                p1.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p1.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.Byte:
                            OperateResult<byte> p2 = tag.Value as OperateResult<byte>;
                            // This reads one unit at the address and keeps only the second (low) byte of
                            // the returned array.
                            OperateResult<byte[]> r2 = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (r2.IsSuccess)
                            {
                                p2.Content = r2.Content[1];
                                p2.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p2.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.SByte:
                            OperateResult<sbyte> p3 = tag.Value as OperateResult<sbyte>;
                            OperateResult<byte[]> r3 = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (r3.IsSuccess)
                            {
                                // Uses the same one-unit read as Byte, and the cast reinterprets
                                // the kept byte as signed, so 200 becomes -56.
                                p3.Content = (sbyte)r3.Content[1];
                                p3.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p3.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.Int16:
                            OperateResult<Int16> p4 = tag.Value as OperateResult<Int16>;
                            OperateResult<Int16> r4 = InnerDriverBase.ReadInt16(tag.AddrValue);
                            if (r4.IsSuccess)
                            {
                                p4.Content = r4.Content;
                                p4.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p4.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.UInt16:
                            OperateResult<UInt16> p5 = tag.Value as OperateResult<ushort>;
                            OperateResult<ushort> r5 = InnerDriverBase.ReadUInt16(tag.AddrValue);
                            if (r5.IsSuccess)
                            {
                                p5.Content = r5.Content;
                                p5.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p5.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                                // Only this case copies the driver's error message onto the tag's
                                // result; the other cases leave Message unchanged.
                                p5.Message = r5.Message;
                            }
                            break;

                        // The 32- and 64-bit integer and floating cases each span several PLC
                        // words, whose order follows the DataFormat copied in BulkInit.
                        case DataType.Int32:
                            OperateResult<Int32> p6 = tag.Value as OperateResult<Int32>;
                            OperateResult<Int32> r6 = InnerDriverBase.ReadInt32(tag.AddrValue);
                            if (r6.IsSuccess)
                            {
                                p6.Content = r6.Content;
                                p6.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p6.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.UInt32:
                            OperateResult<UInt32> p7 = tag.Value as OperateResult<UInt32>;
                            OperateResult<UInt32> r7 = InnerDriverBase.ReadUInt32(tag.AddrValue);
                            if (r7.IsSuccess)
                            {
                                p7.Content = r7.Content;
                                p7.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p7.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.Int64:
                            OperateResult<Int64> p8 = tag.Value as OperateResult<Int64>;
                            OperateResult<Int64> r8 = InnerDriverBase.ReadInt64(tag.AddrValue);
                            if (r8.IsSuccess)
                            {
                                p8.Content = r8.Content;
                                p8.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p8.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.UInt64:
                            OperateResult<UInt64> p9 = tag.Value as OperateResult<UInt64>;
                            OperateResult<UInt64> r9 = InnerDriverBase.ReadUInt64(tag.AddrValue);
                            if (r9.IsSuccess)
                            {
                                p9.Content = r9.Content;
                                p9.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p9.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.Float32:
                            OperateResult<float> p10 = tag.Value as OperateResult<float>;
                            OperateResult<float> r10 = InnerDriverBase.ReadFloat(tag.AddrValue);
                            if (r10.IsSuccess)
                            {
                                p10.Content = r10.Content;
                                p10.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p10.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;

                        case DataType.Double64:
                            OperateResult<double> p11 = tag.Value as OperateResult<double>;
                            OperateResult<double> r11 = InnerDriverBase.ReadDouble(tag.AddrValue);
                            if (r11.IsSuccess)
                            {
                                p11.Content = r11.Content;
                                p11.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p11.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;


                        case DataType.String:
                            OperateResult<string> p12 = tag.Value as OperateResult<string>;
                            // The length argument is fixed at 1 for every string tag.
                            OperateResult<string> r12 = InnerDriverBase.ReadString(tag.AddrValue, 1);
                            if (r12.IsSuccess)
                            {
                                p12.Content = r12.Content;
                                p12.ErrorCode = 0;
                                tag.UpdateTime = updateTime;
                                tag.GoodTimes++;
                            }
                            else
                            {
                                p12.ErrorCode = -1;
                                tag.UpdateTime = updateTime;
                                tag.BadTimes++;
                            }
                            break;
                    }
                }
            }

            // Returns true at the first tag whose value has ErrorCode 0, and false when no tag
            // qualifies or there are no tags at all. For a tag whose type was skipped above, this
            // ErrorCode comes from an earlier pass.
            foreach (MyGroup group1 in myDevice.GroupList.Values)
            {
                foreach (MyTag tag1 in group1.TagList.Values)
                {
                    if (tag1.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Closes the persistent connection, logs the result and returns the success flag of
        /// ConnectClose.
        /// </summary>
        public override bool Close()
        {
            var ret = InnerDriver.ConnectClose();
            if (ret.IsSuccess)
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
        /// Opens the TCP connection configured in BulkInit, so BulkInit must have run first or
        /// InnerDriver is null. The target IP and port are logged on both success and failure.
        /// </summary>
        public override bool Connect()
        {
            var ret = InnerDriver.ConnectServer();
            if (ret.IsSuccess)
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
        /// A static helper that does not use the MegMeet driver: it builds an Allen-Bradley client
        /// on slot 0 for the given node and port and enumerates the controller's tags. It returns
        /// null if enumeration fails, otherwise one item per tag with its name and type text, and
        /// an empty tag array gives an empty list.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            AllenBradleyNet alllRobot = new AllenBradleyNet();
            alllRobot.Slot = 0;
            alllRobot.CommunicationPipe =(new PipeTcpNet(node, port) { ConnectTimeOut = 5000, ReceiveTimeOut = 10000 } );

            // 批量读取标签
            OperateResult<AbTagItem[]> read = alllRobot.TagEnumerator();
            if (!read.IsSuccess)
            {
                return null;
            }
            AbTagItem[] tags = read.Content;

            List<PSBrowseItem> list = new List<PSBrowseItem>();
            foreach (AbTagItem tag in tags)
            {
                PSBrowseItem mitem = new PSBrowseItem();
                mitem.Name = tag.Name;
                mitem.DataType = tag.GetTypeText();
                list.Add(mitem);
            }
            return list;
        }

    }

}
