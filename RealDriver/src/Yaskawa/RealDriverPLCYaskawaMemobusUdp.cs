/*
 * Polls a Yaskawa PLC over Memobus UDP with the HslCommunication MemobusUdpNet client, using the
 * same per-tag scan as the TCP driver. BulkInit creates the client and a UDP pipe from the device
 * settings and stores the client in InnerDriverBase. BulkReadDevice then uses that reference to
 * issue one typed read per tag, filling each tag's result, error code, timestamp and good or bad
 * counter. Connect and Close do nothing and report success, so BulkInit alone prepares the driver
 * and must run before any scan.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.YASKAWA;
using IxbeVex;

namespace RealDriver.Yaskawa;

/// <summary>
/// One instance per device; the fields below are set only in BulkInit, and reads run one after
/// another on the calling thread.
/// </summary>
public class RealDriverPLCYaskawaMemobusUdp : RealDriverBase
{
    /// <summary>
    /// Typed Memobus UDP client, also reachable as InnerDriverBase, which is the reference the scan
    /// uses.
    /// </summary>
    private MemobusUdpNet InnerDriver;
    private List<MyReadPair> AllReadList;
    public static int OneBulkMaxBytes = 100;
    /// <summary>
    /// Device settings cast from the generic device in BulkInit; null until BulkInit runs.
    /// </summary>
    private MyDevicePLCYaskawaMemobusUdp myDevice;

    /// <summary>
    /// Returns true unconditionally and sends nothing, so an unreachable PLC is only noticed when a
    /// read fails.
    /// </summary>
    public override bool BulkInit(MyDevice device)
    {
        // For any other device type `as` gives null, and the next line that uses myDevice throws
        // NullReferenceException.
        myDevice = device as MyDevicePLCYaskawaMemobusUdp;
        InnerDriver = new MemobusUdpNet();
        InnerDriver.CpuFrom = myDevice.CpuFrom;
        InnerDriver.CpuTo = myDevice.CpuTo;
        InnerDriver.ByteTransform.DataFormat = myDevice.DataFormat;
        InnerDriver.ByteTransform.DataFormat = myDevice.DataFormat;
        // Only this driver sets IsStringReverseByteWord, which changes how ReadString turns
        // register bytes into text; the TCP driver leaves it at its default, so the same registers
        // can decode differently over the two transports.
        InnerDriver.ByteTransform.IsStringReverseByteWord = true;
        var pipe = new PipeUdpNet(myDevice.IP, myDevice.Port);
        // Only a 5000 ms reply wait is set, because there is no connection step to time out.
        pipe.ReceiveTimeOut = 5000;
        InnerDriver.CommunicationPipe = pipe;
        // BulkReadDevice reads only through this base reference, so it must be assigned before the
        // first scan.
        InnerDriverBase = InnerDriver;
        return true;
    }


    /// <summary>
    /// Each tag is one request and reply; a request that gets no answer waits up to the 5000 ms
    /// receive timeout before that tag counts as bad, and the scan then moves on to the next tag.
    /// </summary>
    public override bool BulkReadDevice()
    {
        foreach (var g in myDevice.GroupList.Values)
        foreach (var t in g.TagList.Values)
        {
            // Taken per tag and written on both outcomes, so UpdateTime records the last attempt,
            // not the last good value.
            var updateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A DataType without a case sends no request and leaves the tag's earlier ErrorCode in
            // place, where the final check still sees it.
            switch (t.DataType)
            {
                case DataType.Bool:
                    // The tag's Value must already be an OperateResult of the matching type;
                    // otherwise the cast yields null and setting Content throws.
                    var rBoolValue = t.Value as OperateResult<bool>;
                    var readRes_bool = InnerDriverBase.ReadBool(t.AddrValue);
                    if (readRes_bool.IsSuccess)
                    {
                        rBoolValue.Content = readRes_bool.Content;
                        rBoolValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        // Content is left at the last good value on failure; only ErrorCode -1 and
                        // BadTimes show that the read failed.
                        rBoolValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.Byte:
                    var rByteValue = t.Value as OperateResult<byte>;
                    // Only the second (low) byte of the returned array is kept.
                    var readRes_byte = InnerDriverBase.Read(t.AddrValue, 1);
                    if (readRes_byte.IsSuccess)
                    {
                        // The reply must hold at least two bytes for index 1 to exist.
                        rByteValue.Content = readRes_byte.Content[1];
                        rByteValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rByteValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.SByte:
                    var rSByteValue = t.Value as OperateResult<sbyte>;
                    var readRes_sbyte = InnerDriverBase.Read(t.AddrValue, 1);
                    if (readRes_sbyte.IsSuccess)
                    {
                        // The same byte is reinterpreted as signed, for example 0x80 becomes -128.
                        rSByteValue.Content = (sbyte)readRes_sbyte.Content[1];

                        rSByteValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rSByteValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.Int16:
                    var rShortValue = t.Value as OperateResult<short>;
                    // From here on, the library assembles each value according to the DataFormat
                    // configured in BulkInit.
                    var narr_short = InnerDriverBase.ReadInt16(t.AddrValue);
                    if (narr_short.IsSuccess)
                    {
                        rShortValue.Content = narr_short.Content;

                        rShortValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rShortValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.UInt16:
                    var rUshortValue = t.Value as OperateResult<ushort>;
                    var narr_ushort = InnerDriverBase.ReadUInt16(t.AddrValue);
                    if (narr_ushort.IsSuccess)
                    {
                        rUshortValue.Content = narr_ushort.Content;

                        rUshortValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rUshortValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                        // Only the UInt16 case stores the library's failure Message on the tag;
                        // the other cases leave Message unchanged.
                        rUshortValue.Message = narr_ushort.Message;
                    }

                    break;
                case DataType.Int32:
                    var rIntValue = t.Value as OperateResult<int>;
                    var narr_int = InnerDriverBase.ReadInt32(t.AddrValue);
                    if (narr_int.IsSuccess)
                    {
                        rIntValue.Content = narr_int.Content;

                        rIntValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rIntValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.UInt32:
                    var rUintValue = t.Value as OperateResult<uint>;
                    var narr_uint = InnerDriverBase.ReadUInt32(t.AddrValue);
                    if (narr_uint.IsSuccess)
                    {
                        rUintValue.Content = narr_uint.Content;

                        rUintValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rUintValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.Int64:
                    var rLongValue = t.Value as OperateResult<long>;
                    // 64-bit reads cover four 16-bit registers, ordered according to DataFormat.
                    var narr_long = InnerDriverBase.ReadInt64(t.AddrValue);
                    if (narr_long.IsSuccess)
                    {
                        rLongValue.Content = narr_long.Content;

                        rLongValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rLongValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.UInt64:
                    var rUlongValue = t.Value as OperateResult<ulong>;
                    var narr_ulong = InnerDriverBase.ReadUInt64(t.AddrValue);
                    if (narr_ulong.IsSuccess)
                    {
                        rUlongValue.Content = narr_ulong.Content;

                        rUlongValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rUlongValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.Float32:
                    var rFloatValue = t.Value as OperateResult<float>;
                    // Two registers form each float, so a word order that does not match the
                    // device gives a wrong value, not a read failure.
                    var narr_float = InnerDriverBase.ReadFloat(t.AddrValue);
                    if (narr_float.IsSuccess)
                    {
                        rFloatValue.Content = narr_float.Content;

                        rFloatValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rFloatValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.Double64:
                    var rDoubleValue = t.Value as OperateResult<double>;
                    var narr_double = InnerDriverBase.ReadDouble(t.AddrValue);
                    if (narr_double.IsSuccess)
                    {
                        rDoubleValue.Content = narr_double.Content;

                        rDoubleValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rDoubleValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.String:
                    var rStringValue = t.Value as OperateResult<string>;
                    // Length 1 is requested, so only that much of the string is fetched; the
                    // IsStringReverseByteWord setting applies to the decoding.
                    var readRes_string = InnerDriverBase.ReadString(t.AddrValue, 1);
                    if (readRes_string.IsSuccess)
                    {
                        rStringValue.Content = readRes_string.Content;

                        rStringValue.ErrorCode = 0;
                        t.UpdateTime = updateTime;
                        t.GoodTimes++;
                    }
                    else
                    {
                        rStringValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
            }
        }

        //循环完了所有数据,判断是否有等于0的errorcode
        foreach (var g in myDevice.GroupList.Values)
        foreach (var t in g.TagList.Values)
            if (t.Value.ErrorCode == 0)
                return true; //有成功的则认为成功                           
        // Also returned when the device has no groups or tags, because then nothing has ErrorCode
        // 0.
        return false; //都失败的则认为这一轮扫描失败                
    }

    /// <summary>
    /// Returns true without touching InnerDriver or myDevice, so it works even before BulkInit has
    /// run.
    /// </summary>
    public override bool Close()
    {
        //udp本身就是无连接的,访问变成了sendto,所以不用管这个close
        return true;
    }

    /// <summary>
    /// Success here says nothing about reachability; an unreachable PLC first shows up as failed
    /// reads in BulkReadDevice.
    /// </summary>
    public override bool Connect()
    {
        //udp本身就是无连接的,访问变成了sendto,所以不用管这个connect
        return true;
    }
}
