/*
 * Polls one Inovance PLC that speaks its serial protocol over a TCP socket, storing each tag's
 * latest reading and status in the tag's own result object. BulkInit copies station, address base,
 * string order, series and data format from the device into an InovanceSerialOverTcp client,
 * attaches a persistent TCP pipe, and exposes the client as InnerDriverBase. BulkReadDevice reads
 * every tag of every group with the typed call for its DataType, then reports whether any tag
 * succeeded. Connect, Close and every read use state set by BulkInit, so it must be called first.
 */
using System;
using System.Collections.Generic;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Inovance;
using IxbeVex;
using DataType = IxbeVex.DataType;

namespace RealDriver.Inovance;
/// <summary>
/// Driver for one device reached by serial protocol framed over TCP. It has the same read cycle as
/// the Ethernet driver.
/// </summary>
public class RealDriverPLCInovanceSerialOverTcp : RealDriverBase
{
    public static int OneBulkMaxBytes = 100;

    /// <summary>
    /// Client built in BulkInit. Connect and Close use this field directly, and the reads use the
    /// same object via InnerDriverBase.
    /// </summary>
    InovanceSerialOverTcp InnerDriver;
    List<MyReadPair> AllReadList;
    /// <summary>
    /// Device walked by BulkReadDevice; it stays null if BulkInit received a device of another
    /// type.
    /// </summary>
    MyDevicePLCInovenceSerialOverTcp myDevice;

    public override bool BulkInit(MyDevice device)
    {
        // For a mismatched device type `as` returns null, and the first settings line then throws
        // a NullReferenceException.
        myDevice = device as MyDevicePLCInovenceSerialOverTcp;


        InnerDriver = new InovanceSerialOverTcp();

        // These settings shape how the client addresses the station and decodes words and strings,
        // so they have to match the PLC's configuration.
        InnerDriver.Station = myDevice.Station;
        InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
        InnerDriver.IsStringReverse = myDevice.IsStringReverse;
        InnerDriver.Series = myDevice.PlcType;
        InnerDriver.DataFormat = myDevice.DataFormat;
        // Connect and receive both time out after 5000 ms, and IsPersistentConnection keeps one
        // socket across requests.
        PipeTcpNet pipe = new PipeTcpNet(myDevice.IP, myDevice.Port);
        pipe.ConnectTimeOut = 5000;
        pipe.ReceiveTimeOut = 5000;
        pipe.SleepTime = 0;
        pipe.SocketKeepAliveTime = -1;
        pipe.IsPersistentConnection = true;
        // Once the pipe is attached, ConnectServer opens a socket to the device's IP and Port.
        InnerDriver.CommunicationPipe = pipe;


        // BulkReadDevice reads only through InnerDriverBase, so this assignment is what connects
        // the reads to this client.
        InnerDriverBase = InnerDriver;

        // Returns true unconditionally; setup problems surface as exceptions.
        return true;
    }


    /// <summary>
    /// Sends one request per tag and writes the result into the tag's existing value object.
    /// Returns true as soon as any tag has ErrorCode 0, and false when no tag does or there are no
    /// tags.
    /// </summary>
    public override bool BulkReadDevice()
    {
        //遍历PLCGroup
        foreach (MyGroup csGroup in myDevice.GroupList.Values)

        {

            foreach (MyTag tag in csGroup.TagList.Values)
            {
                // Computed before each read and written on both outcomes, so UpdateTime records
                // the last attempt in local time to the second.
                string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                switch (tag.DataType)
                {
                    case DataType.Bool:
                        {
                            // DataType must agree with the runtime type of tag.Value; otherwise
                            // value is null and the assignment throws a NullReferenceException
                            // that escapes this method.
                            OperateResult<bool> value = tag.Value as OperateResult<bool>;
                            OperateResult<bool> op = InnerDriverBase.ReadBool(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
                                value.ErrorCode = 0;
                                tag.UpdateTime = time;
                                // Success and failure counters are cumulative; nothing here resets
                                // them.
                                tag.GoodTimes++;

                            }
                            else
                            {

                                // A failed read leaves the previous Content in place and marks it
                                // with ErrorCode -1.
                                value.ErrorCode = -1;
                                tag.UpdateTime = time;
                                tag.BadTimes++;
                            }
                        }
                        break;
                    case DataType.Byte:
                        {
                            OperateResult<byte> value = tag.Value as OperateResult<byte>;
                            // Only the second (low) byte of the returned buffer is stored.
                            OperateResult<byte[]> op = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (op.IsSuccess)
                            {
                                // The returned buffer must hold at least two bytes for index 1;
                                // anything shorter throws IndexOutOfRangeException.
                                value.Content = op.Content[1];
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
                            OperateResult<sbyte> value = tag.Value as OperateResult<sbyte>;
                            OperateResult<byte[]> op = InnerDriverBase.Read(tag.AddrValue, 1);
                            if (op.IsSuccess)
                            {
                                // The byte is reinterpreted as signed, so 0x80 becomes -128.
                                value.Content = (sbyte)op.Content[1];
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
                            OperateResult<short> value = tag.Value as OperateResult<short>;
                            OperateResult<short> op = InnerDriverBase.ReadInt16(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<ushort> value = tag.Value as OperateResult<ushort>;
                            OperateResult<ushort> op = InnerDriverBase.ReadUInt16(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
                                value.ErrorCode = 0;
                                tag.UpdateTime = time;
                                tag.GoodTimes++;

                            }
                            else
                            {

                                value.ErrorCode = -1;
                                tag.UpdateTime = time;
                                tag.BadTimes++;
                                // The UInt16 branch is the only one that copies the library's
                                // failure message into the tag.
                                value.Message = op.Message;
                            }
                        }
                        break;
                    case DataType.Int32:
                        {
                            OperateResult<int> value = tag.Value as OperateResult<int>;
                            OperateResult<int> op = InnerDriverBase.ReadInt32(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<uint> value = tag.Value as OperateResult<uint>;
                            OperateResult<uint> op = InnerDriverBase.ReadUInt32(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<long> value = tag.Value as OperateResult<long>;
                            OperateResult<long> op = InnerDriverBase.ReadInt64(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<ulong> value = tag.Value as OperateResult<ulong>;
                            OperateResult<ulong> op = InnerDriverBase.ReadUInt64(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<float> value = tag.Value as OperateResult<float>;
                            OperateResult<float> op = InnerDriverBase.ReadFloat(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<double> value = tag.Value as OperateResult<double>;
                            OperateResult<double> op = InnerDriverBase.ReadDouble(tag.AddrValue);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
                            OperateResult<string> value = tag.Value as OperateResult<string>;
                            // String tags all use a fixed length argument of 1.
                            OperateResult<string> op = InnerDriverBase.ReadString(tag.AddrValue, 1);
                            if (op.IsSuccess)
                            {
                                value.Content = op.Content;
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
        // This pass chooses the return value and stops at the first tag with ErrorCode 0. Tags
        // with a DataType not handled above keep their earlier ErrorCode and still take part.
        foreach (MyGroup csGroup in myDevice.GroupList.Values)
        {

            foreach (MyTag tag in csGroup.TagList.Values)
            {
                if (tag.Value.ErrorCode == 0)
                    return true;
            }

        }

        // Every tag failed, or the device has no tags.
        return false;

    }

    public override bool Close()
    {
        // The library result is turned into a bool and a matching log line.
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
        // Success and failure are both logged with IP and Port to identify the device.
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
