/*
 * Polls a Yokogawa PLC over TCP through the HslCommunication YokogawaLinkTcp client and writes
 * each result into the device's own tag objects. BulkInit must run first: it builds the client
 * from the device's CPU number, IP and port and stores it in both InnerDriver and the inherited
 * InnerDriverBase. Connect and Close open and close that client's connection. BulkReadDevice walks
 * every group and tag, picks a typed read from each tag's DataType, and sends one request per tag.
 * Each tag's OperateResult is updated in place with the value, an error code, a timestamp and good
 * or bad counts.
 */
using HslCommunication;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.Muji;
using HslCommunication.Reflection;
using IxbeVex;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using static System.Collections.Specialized.BitVector32;
using HslCommunication.Enthernet.Yokogawa;
using HslCommunication.Profinet.Yokogawa;
using System.Xml.Serialization;


namespace RealDriver.Yokogawa
{
    /// <summary>
    /// One instance serves one device; myDevice and InnerDriver stay null until BulkInit runs, so
    /// Connect, Close and BulkReadDevice all depend on it being called first.
    /// </summary>
    public class RealDriverPLCYokogawaLinkTcp : RealDriverBase
    {

        /// <summary>
        /// Connect and Close use this typed client directly, while BulkReadDevice reaches the same
        /// object through InnerDriverBase.
        /// </summary>
        private YokogawaLinkTcp? InnerDriver;
        private List<MyReadPair> AllReadList;
        public static int OneBulkMaxBytes = 100;
        /// <summary>
        /// Holds the connection settings and the group and tag tree that BulkReadDevice walks; in
        /// this class it is set only by BulkInit.
        /// </summary>
        private MyDevicePLCYokogawaLinkTcp? myDevice;
        public override bool BulkInit(MyDevice device)
        {
            // The device must be a MyDevicePLCYokogawaLinkTcp: with any other type the as cast
            // gives null, and reading CpuNumber on the next line throws a NullReferenceException.
            myDevice = device as MyDevicePLCYokogawaLinkTcp;
            // The CPU number comes from the device settings and is handed to the client once,
            // here.
            InnerDriver = new YokogawaLinkTcp() { CpuNumber = myDevice.CpuNumber  };
            // Connect and receive timeouts are both 5000, and IsPersistentConnection keeps the
            // connection open across reads.
            InnerDriver.CommunicationPipe = new PipeTcpNet(myDevice.IP, myDevice.Port)
            {
                ConnectTimeOut = 5000,
                ReceiveTimeOut = 5000,
                SleepTime = 0,
                SocketKeepAliveTime = -1,
                IsPersistentConnection = true,
            };
            // BulkReadDevice issues all its reads through InnerDriverBase rather than InnerDriver,
            // so this assignment is what ties those reads to the client built above.
            InnerDriverBase = InnerDriver;
            // BulkInit reports no other failure: once the cast and construction succeed it always
            // returns true.
            return true;
        }

