/*
 * Connects the polling layer to a XinJE PLC reached through the library's XinJESerialOverTcp
 * client, which carries serial-protocol frames over a TCP socket. BulkInit must run first. It
 * copies the device's byte format, station, addressing, string and series settings into a new
 * client, attaches a persistent TCP pipe, and publishes the client through InnerDriverBase.
 * Connect and Close then open and shut that client. BulkReadDevice walks the tags of every group
 * and reads each one with its own request. It writes the value, an ErrorCode, a timestamp and a
 * success or failure counter back into the tag, then reports whether any tag read cleanly.
 */
using HslCommunication;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.XINJE;

using IxbeVex;
namespace RealDriver.Inovance
{
    public class RealDriverPLCXinJESerialOverTcp : RealDriverBase
    {
        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// The concrete client. BulkInit also stores it in InnerDriverBase, and BulkReadDevice
        /// reads through that field, while Connect and Close call it through this one.
        /// </summary>
        XinJESerialOverTcp InnerDriver;
        List<MyReadPair> AllReadList;
        /// <summary>
        /// Set only by BulkInit. It stays null until then, and it is also null if BulkInit was
        /// given a device of a different type.
        /// </summary>
        MyDevicePLCXinJESerialOverTcp myDevice;
        /// <summary>
        /// Always returns true when it returns at all. If device is not a
        /// MyDevicePLCXinJESerialOverTcp, the as-cast yields null and the first access to myDevice
        /// throws NullReferenceException instead.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {

            this.myDevice = device as MyDevicePLCXinJESerialOverTcp;
            // Each call builds a fresh client and pipe and replaces the earlier ones in both
            // fields. This method does not close the replaced client.
            InnerDriver = new XinJESerialOverTcp();
            // These four settings control how register bytes are ordered into numbers, which
            // station each frame addresses, whether tag addresses count from zero, and whether
            // string bytes are swapped. They must match the PLC or the values decode wrongly.
            InnerDriver.DataFormat = myDevice.DataFormat;
            InnerDriver.Station = myDevice.Station;
            InnerDriver.AddressStartWithZero = myDevice.AddressStartWithZero;
            InnerDriver.IsStringReverse = myDevice.IsStringReverse;

            // PlcType from the device configuration becomes the client's Series, which selects the
            // XinJE model family the client targets.
            InnerDriver.Series = myDevice.PlcType;
            // The pipe is only created here. This method opens no connection.
            PipeTcpNet pipeTcpNet_ = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // Both timeouts are 5000 ms, and BulkReadDevice sends one request per tag, so silent
            // reads add up. For example, 20 tags that all time out can hold a single poll for
            // about 20 × 5 s = 100 s.
            pipeTcpNet_.ConnectTimeOut = 5000;
            pipeTcpNet_.ReceiveTimeOut = 5000;
            pipeTcpNet_.SleepTime = 0;
            pipeTcpNet_.SocketKeepAliveTime = -1;

            // Keeps one socket open across requests, so the many single-tag reads in a poll reuse
            // the same connection.
            pipeTcpNet_.IsPersistentConnection = true;
            InnerDriver.CommunicationPipe = pipeTcpNet_;

            // BulkReadDevice reads only through InnerDriverBase, so this assignment is what routes
            // its reads to the client built above.
            InnerDriverBase = InnerDriver;
            return true;
        }

