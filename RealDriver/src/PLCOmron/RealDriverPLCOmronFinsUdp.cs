/*
 * Polls an Omron PLC over FINS/UDP. BulkInit copies the PLC type, the FINS header values and the
 * byte-order settings from the device into an OmronFinsUdp, attaches a UDP pipe, and exposes the
 * driver as InnerDriverBase. BulkReadDevice then visits every tag of every group, reads each one
 * with the typed call that matches its DataType, and writes the value, ErrorCode, timestamp and
 * good/bad counters into the tag. Connect and Close do nothing and report success, so BulkInit is
 * the only call that must come before reading.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using System.Net.Sockets;

namespace RealDriver.PLCOmron;

public class RealDriverPLCOmronFinsUdp : RealDriverBase
{
    /// <summary>
    /// Null until BulkInit runs; BulkReadDevice reaches it through InnerDriverBase.
    /// </summary>
    private OmronFinsUdp? InnerDriver;
    private List<MyReadPair> AllReadList;
    public static int OneBulkMaxBytes = 100;

    /// <summary>
    /// Captured by BulkInit and read on every cycle for its group/tag tree.
    /// </summary>
    private MyDevicePLCOmronFinsUdp myDevice;

    /// <summary>
    /// Precondition: device must be a MyDevicePLCOmronFinsUdp, because the as-cast gives null
    /// otherwise and the first property read throws. It always returns true.
    /// </summary>
    public override bool BulkInit(MyDevice device)
    {
        myDevice = device as MyDevicePLCOmronFinsUdp;
        InnerDriver = new();

        InnerDriver.PlcType = myDevice.PlcType;
        InnerDriver.SA1 = myDevice.SA1;
        InnerDriver.GCT = myDevice.GCT;
        InnerDriver.DA1 = myDevice.DA1;
        // SA1, GCT, DA1 and SID are copied unchanged from the device into the FINS header settings
        // that the library uses when it builds each request frame.
        InnerDriver.SID = myDevice.SID;

        // These set the word order for multi-word numbers and the in-word byte order for strings,
        // so they must match how the PLC stores its data.
        InnerDriver.ByteTransform.DataFormat = myDevice.DataFormat;
        InnerDriver.ByteTransform.IsStringReverseByteWord = myDevice.IsStringReverse;

        //自定义pipe
        var pipeTcpNet = new HslCommunication.Core.Pipe.PipeUdpNet(myDevice.IP, myDevice.Port)
        {
            ReceiveTimeOut = 5000, //接收超时时间
        };
        // The UDP pipe carries a 5000 ms receive timeout, which bounds how long each single tag
        // read can wait for a reply.
        InnerDriver.CommunicationPipe = pipeTcpNet;

        // BulkReadDevice reads only through InnerDriverBase, so without this line its reads would
        // not reach the driver configured here.
        InnerDriverBase = InnerDriver;
        return true;
    }

    /// <summary>
    /// Reads tags one request at a time, and a failure of one tag does not stop the others. It
    /// returns true as soon as any tag holds ErrorCode 0, and false when none do, including when no
    /// tags are configured.
    /// </summary>
    public override bool BulkReadDevice()
    {
        //循环通讯组
        foreach (var group in myDevice.GroupList.Values)
        {
            //循环变量
            foreach (var tag in group.TagList.Values)
            {
                // Formatted local time with one-second resolution, recorded on both success and
                // failure.
                var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                // Each branch needs tag.Value to be an OperateResult of the matching type; a
                // mismatch makes the as-cast null and the following assignment throws.
                switch (tag.DataType)
                {
                    case DataType.Bool:
                        // Success sets Content, ErrorCode 0 and one more GoodTimes. Failure sets
                        // ErrorCode -1 and one more BadTimes and keeps the previous Content. The
                        // other cases follow the same pattern.
                        var booldata = tag.Value as OperateResult<bool>;
                        var bresread = InnerDriverBase.ReadBool(tag.AddrValue);
                        if (bresread.IsSuccess)
                        {
                            booldata.Content = bresread.Content;
                            booldata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            booldata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.Byte:
                        var bytedata = tag.Value as OperateResult<byte>;
                        // Only the second (low) byte of the returned array is kept.
                        var bytresread = InnerDriverBase.Read(tag.AddrValue, 1);
                        if (bytresread.IsSuccess)
                        {
                            bytedata.Content = bytresread.Content[1];
                            bytedata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            bytedata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.SByte:
                        var sbytedata = tag.Value as OperateResult<sbyte>;
                        var sbytresread = InnerDriverBase.Read(tag.AddrValue, 1);
                        if (sbytresread.IsSuccess)
                        {
                            // The cast keeps the bit pattern, so 0x80 becomes -128.
                            sbytedata.Content = (sbyte)sbytresread.Content[1];
                            sbytedata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            sbytedata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.Int16:
                        var shortdata = tag.Value as OperateResult<short>;
                        var shortresread = InnerDriverBase.ReadInt16(tag.AddrValue);
                        if (shortresread.IsSuccess)
                        {
                            shortdata.Content = shortresread.Content;
                            shortdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            shortdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.UInt16:
                        var ushortdata = tag.Value as OperateResult<ushort>;
                        var ushortresread = InnerDriverBase.ReadUInt16(tag.AddrValue);
                        if (ushortresread.IsSuccess)
                        {
                            ushortdata.Content = ushortresread.Content;
                            ushortdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            ushortdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                            // Only the UInt16 branch carries the library's error text onto the
                            // tag.
                            ushortdata.Message = ushortresread.Message;
                        }
                        break;
                    case DataType.Int32:
                        var intdata = tag.Value as OperateResult<int>;
                        // Values wider than one PLC word are joined in the DataFormat order set in
                        // BulkInit.
                        var intresread = InnerDriverBase.ReadInt32(tag.AddrValue);
                        if (intresread.IsSuccess)
                        {
                            intdata.Content = intresread.Content;
                            intdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            intdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.UInt32:
                        var uintdata = tag.Value as OperateResult<uint>;
                        var uintresread = InnerDriverBase.ReadUInt32(tag.AddrValue);
                        if (uintresread.IsSuccess)
                        {
                            uintdata.Content = uintresread.Content;
                            uintdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            uintdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.Int64:
                        var longdata = tag.Value as OperateResult<long>;
                        var longresread = InnerDriverBase.ReadInt64(tag.AddrValue);
                        if (longresread.IsSuccess)
                        {
                            longdata.Content = longresread.Content;
                            longdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            longdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.UInt64:
                        var ulongdata = tag.Value as OperateResult<ulong>;
                        var ulongresread = InnerDriverBase.ReadUInt64(tag.AddrValue);
                        if (ulongresread.IsSuccess)
                        {
                            ulongdata.Content = ulongresread.Content;
                            ulongdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            ulongdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.Float32:
                        var floatdata = tag.Value as OperateResult<float>;
                        var floatcresread = InnerDriverBase.ReadFloat(tag.AddrValue);
                        if (floatcresread.IsSuccess)
                        {
                            floatdata.Content = floatcresread.Content;
                            floatdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            floatdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.Double64:
                        var doubledata = tag.Value as OperateResult<double>;
                        var doublecresread = InnerDriverBase.ReadDouble(tag.AddrValue);
                        if (doublecresread.IsSuccess)
                        {
                            doubledata.Content = doublecresread.Content;
                            doubledata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            doubledata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    case DataType.String:
                        var stringdata = tag.Value as OperateResult<string>;
                        // Length 1 is handed to the library unchanged, and the library decides the
                        // string's extent.
                        var stringresread = InnerDriverBase.ReadString(tag.AddrValue, 1);
                        if (stringresread.IsSuccess)
                        {
                            stringdata.Content = stringresread.Content;
                            stringdata.ErrorCode = 0;
                            tag.UpdateTime = date;
                            tag.GoodTimes += 1;
                        }
                        else
                        {
                            stringdata.ErrorCode = -1;
                            tag.UpdateTime = date;
                            tag.BadTimes += 1;
                        }
                        break;
                    // Unlisted data types get no read, and their ErrorCode and counters keep their
                    // earlier values.
                    default:
                        break;
                }
            }
        }

        //判断是否全部失败
        foreach (var group in myDevice.GroupList.Values)
        {
            //循环变量
            foreach (var tag in group.TagList.Values)
            {
                // Skipped tags that still hold ErrorCode 0 from before also satisfy this check.
                // For example, 3 tags with 2 failures and 1 success gives true.
                if (tag.Value.ErrorCode == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// No link is held open, so there is nothing to close and success is always reported.
    /// </summary>
    public override bool Close()
    {
        return true;
    }

    /// <summary>
    /// Nothing is opened here; reads in BulkReadDevice go straight out through the UDP pipe set in
    /// BulkInit.
    /// </summary>
    public override bool Connect()
    {
        return true;
    }
}
