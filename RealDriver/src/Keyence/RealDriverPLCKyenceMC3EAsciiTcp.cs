/*
 * Drives one Keyence PLC over TCP using the MC 3E ASCII protocol, polling its tags one at a time.
 * BulkInit must run first: it binds the device, copies the device's bit-write and string options
 * onto a KeyenceMcAsciiNet driver, attaches a persistent TCP pipe and exposes the driver as
 * InnerDriverBase. Connect and Close open and close that link and log the outcome. BulkReadDevice
 * reads every tag of every group by its data type, stores the value, status, time and good or bad
 * counts in the tag, and reports whether any tag is good.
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
    public class RealDriverPLCKyenceMC3EAsciiTcp : RealDriverBase
    {
        /// <summary>
        /// Created in BulkInit; Connect and Close use it directly, while reads go through
        /// InnerDriverBase.
        /// </summary>
        KeyenceMcAsciiNet InnerDriver;
        List<MyReadPair> AllReadList;

        /// <summary>
        /// The only device this driver serves; BulkInit sets it, and it is null if the argument is
        /// of another device type.
        /// </summary>
        MyDevicePLCKeyenceMC3EAsciiTcp myDevice = null;

        //外部传进来自己driver实例
        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDevicePLCKeyenceMC3EAsciiTcp;

            // A fresh driver is built on each call, so calling BulkInit again drops the previous
            // driver and its connection object.
            InnerDriver = new KeyenceMcAsciiNet();

            // This is set before any connection, so the driver already has the device's setting
            // when the first request is sent.
            InnerDriver.EnableWriteBitToWordRegister= myDevice.EnableWriteBitToWordRegister;

            //支持字符反转
            InnerDriver.ByteTransform.IsStringReverseByteWord = myDevice.IsStringReverse;


            PipeTcpNet pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // Connect and receive waits are each capped at 5000 ms, so an unresponsive PLC fails a
            // read after about five seconds instead of stalling the poll.
            pipeTcpNet.ConnectTimeOut = 5000;
            pipeTcpNet.ReceiveTimeOut = 5000;
            pipeTcpNet.SleepTime = 0;
            pipeTcpNet.SocketKeepAliveTime = -1;
            // The connection is kept open across reads rather than reopened for each request.
            pipeTcpNet.IsPersistentConnection = true;
            InnerDriver.CommunicationPipe = pipeTcpNet;

            // BulkReadDevice calls through InnerDriverBase, so it cannot be used until this
            // assignment runs.
            InnerDriverBase = InnerDriver;

            return true;

        }
    

        /// <summary>
        /// Issues one driver call per tag and never retries, and a read that throws is not caught
        /// here, so it aborts the remaining tags. Returns true when at least one tag has ErrorCode
        /// 0 after the pass, and false otherwise, including for a device with no groups or tags.
        /// </summary>
        public override bool BulkReadDevice()
        { 
            // Groups and tags are visited in the dictionaries' enumeration order, one request
            // after another on the single connection.
            foreach(MyGroup group in  myDevice.GroupList.Values)
            {

                foreach (MyTag tag in group.TagList.Values )
                {
                    // The time string has second resolution and is written on both success and
                    // failure.
                    string updatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");


                    // A data type with no case here leaves its tag entirely unchanged.
                    switch (tag.DataType)
                    {
                        case DataType.Bool:
                            // The cast needs tag.Value to already be an OperateResult<bool>;
                            // otherwise it yields null and the next assignment throws.
                            var resultBit = tag.Value as OperateResult<bool>;
                            var readresultBit = InnerDriverBase.ReadBool(tag.AddrValue);
                            // IsSuccess alone decides the branch, and a successful read always
                            // overwrites Content.
                            if (readresultBit.IsSuccess)
                            {
                                resultBit.Content = readresultBit.Content;
                                // ErrorCode 0 marks a good read and -1 marks a bad one; the final
                                // check below relies on that 0.
                                resultBit.ErrorCode = 0;
                                tag.UpdateTime = updatetime;
                                // GoodTimes and BadTimes only grow, so their sum counts the
                                // handled reads of this tag.
                                tag.GoodTimes += 1;

                            }
                            else
                            {
                                // A failed read keeps the last good Content, so a reader must
                                // check ErrorCode before trusting the value.
                                resultBit.ErrorCode = -1;
                                tag.UpdateTime = updatetime;
                                tag.BadTimes += 1;
                            }
                            break;

                        case DataType.Byte:
                            var resultByte = tag.Value as OperateResult<byte>;
                            // Reads one unit at the address and keeps only byte 0 of the reply.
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
                            // SByte uses the same one-unit Read as Byte; only the conversion
                            // differs.
                            var readresultsByte = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (readresultsByte.IsSuccess)
                            {
                                // The byte is reinterpreted, not range-checked, so 200 becomes -56
                                // and 100 stays 100.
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
                                // Failures are counted per tag, so BadTimes shows which addresses
                                // fail repeatedly.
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
                                // Unlike the other cases, a UInt16 failure also copies the
                                // driver's message into the tag.
                                resultUInt16.Message = readresultUInt16.Message;
                            }
                            break;

                        case DataType.Int32:
                            var resultInt32 = tag.Value as OperateResult<Int32>;
                            // Int32 through Double64 are decoded by the driver's byte handling and
                            // copied into the tag without further conversion.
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
                            // Int64 and UInt64 each go through their own driver call, so a 64-bit
                            // tag still costs a single call here.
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
                            // Float32 tags need an OperateResult<Single>; a Double result object
                            // would make the cast yield null.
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
                            var resultDouble = tag.Value as OperateResult<Double>;
                            // Double64 needs an OperateResult<Double>; a mismatch leaves the cast
                            // null, and the assignment then throws.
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
                            // The length argument is fixed at 1 on every poll.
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

            // The check reads each tag's current ErrorCode, so a tag skipped by the switch still
            // counts as good if its ErrorCode was already 0.
            foreach (MyGroup group in myDevice.GroupList.Values)
            {

                foreach (var po in group.TagList.Values)
                {
                    if (po.Value.ErrorCode == 0)
                    {
                        // One good tag is enough, so the scan stops at the first.
                        return true;
                    }
                }
            }

            return false;
        }
        public override bool Close()
        {
            // Returns whether ConnectClose succeeded and logs the outcome; InnerDriver and
            // myDevice are left in place.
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

            // Opens the pipe built in BulkInit and logs the device's IP and port for success and
            // failure alike.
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

        public static int OneBulkMaxBytes = 100;
    }

}
