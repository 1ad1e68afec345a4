/*
 * Reads a device's tags over Modbus TCP through an HslCommunication ModbusTcpNet client that uses
 * the Invt_Ts address mapping. BulkInit must run first. It takes the device settings, builds the
 * client on a persistent TCP pipe and publishes it as InnerDriverBase. BulkReadDevice, Connect and
 * Close all work through that client. BulkReadDevice walks every tag of every group, reads each
 * with the typed call that matches its DataType, and stores the value, error code, timestamp and
 * good/bad counters on the tag itself, so the tags are the state shared with callers.
 * RealDriverPLCInvtNetTest is a separate manual check that writes one address on a local server.
 */
using HslCommunication;
using HslCommunication.ModBus;
using IxbeVex;

namespace RealDriver.Invt;

/// <summary>
/// INVT just like Mudbus ,use defualt PDU
/// </summary>
public class RealDriverPLCInvtNet : RealDriverBase
{
    public static int OneBulkMaxBytes = 100;
    private ModbusTcpNet InnerDriver;
    private List<MyReadPair> AllReadList;
    private MyDevicePLCInvtNet myDevice;
    /// <summary>
    /// Builds the client from the device's byte order, station, zero-based addressing and string
    /// reversal, then attaches the pipe. It does not open the connection; that is Connect's job.
    /// </summary>
    public override bool BulkInit(MyDevice device)
    {
        // The device must be a MyDevicePLCInvtNet. Otherwise the "as" cast yields null and the
        // next statement throws a NullReferenceException.
        myDevice = device as MyDevicePLCInvtNet;
        InnerDriver = new ModbusTcpNet()
        {
            DataFormat = myDevice.DataFormat,
            Station = myDevice.Station,
            AddressStartWithZero = myDevice.AddressStartWithZero,
            IsStringReverse = myDevice.IsStringReverse
        };
        //INVT might start with ZERO
        InnerDriver.RegisteredAddressMapping(ModbusMappingAddress.Invt_Ts);
        // Timeouts are in milliseconds, so connecting and waiting for a reply each give up after 5
        // seconds.
        var pipe = new HslCommunication.Core.Pipe.PipeTcpNet(myDevice.IP, myDevice.Port);
        pipe.ConnectTimeOut = 5000;
        pipe.ReceiveTimeOut = 5000;
        pipe.SleepTime = 0;
        pipe.SocketKeepAliveTime = -1;
        // With a persistent connection, the socket opened by Connect stays open across reads
        // instead of being reopened for each request.
        pipe.IsPersistentConnection = true;
        InnerDriver.CommunicationPipe = pipe;

        // The base class keeps the same client as InnerDriverBase, and BulkReadDevice reads
        // through that reference.
        InnerDriverBase = InnerDriver;
        return true;
    }
    /// <summary>
    /// Reads every tag one request at a time, in group order and then tag order, and updates each
    /// tag's Value result in place. A failed read never stops the loop: it marks that tag and moves
    /// on.
    /// </summary>
    public override bool BulkReadDevice()
    {
        foreach (var mygroup in myDevice.GroupList.Values)
        {
            foreach (var mytag in mygroup.TagList.Values)
            {
                // The timestamp is taken per tag, before its read, as local time text. On success
                // and on failure alike it becomes UpdateTime.
                var dateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                switch (mytag.DataType)
                {
                    case DataType.Bool:
                        {
                            // Each tag's Value must already hold an OperateResult of the type
                            // matching its DataType; a mismatch makes myvalue null and the
                            // assignment below throws.
                            var myvalue = mytag.Value as OperateResult<bool>;
                            var _result = InnerDriverBase.ReadBool(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                // Content is written only on success.
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                // On failure, Content keeps the last good value, and ErrorCode -1
                                // marks it stale.
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.Byte:
                        {
                            var myvalue = mytag.Value as OperateResult<byte>;
                            // Length 1 is one 16-bit register, so two bytes come back; only the
                            // second (low) byte is kept.
                            var _result = InnerDriverBase.Read(mytag.AddrValue, 1);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content[1];
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.SByte:
                        {
                            var myvalue = mytag.Value as OperateResult<sbyte>;
                            var _result = InnerDriverBase.Read(mytag.AddrValue, 1);
                            if (_result.IsSuccess)
                            {
                                // The low byte is reinterpreted as signed, so 0xFF reads as -1 and
                                // 0x7F as 127.
                                myvalue.Content = (sbyte)_result.Content[1];
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.Int16:
                        {
                            var myvalue = mytag.Value as OperateResult<short>;
                            var _result = InnerDriverBase.ReadInt16(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.UInt16:
                        {
                            var myvalue = mytag.Value as OperateResult<ushort>;
                            var _result = InnerDriverBase.ReadUInt16(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                                // Only this branch also copies the library's failure message onto
                                // the tag.
                                myvalue.Message = _result.Message;
                            }
                            break;
                        }
                    case DataType.Int32:
                        {
                            var myvalue = mytag.Value as OperateResult<int>;
                            // A 32-bit value spans two registers, and the client joins them in the
                            // order set by DataFormat. For example, with CDAB the second register
                            // supplies the high word.
                            var _result = InnerDriverBase.ReadInt32(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.UInt32:
                        {
                            var myvalue = mytag.Value as OperateResult<uint>;
                            var _result = InnerDriverBase.ReadUInt32(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.Int64:
                        {
                            var myvalue = mytag.Value as OperateResult<long>;
                            // A 64-bit value spans four registers, joined in the DataFormat order.
                            var _result = InnerDriverBase.ReadInt64(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.UInt64:
                        {
                            var myvalue = mytag.Value as OperateResult<ulong>;
                            var _result = InnerDriverBase.ReadUInt64(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.Float32:
                        {
                            var myvalue = mytag.Value as OperateResult<float>;
                            var _result = InnerDriverBase.ReadFloat(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.Double64:
                        {
                            var myvalue = mytag.Value as OperateResult<double>;
                            var _result = InnerDriverBase.ReadDouble(mytag.AddrValue);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                    case DataType.String:
                        {
                            var myvalue = mytag.Value as OperateResult<string>;
                            // Length 1 is one register, so the string comes from two bytes, whose
                            // order depends on IsStringReverse.
                            var _result = InnerDriverBase.ReadString(mytag.AddrValue, 1);
                            if (_result.IsSuccess)
                            {
                                myvalue.Content = _result.Content;
                                myvalue.ErrorCode = 0;
                                mytag.UpdateTime = dateTime;
                                mytag.GoodTimes++;
                            }
                            else
                            {
                                myvalue.ErrorCode = -1;
                                mytag.UpdateTime = dateTime;
                                mytag.BadTimes++;
                            }
                            break;
                        }
                }
            }
        }

        //整个设备读取成功的标准为 一个数据点SUCCESS即可
        foreach (var mygroup in myDevice.GroupList.Values)
        {
            foreach (var mytag in mygroup.TagList.Values)
            {
                // For example, with three tags where only the second read succeeded, this returns
                // true on reaching that tag.
                if (mytag.Value.ErrorCode == 0)
                {
                    return true;
                }
            }
        }
        // False is returned when every tag failed, and also when the device has no groups or tags.
        return false;
    }
    /// <summary>
    /// Closes the TCP connection opened by Connect and logs the outcome; it needs BulkInit to have
    /// created the client.
    /// </summary>
    public override bool Close()
    {
        var _result = InnerDriver.ConnectClose();
        if (_result.IsSuccess)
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
    /// Opens the TCP connection with the pipe's 5-second connect timeout and logs the endpoint
    /// either way; the result is reported through the return value, not an exception.
    /// </summary>
    public override bool Connect()
    {
        var _result = InnerDriver.ConnectServer();
        if (_result.IsSuccess)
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

/// <summary>
/// A standalone check that does not use the driver above. It builds its own client with fixed
/// settings and writes one address on a local Modbus TCP server.
/// </summary>
public class RealDriverPLCInvtNetTest
{
    public static void test()
    {
        var myClient = new HslCommunication.ModBus.ModbusTcpNet()
        {
            Station = 1,
            AddressStartWithZero = true,
            IsCheckMessageId = true,
            IsStringReverse = false,
            DataFormat = HslCommunication.Core.DataFormat.CDAB,
        };
        myClient.RegisteredAddressMapping(ModbusMappingAddress.Invt_Ts);
        // Port 502 is the standard Modbus TCP port. Replies here may take up to 10 seconds.
        myClient.CommunicationPipe = new HslCommunication.Core.Pipe.PipeTcpNet("127.0.0.1", 502)
        {
            ConnectTimeOut = 5000,
            ReceiveTimeOut = 10000,
        };

        // "mx0.0" is resolved through the Invt_Ts mapping registered above, and the write result
        // is only logged.
        var writeResult = myClient.Write("mx0.0", false);
        if (writeResult.IsSuccess)
        {
            MyLogger.Info($"Write [mx0.0] success", "test");
        }
        else
        {
            MyLogger.Error($"Write [mx0.0] failed: {writeResult.Message}", "test");
        }

    }
}