        /// <summary>
        /// Performs one polling pass with one network request per supported tag, in the order the
        /// group and tag dictionaries yield them. It then reports whether at least one tag
        /// currently holds ErrorCode 0. A failed read does not stop the pass; it only marks that
        /// tag.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (MyGroup mg in this.myDevice.GroupList.Values)
            {
                foreach (MyTag mt in mg.TagList.Values)
                {
                    // The timestamp is taken per tag at one-second resolution, so tags in the same
                    // pass can carry different times if the pass crosses a second boundary.
                    string nowtime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // Each case expects mt.Value to already be an OperateResult of the matching
                    // type; the as cast gives null on a mismatch, so a tag's Value must have been
                    // created for its DataType.
                    switch (mt.DataType)
                    {
                        case IxbeVex.DataType.Bool:
                            {
                                OperateResult<bool> mr = mt.Value as OperateResult<bool>;
                                var rt = InnerDriverBase.ReadBool(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    // Success resets ErrorCode to 0 even if the previous pass
                                    // failed, and that 0 is what the final check in this method
                                    // looks for.
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    // On failure the previous Content is left as it was, so a
                                    // consumer must check for ErrorCode -1 before trusting the
                                    // value; UpdateTime is still refreshed and BadTimes counts the
                                    // failed attempt.
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.Byte:
                            {
                                OperateResult<Byte> mr = mt.Value as OperateResult<Byte>;
                                // Reads one unit at the address and keeps only its second (low) byte.
                                var rt = InnerDriverBase.Read(mt.AddrValue, 1);
                                if (rt.IsSuccess)
                                {
                                    // Content must hold at least two bytes for index 1 to exist;
                                    // if the returned pair is 0x12, 0x34 the tag gets 0x34.
                                    mr.Content = rt.Content[1];
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.SByte:
                            {
                                OperateResult<sbyte> mr = mt.Value as OperateResult<sbyte>;
                                var rt = InnerDriverBase.Read(mt.AddrValue, 1);
                                if (rt.IsSuccess)
                                {
                                    // The cast reinterprets that same byte as signed, so 0xFF
                                    // becomes -1 and 0x80 becomes -128.
                                    mr.Content = (sbyte)rt.Content[1];
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.Int16:
                            {
                                OperateResult<Int16> mr = mt.Value as OperateResult<Int16>;
                                var rt = InnerDriverBase.ReadInt16(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.UInt16:
                            {
                                OperateResult<UInt16> mr = mt.Value as OperateResult<UInt16>;
                                var rt = InnerDriverBase.ReadUInt16(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                    // Only this case also copies the library's error text into the
                                    // tag's result; the other types keep whatever Message they had
                                    // before.
                                    mr.Message = (rt.Message);
                                }
                                break;
                            }
                        case IxbeVex.DataType.Int32:
                            {
                                OperateResult<Int32> mr = mt.Value as OperateResult<Int32>;
                                // The 32- and 64-bit reads that follow use the same pattern, and
                                // the library's typed method decides how many PLC units each value
                                // spans and in what order they are combined.
                                var rt = InnerDriverBase.ReadInt32(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.UInt32:
                            {
                                OperateResult<UInt32> mr = mt.Value as OperateResult<UInt32>;
                                var rt = InnerDriverBase.ReadUInt32(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.Int64:
                            {
                                OperateResult<Int64> mr = mt.Value as OperateResult<Int64>;
                                var rt = InnerDriverBase.ReadInt64(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.UInt64:
                            {
                                OperateResult<UInt64> mr = mt.Value as OperateResult<UInt64>;
                                var rt = InnerDriverBase.ReadUInt64(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;

                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.Float32:
                            {
                                OperateResult<Single> mr = mt.Value as OperateResult<Single>;
                                var rt = InnerDriverBase.ReadFloat(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.Double64:
                            {
                                OperateResult<Double> mr = mt.Value as OperateResult<Double>;
                                var rt = InnerDriverBase.ReadDouble(mt.AddrValue);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        case IxbeVex.DataType.String:
                            {
                                OperateResult<string> mr = mt.Value as OperateResult<string>;
                                // The length argument is 1, so the text returned covers only that
                                // single unit counted from the address.
                                var rt = InnerDriverBase.ReadString(mt.AddrValue, 1);
                                if (rt.IsSuccess)
                                {
                                    mr.Content = rt.Content;
                                    mr.ErrorCode = 0;
                                    mt.UpdateTime = nowtime;
                                    mt.GoodTimes += 1;
                                }
                                else
                                {
                                    mr.ErrorCode =  -1;
                                    mt.UpdateTime = nowtime;
                                    mt.BadTimes += 1;
                                }
                                break;
                            }
                        // Tags of any other DataType are skipped: they get no read, no timestamp
                        // and no counter change, and their ErrorCode keeps its earlier value.
                        default:
                            break;
                    }
                }
            }
          
            // Returns true at the first tag whose ErrorCode is 0, so one good tag out of many is
            // enough. It returns false when no tag has ErrorCode 0 or the device has no tags at
            // all. A tag of an unhandled type counts here with whatever ErrorCode it already had.
            foreach (MyGroup mg in this.myDevice.GroupList.Values)
            {
                foreach (MyTag mt in mg.TagList.Values)
                {
                    // With three tags where the first failed and the second read fine, the loop
                    // returns true at the second and never looks at the third.
                    if (mt.Value.ErrorCode == 0) return true;
                   
                }
            }
           

            return false;
        }

        /// <summary>
        /// Closes the client's connection, which needs InnerDriver to have been set by BulkInit;
        /// the outcome is logged and returned without any retry.
        /// </summary>
        public override bool Close()
        {
            if (InnerDriver.ConnectClose().IsSuccess)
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
        /// Opens the connection to the IP and port stored on myDevice; a failure is only logged and
        /// returned as false, so any retry is left to the caller.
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
