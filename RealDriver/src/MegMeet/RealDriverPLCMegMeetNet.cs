/*
 * Polls a MegMeet PLC over a persistent TCP pipe and writes each tag's latest value, status and
 * good/bad counters back into the configured device's tag objects. BulkInit must run first. It
 * copies the device's data format, station, string-reversal and address-base settings onto a
 * MegMeetTcpNet client, attaches the pipe and exposes the client as InnerDriverBase. Connect and
 * Close open and drop that link and log the result. BulkReadDevice then walks every group and tag,
 * issues one read per tag according to its DataType, and reports whether any tag ended in a good
 * state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using HslCommunication.Profinet.MegMeet;
using IxbeVex;

namespace RealDriver.MegMeet
{
    public class RealDriverPLCMegMeetNet : RealDriverBase
    {
        /// <summary>
        /// Static, so a single value is shared by every instance of this driver.
        /// </summary>
        public static int OneBulkMaxBytes = 100;
        /// <summary>
        /// Created in BulkInit and also stored in InnerDriverBase, so both names refer to the same
        /// client object.
        /// </summary>
        MegMeetTcpNet InnerDriver;
        
        
        List<MyReadPair> AllReadList;
       
        MyDevicePLCMegMeetNet myDevice;
       

        /// <summary>
        /// Builds the client from the device settings and returns true once done. No connect call
        /// is made here; Connect does that afterwards.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {
            // The as-cast yields null for any other device type, and the first settings copy below
            // would then throw.
            this.myDevice = device as MyDevicePLCMegMeetNet;
            
            this.InnerDriver = new MegMeetTcpNet();
            this.InnerDriver.DataFormat = myDevice.DataFormat;
            this.InnerDriver.Station = myDevice.Station;
            this.InnerDriver.IsStringReverse = myDevice.IsStringReverse;
            this.InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;

                // Both timeouts are in milliseconds, so an unresponsive PLC can hold a connect or
                // a read for up to 5 seconds. The long-connection flag keeps the socket open
                // between polling cycles.
                var pip = new PipeTcpNet(myDevice.IP, myDevice.Port)
                {
                    ConnectTimeOut = 5000,
                    ReceiveTimeOut = 5000, 
                    SleepTime = 0, 
                    SocketKeepAliveTime = -1,  //选择活跃的开关
                    IsPersistentConnection = true, //选择长连接的开关
                };
                this.InnerDriver.CommunicationPipe = pip;

                // BulkReadDevice reads only through InnerDriverBase, so this assignment is what
                // routes its reads to the MegMeet client.
                this.InnerDriverBase = this.InnerDriver;

            return true;

        }

        /// <summary>
        /// Reads tags one at a time, with a separate request for each, and a failed read never
        /// stops the loop. Each branch expects tag.Value to already hold an OperateResult of the
        /// matching type; otherwise the as-cast yields null and the first assignment throws.
        /// </summary>
        public override bool BulkReadDevice()
        {
            /// 获取到一批传感器
            foreach (var group in this.myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                    // Taken per tag, so each tag is stamped with the second just before its own
                    // read, on success and failure alike.
                    string nowtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // A DataType with no case here is skipped: it gets no read and no timestamp,
                    // and its previous ErrorCode stays unchanged.
                    switch (tag.DataType)
                    {
                        case DataType.Bool:
                            var val1 = (tag.Value as OperateResult<bool>);
                            var val1read = this.InnerDriverBase.ReadBool(tag.AddrValue);
                            if (val1read.IsSuccess)
                            {
                                // ErrorCode 0 marks the tag as good, and the summary pass at the
                                // end depends on it.
                                val1.Content = val1read.Content; val1.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { val1.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.Byte:
                            var valByte = (tag.Value as OperateResult<Byte>);
                            // Requests a length of 1 and keeps only the last byte of whatever
                            // array comes back.
                            var readByte = this.InnerDriverBase.Read(tag.AddrValue, 1);
                            if (readByte.IsSuccess)
                            {
                                valByte.Content = readByte.Content[readByte.Content.Length - 1]; valByte.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valByte.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.SByte:
                            var ValInt16 = (tag.Value as OperateResult<SByte>);
                            var readshort16 = this.InnerDriverBase.Read(tag.AddrValue, 1);
                            if (readshort16.IsSuccess)
                            {
                                // Only the last (low) returned byte is kept and reinterpreted as
                                // signed, so 0xFF becomes -1 and 0x80 becomes -128.
                                ValInt16.Content = (sbyte)readshort16.Content[readshort16.Content.Length - 1];
                                ValInt16.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { ValInt16.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.Int16:
                            var valshort = (tag.Value as OperateResult<Int16>);
                            var readshort = this.InnerDriverBase.ReadInt16(tag.AddrValue);
                            if (readshort.IsSuccess)
                            {
                                valshort.Content = readshort.Content;
                                valshort.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valshort.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.UInt16:
                            var valushort = (tag.Value as OperateResult<UInt16>);
                            var readushort = this.InnerDriverBase.ReadUInt16(tag.AddrValue);
                            if (readushort.IsSuccess)
                            {
                                valushort.Content = readushort.Content; valushort.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else
                            {
                                // Only this branch also copies the library's error message onto
                                // the tag; the other branches set just the code, time and counter.
                                valushort.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1;
                                valushort.Message = readushort.Message;
                            }
                            break;
                        case DataType.Int32:
                            var valInt32 = (tag.Value as OperateResult<Int32>);
                            // Values that span several registers are assembled using the
                            // DataFormat copied in BulkInit. A wrong word order there gives
                            // scrambled numbers rather than a failed read.
                            var readInt32 = this.InnerDriverBase.ReadInt32(tag.AddrValue);
                            if (readInt32.IsSuccess)
                            {
                                valInt32.Content = readInt32.Content; valInt32.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valInt32.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.UInt32:
                            var valUInt32 = (tag.Value as OperateResult<UInt32>);
                            var readUInt32 = this.InnerDriverBase.ReadUInt32(tag.AddrValue);
                            if (readUInt32.IsSuccess)
                            {
                                valUInt32.Content = readUInt32.Content; valUInt32.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valUInt32.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.Int64:
                            var valInt64 = (tag.Value as OperateResult<Int64>);
                            var readInt64 = this.InnerDriverBase.ReadInt64(tag.AddrValue);
                            if (readInt64.IsSuccess)
                            {
                                valInt64.Content = readInt64.Content; valInt64.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valInt64.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.UInt64:
                            var valUInt64 = (tag.Value as OperateResult<UInt64>);
                            var readUInt64 = this.InnerDriverBase.ReadUInt64(tag.AddrValue);
                            if (readUInt64.IsSuccess)
                            {
                                valUInt64.Content = readUInt64.Content; valUInt64.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valUInt64.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.Float32:
                            var valFloat = (tag.Value as OperateResult<float>);
                            var readFloat = this.InnerDriverBase.ReadFloat(tag.AddrValue);
                            if (readFloat.IsSuccess)
                            {
                                valFloat.Content = readFloat.Content; valFloat.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valFloat.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.Double64:
                            var valDouble = (tag.Value as OperateResult<double>);
                            var readDouble = this.InnerDriverBase.ReadDouble(tag.AddrValue);
                            if (readDouble.IsSuccess)
                            {
                                valDouble.Content = readDouble.Content; valDouble.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valDouble.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                        case DataType.String:
                            var valString = (tag.Value as OperateResult<String>);
                            // The length argument is fixed at 1, and decoding also depends on the
                            // IsStringReverse flag set in BulkInit.
                            var readString = this.InnerDriverBase.ReadString(tag.AddrValue, 1);
                            if (readString.IsSuccess)
                            {
                                valString.Content = readString.Content; valString.ErrorCode = 0;
                                tag.UpdateTime = nowtime;
                                tag.GoodTimes += 1;
                            }
                            else { valString.ErrorCode = -1; tag.UpdateTime = nowtime; tag.BadTimes += 1; }
                            break;
                    }



                }
            }

            // Returns true as soon as any tag has ErrorCode 0, so one good tag makes the whole
            // cycle count as a success. It returns false when no tag is good, including when the
            // device has no tags.
            foreach (var group in this.myDevice.GroupList.Values)
            {
                foreach (var tag in group.TagList.Values)
                {
                    if (tag.Value.ErrorCode == 0)
                        return true;
                }
            }

            return false;
        }

        public override bool Close()
        {
            // Turns the library's close result into a boolean and a matching log line.
            if (this.InnerDriver.ConnectClose().IsSuccess)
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
            // Opens the persistent connection configured in BulkInit, so BulkInit must run first.
            // The log line includes the device's IP and port.
            if (this.InnerDriver.ConnectServer().IsSuccess)
            {
                MyLogger.Info($"ConnectServer success  {this.myDevice.IP}:{this.myDevice.Port}-----------");
                return true;
            }
            else
            {
                MyLogger.Error($"ConnectServer failed  {this.myDevice.IP}:{this.myDevice.Port}-----------");
                return false;
            }
        }

        

    }
}