        /// <summary>
        /// Two passes. The first reads each tag and updates it in place. The second returns true as
        /// soon as any tag has ErrorCode 0. It throws if BulkInit has not run, because myDevice and
        /// InnerDriverBase are still unset.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var item in group.TagList.Values)
                {
                    // Local time is taken once per tag, before its read, and stamped on success
                    // and failure alike. UpdateTime therefore records the last attempt, not the
                    // last good value.
                    string now = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    switch (item.DataType)
                    {
                        case DataType.Bool:
                            {
                                // If the tag's Value was not created as an OperateResult<bool>, as
                                // yields null and the first assignment below throws, ending the
                                // whole pass. Every case relies on Value matching the tag's
                                // DataType.
                                OperateResult<bool> val = item.Value as OperateResult<bool>;
                                OperateResult<bool> rt = InnerDriverBase.ReadBool(item.AddrValue);
                                // A success writes the value with ErrorCode 0 and bumps GoodTimes.
                                // A failure sets ErrorCode -1 and bumps BadTimes but leaves
                                // Content untouched, so the previous good value stays in the tag.
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }

                            }
                            break;
                        case DataType.Byte:
                            {
                                OperateResult<byte> val = item.Value as OperateResult<byte>;
                                // Asks for a length of 1 at the tag's address. The index below
                                // needs at least two returned bytes, and a shorter array throws
                                // IndexOutOfRangeException.
                                OperateResult<byte[]> rt = InnerDriverBase.Read(item.AddrValue, 1);
                                if (rt.IsSuccess)
                                {
                                    // Only the second (low) returned byte is kept, whatever the client
                                    // returns for a length of 1 at this address.
                                    val.Content = rt.Content[1];
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }

                            }
                            break;
                        case DataType.SByte:
                            {
                                OperateResult<sbyte> val = item.Value as OperateResult<sbyte>;
                                OperateResult<byte[]> rt = InnerDriverBase.Read(item.AddrValue, 1);
                                if (rt.IsSuccess)
                                {
                                    // Same read and byte as the Byte case, reinterpreted as
                                    // signed. For example, 0xFF becomes -1 and 0x7F stays 127.
                                    val.Content = (sbyte)rt.Content[1];
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }

                            }
                            break;
                        case DataType.Int16:
                            {
                                OperateResult<Int16> val = item.Value as OperateResult<Int16>;
                                // The typed reads from here on rely on the client to assemble
                                // registers using the DataFormat copied in BulkInit.
                                OperateResult<Int16> rt = InnerDriverBase.ReadInt16(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }

                            }
                            break;
                        case DataType.UInt16:
                            {
                                OperateResult<UInt16> val = item.Value as OperateResult<UInt16>;
                                OperateResult<UInt16> rt = InnerDriverBase.ReadUInt16(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                    // Only the UInt16 branch copies the client's error text into
                                    // the tag. The other failure branches leave Message as it was.
                                    val.Message = rt.Message;
                                }
                            }
                            break;
                        case DataType.Int32:
                            {
                                OperateResult<int> val = item.Value as OperateResult<int>;
                                OperateResult<int> rt = InnerDriverBase.ReadInt32(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        case DataType.UInt32:
                            {
                                OperateResult<UInt32> val = item.Value as OperateResult<UInt32>;
                                // Same pattern as the signed case. The value is only replaced when
                                // the read succeeds.
                                OperateResult<UInt32> rt = InnerDriverBase.ReadUInt32(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        case DataType.Int64:
                            {
                                OperateResult<Int64> val = item.Value as OperateResult<Int64>;
                                OperateResult<Int64> rt = InnerDriverBase.ReadInt64(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        case DataType.UInt64:
                            {
                                OperateResult<UInt64> val = item.Value as OperateResult<UInt64>;
                                OperateResult<UInt64> rt = InnerDriverBase.ReadUInt64(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        case DataType.Float32:
                            {
                                OperateResult<Single> val = item.Value as OperateResult<Single>;
                                // The float comes from the raw registers in the byte order given
                                // by DataFormat, so a wrong format gives a wrong number rather
                                // than a failed read.
                                OperateResult<Single> rt = InnerDriverBase.ReadFloat(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        case DataType.Double64:
                            {
                                OperateResult<Double> val = item.Value as OperateResult<Double>;
                                OperateResult<Double> rt = InnerDriverBase.ReadDouble(item.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        case DataType.String:
                            {
                                OperateResult<String> val = item.Value as OperateResult<String>;
                                // The length argument is fixed at 1 for every string tag, whatever
                                // the tag's configuration. How that length is counted is up to the
                                // client, and IsStringReverse affects how the bytes are turned
                                // into text.
                                OperateResult<string> rt = InnerDriverBase.ReadString(item.AddrValue, 1);
                                if (rt.IsSuccess)
                                {
                                    val.Content = rt.Content;
                                    val.ErrorCode = 0;
                                    item.UpdateTime = now;
                                    item.GoodTimes += 1;
                                }
                                else
                                {
                                    val.ErrorCode = -1;
                                    item.UpdateTime = now;
                                    item.BadTimes += 1;
                                }
                            }
                            break;
                        // Types without a case are skipped entirely. They get no read and no
                        // counter or timestamp change, and their old ErrorCode still counts in the
                        // check below.
                        default:
                            break;
                    }
                }
            }

            // Example: with three tags where two reads fail and one succeeds, the result is true.
            // If every ErrorCode is nonzero, or there are no groups or tags at all, the method
            // reaches the end and returns false.
            foreach (var group in myDevice.GroupList.Values)
            {
                foreach (var item in group.TagList.Values)
                {
                    if (item.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Closes the client's connection and logs the outcome. InnerDriver is null before
        /// BulkInit, so calling this first throws.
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
        /// Opens the connection set up in BulkInit and logs the device address. A false result
        /// leaves the client in place, so a caller may retry Connect.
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

    }



}
