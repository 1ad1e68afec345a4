/*
 * Polls a Yaskawa PLC over Memobus TCP through the HslCommunication MemobusTcpNet client and
 * copies one value per tag into that tag's existing result object. BulkInit builds the client and
 * a persistent TCP pipe from the device settings and publishes the client as InnerDriverBase.
 * Connect and Close open and shut that socket. BulkReadDevice walks every group and tag, issuing
 * one typed read request per tag and updating the tag's value, error code, timestamp and good or
 * bad counter. BulkInit has to run first, because every other method dereferences the client or
 * device it stores.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.YASKAWA;
using IxbeVex;

namespace RealDriver.Yaskawa;

/// <summary>
/// One instance serves one device; all of its state lives in the fields set by BulkInit, and tag
/// reads run one after another on the calling thread.
/// </summary>
public class RealDriverPLCYaskawaMemobusTcp : RealDriverBase
{
    /// <summary>
    /// Typed Memobus TCP client; the same object is also stored in InnerDriverBase, which
    /// BulkReadDevice reads through, while Connect and Close call this field directly.
    /// </summary>
    private MemobusTcpNet InnerDriver;

    private List<MyReadPair> AllReadList;
    public static int OneBulkMaxBytes = 100;
    /// <summary>
    /// Device settings (IP, port, CPU numbers, byte order, groups and tags) taken from the generic
    /// device in BulkInit; null until then.
    /// </summary>
    private MyDevicePLCYaskawaMemobusTcp myDevice;

    /// <summary>
    /// Returns true unconditionally and makes no network call, so a wrong IP or port only shows up
    /// later in Connect or in a read.
    /// </summary>
    public override bool BulkInit(MyDevice device)
    {
        // For any other device type `as` yields null, and the next line then throws
        // NullReferenceException rather than returning false.
        myDevice = device as MyDevicePLCYaskawaMemobusTcp;
        InnerDriver = new MemobusTcpNet();
        InnerDriver.CpuFrom = myDevice.CpuFrom;
        InnerDriver.CpuTo = myDevice.CpuTo;
        InnerDriver.ByteTransform.DataFormat = myDevice.DataFormat;//内部对字节数据的上下高低位应该都等于待测设备
        var pipe = new PipeTcpNet(myDevice.IP, myDevice.Port);
        // Timeouts are in milliseconds: 5000 allows five seconds to establish the connection and
        // five seconds for each reply.
        pipe.ConnectTimeOut = 5000;
        pipe.ReceiveTimeOut = 5000;//实测参数，其实也就通讯时间和写入效果响应时间
        pipe.SleepTime = 0;
        pipe.SocketKeepAliveTime = -1;
        // With a persistent connection one socket is kept across the tag reads, and Connect and
        // Close are the points where it is opened and shut.
        pipe.IsPersistentConnection = true;
        InnerDriver.CommunicationPipe = pipe;
        // BulkReadDevice reads only through this base-class reference, so without this assignment
        // the scan would have no client to call.
        InnerDriverBase = InnerDriver;
        return true;
    }


    /// <summary>
    /// Sends one request per tag, so a scan of N tags costs N round trips, each bounded by the 5000
    /// ms receive timeout; for example, 20 tags that all time out can hold the scan for up to about
    /// 100 seconds.
    /// </summary>
    public override bool BulkReadDevice()
    {
        foreach (var g in myDevice.GroupList.Values)
        foreach (var t in g.TagList.Values)
        {
            // The timestamp is taken per tag just before its read and is written on failure too,
            // so UpdateTime marks the last attempt, not the last good value, at one-second
            // resolution.
            var updateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // A DataType with no case here is skipped: no request is sent, no counter changes, and
            // the tag keeps whatever ErrorCode it already had.
            switch (t.DataType)
            {
                case DataType.Bool:
                    // Each case casts t.Value to the OperateResult of the matching CLR type; if
                    // the tag was built with a different result type, the cast gives null and the
                    // first assignment to it throws.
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
                        // Failure sets ErrorCode to -1 but leaves Content at the last good value,
                        // so consumers must check ErrorCode before trusting Content.
                        rBoolValue.ErrorCode = -1;
                        t.UpdateTime = updateTime;
                        t.BadTimes++;
                    }

                    break;
                case DataType.Byte:
                    var rByteValue = t.Value as OperateResult<byte>;
                    // Read returns a byte array, and only its second (low) byte is kept.
                    var readRes_byte = InnerDriverBase.Read(t.AddrValue, 1);
                    if (readRes_byte.IsSuccess)
                    {
                        // Indexing [1] needs at least two bytes in the reply; a shorter successful
                        // reply would throw IndexOutOfRangeException.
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
                        // The cast reinterprets the same byte as signed, so 0xFF becomes -1 rather
                        // than 255.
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
                    // For this and the wider types, the library builds the value from registers
                    // using the ByteTransform.DataFormat set in BulkInit.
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
                        // Only the UInt16 case copies the library's error Message into the tag;
                        // failed reads of the other types leave Message as it was.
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
                    // A 64-bit value spans four 16-bit registers, and the order of those words
                    // follows DataFormat.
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
                    // A float spans two registers, so a device whose word order differs from
                    // DataFormat yields a plausible but wrong number rather than a failed read.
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
                    // A fixed length of 1 is requested, so text held in the registers after that
                    // length is not read.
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
        // Reached only when no tag has ErrorCode 0; this includes a device with no groups or tags,
        // which therefore reports a failed scan.
        return false; //都失败的则认为这一轮扫描失败                
    }

    /// <summary>
    /// Logs the outcome of ConnectClose and returns it as a bool; the failure log does not include
    /// the result's Message.
    /// </summary>
    public override bool Close()
    {
        var connectCloseResult = InnerDriver.ConnectClose();
        if (connectCloseResult.IsSuccess)
        {
            MyLogger.Info($"ConnectClose success-----------");
            return true;
        }

        MyLogger.Error($"ConnectClose failed-----------");
        return false;
    }

    /// <summary>
    /// Opens the persistent socket to myDevice.IP:Port within the 5000 ms ConnectTimeOut and logs
    /// the endpoint either way; on failure the result's Message is neither logged nor returned.
    /// </summary>
    public override bool Connect()
    {
        var connectServerResult = InnerDriver.ConnectServer();
        if (connectServerResult.IsSuccess)
        {
            MyLogger.Info($"ConnectServer success  {myDevice.IP}:{myDevice.Port}-----------");
            return true;
        }

        MyLogger.Error($"ConnectServer failed  {myDevice.IP}:{myDevice.Port}-----------");
        return false;
    }
}
