/*
 * Reads the tags of one PLC device over a TCP link through HslCommunication's PanasonicMcNet
 * driver and stores each result back into the tag objects. BulkInit must run first: it keeps the
 * device, builds the driver and its persistent TCP pipe, and publishes the driver as
 * InnerDriverBase, which every read goes through. Connect and Close then open and shut that pipe.
 * BulkReadDevice walks every group and tag, reads each one by its data type, updates the tag's
 * cached OperateResult, timestamp and good or bad counters, and reports whether at least one tag
 * now holds a successful result.
 */
using System;
using System.Collections.Generic;
using HslCommunication.Profinet.Panasonic;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using HslCommunication.Core.Pipe;
using HslCommunication.Core;

namespace RealDriver.Panasonic
{
    public class RealDriverPLCPanasonicMC3EBinaryTcp : RealDriverBase
    {
        /// <summary>
        /// Typed handle to the driver; BulkInit also stores it in InnerDriverBase, so both names
        /// refer to the same PanasonicMcNet instance and the same connection.
        /// </summary>
        PanasonicMcNet InnerDriver;
        List<MyReadPair> AllReadList;

        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// Device whose groups and tags are polled; it stays null until BulkInit runs, so Connect
        /// and BulkReadDevice depend on BulkInit having been called first.
        /// </summary>
        MyDevicePLCPanasonicMC3EBinaryTcp myDevice;
        /// <summary>
        /// Takes the device as a MyDevicePLCPanasonicMC3EBinaryTcp; if it is another type, the
        /// as-cast yields null and reading myDevice.IP below throws NullReferenceException. It only
        /// configures objects and returns true; ConnectServer is not called here but in Connect.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDevicePLCPanasonicMC3EBinaryTcp;
            InnerDriver = new PanasonicMcNet();
            PipeTcpNet pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // Both timeouts are 5000 ms, so an unreachable or silent PLC can stall a connect or a
            // single read for up to about five seconds.
            pipeTcpNet.ConnectTimeOut = 5000;
            pipeTcpNet.ReceiveTimeOut = 5000;
            pipeTcpNet.SleepTime = 0;
            pipeTcpNet.SocketKeepAliveTime = -1;
            // A persistent connection keeps one socket open across the many per-tag requests that
            // BulkReadDevice issues, instead of reconnecting for each one.
            pipeTcpNet.IsPersistentConnection = true;
            InnerDriver.CommunicationPipe = pipeTcpNet;
            // BulkReadDevice calls every read method through InnerDriverBase, so without this
            // assignment its reads would not reach this driver.
            this.InnerDriverBase = InnerDriver;
            return true;
        }
        /// <summary>
        /// Issues one request per tag, in group-then-tag order, so the number of round trips grows
        /// with the tag count; for example, 3 groups of 10 tags cost 30 reads per call. A failing
        /// tag does not stop the loop, because each branch records the failure and moves on.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (MyGroup grp in myDevice.GroupList.Values)
            {
                foreach (MyTag var in grp.TagList.Values)
                {
                    // The timestamp is taken once per tag before its read, formatted as
                    // year-month-day and 24-hour time to the second. It is stored on both success
                    // and failure, so it records the last attempt rather than the last good value.
                    string UpdateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    switch (var.DataType)
                    {
                        case IxbeVex.DataType.Bool:
                            {
                                // Each tag's Value must already hold an OperateResult of the
                                // matching type; otherwise the as-cast yields null and the
                                // assignments below throw NullReferenceException. The object is
                                // updated in place, so anything holding a reference to it sees the
                                // new value.
                                HslCommunication.OperateResult<bool> result1 = var.Value as HslCommunication.OperateResult<bool>;
                                HslCommunication.OperateResult<bool> result2 = this.InnerDriverBase.ReadBool(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    // GoodTimes and BadTimes count attempts per tag, so over time
                                    // their ratio gives that tag's read success rate.
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    // On failure only ErrorCode changes; Content keeps the value
                                    // from the last successful read, so consumers must check
                                    // ErrorCode to tell a stale value from a fresh one.
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Byte:
                            {
                                HslCommunication.OperateResult<byte> result1 = var.Value as HslCommunication.OperateResult<byte>;
                                // Byte tags are read as a raw block of length 1, and only the
                                // first byte of the returned array is kept.
                                HslCommunication.OperateResult<byte[]> result2 = this.InnerDriverBase.Read(var.AddrValue, 1);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content[0];
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.SByte:
                            {
                                HslCommunication.OperateResult<sbyte> result1 = var.Value as HslCommunication.OperateResult<sbyte>;
                                HslCommunication.OperateResult<byte[]> result2 = this.InnerDriverBase.Read(var.AddrValue, 1);
                                if (result2.IsSuccess)
                                {
                                    // In the default unchecked context this cast reinterprets the
                                    // bits, so a raw byte of 200 becomes -56 and 255 becomes -1.
                                    result1.Content = (sbyte)result2.Content[0];
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Int16:
                            {
                                HslCommunication.OperateResult<Int16> result1 = var.Value as HslCommunication.OperateResult<Int16>;
                                // ReadInt16 and the typed reads after it leave the decoding of PLC
                                // words into the value, including byte and word order, to the
                                // driver.
                                HslCommunication.OperateResult<Int16> result2 = this.InnerDriverBase.ReadInt16(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.UInt16:
                            {
                                HslCommunication.OperateResult<UInt16> result1 = var.Value as HslCommunication.OperateResult<UInt16>;
                                HslCommunication.OperateResult<UInt16> result2 = this.InnerDriverBase.ReadUInt16(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    // Only this UInt16 branch copies the library's error text into
                                    // the tag's result; the other types leave Message as it was.
                                    result1.Message = result2.Message;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Int32:
                            {
                                HslCommunication.OperateResult<Int32> result1 = var.Value as HslCommunication.OperateResult<Int32>;
                                // Int32, UInt32, Int64, UInt64, Float32 and Double64 follow the
                                // same pattern: the typed read's Content is copied on success, and
                                // only ErrorCode changes on failure.
                                HslCommunication.OperateResult<Int32> result2 = this.InnerDriverBase.ReadInt32(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.UInt32:
                            {
                                HslCommunication.OperateResult<UInt32> result1 = var.Value as HslCommunication.OperateResult<UInt32>;
                                HslCommunication.OperateResult<UInt32> result2 = this.InnerDriverBase.ReadUInt32(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Int64:
                            {
                                HslCommunication.OperateResult<Int64> result1 = var.Value as HslCommunication.OperateResult<Int64>;
                                HslCommunication.OperateResult<Int64> result2 = this.InnerDriverBase.ReadInt64(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.UInt64:
                            {
                                HslCommunication.OperateResult<UInt64> result1 = var.Value as HslCommunication.OperateResult<UInt64>;
                                HslCommunication.OperateResult<UInt64> result2 = this.InnerDriverBase.ReadUInt64(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Float32:
                            {
                                HslCommunication.OperateResult<float> result1 = var.Value as HslCommunication.OperateResult<float>;
                                HslCommunication.OperateResult<float> result2 = this.InnerDriverBase.ReadFloat(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Double64:
                            {
                                HslCommunication.OperateResult<double> result1 = var.Value as HslCommunication.OperateResult<double>;
                                HslCommunication.OperateResult<double> result2 = this.InnerDriverBase.ReadDouble(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.String:
                            {
                                HslCommunication.OperateResult<string> result1 = var.Value as HslCommunication.OperateResult<string>;
                                // ReadString is passed a length of 1, so the amount read is fixed
                                // by that argument rather than by anything on the tag.
                                HslCommunication.OperateResult<string> result2 = this.InnerDriverBase.ReadString(var.AddrValue, 1);
                                if (result2.IsSuccess)
                                {
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        // Tags with any other data type are skipped entirely: no read, no
                        // timestamp, and no change to their counters or result.
                        default:
                            break;
                    }
                }
            }
            // Reports success if at least one tag in any group has ErrorCode 0 after this pass,
            // and false when every tag failed or there are no tags. Skipped tags count with
            // whatever ErrorCode their Value already held.
            foreach (MyGroup grp in myDevice.GroupList.Values)
            {
                foreach (MyTag var in grp.TagList.Values)
                {
                    if (var.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public override bool Close()
        {
            // Returns the outcome of ConnectClose on the shared driver and logs it; it uses the
            // field directly, so BulkInit must have run.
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
            // ConnectServer opens the pipe built in BulkInit; the result is turned into a bool,
            // and the device endpoint is logged either way.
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
