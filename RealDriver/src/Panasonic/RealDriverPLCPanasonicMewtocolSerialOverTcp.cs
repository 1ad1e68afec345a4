/*
 * Polls the tags of one Panasonic PLC that speaks Mewtocol over a TCP link, using
 * HslCommunication's PanasonicMewtocolOverTcp driver, and writes each result back into the tag
 * objects. BulkInit must run first: it keeps the device, sets the driver's Station, wires a
 * persistent TCP pipe and publishes the driver as InnerDriverBase, which all reads use. Connect
 * and Close open and shut the link, and BulkReadDevice reads every tag by data type and reports
 * whether any tag ended with a good result. A separate static helper, BrowserItem, lists a
 * controller's tags through an AllenBradleyNet connection.
 */
using System;
using System.Collections.Generic;
using HslCommunication.Profinet.Panasonic;
using HslCommunication.Profinet.Omron;
using IxbeVex;
using HslCommunication.Core.Pipe;
using HslCommunication.Core;
using HslCommunication.Profinet.AllenBradley;

namespace RealDriver.Panasonic
{
    public class RealDriverPLCPanasonicMewtocolSerialOverTcp : RealDriverBase
    {
        /// <summary>
        /// Typed driver field; BulkInit stores the same instance in InnerDriverBase, so reads
        /// through InnerDriverBase and Connect or Close through this field share one connection.
        /// </summary>
        PanasonicMewtocolOverTcp InnerDriver;
        List<MyReadPair> AllReadList;

        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// Set only by BulkInit; until then it is null, and Connect and BulkReadDevice would fail
        /// on it.
        /// </summary>
        MyDevicePLCPanasonicMewtocolSerialOverTcp myDevice;
        /// <summary>
        /// Casts with as, so a device of any other type leaves myDevice null and reading Station
        /// below throws NullReferenceException. Returns true after configuring objects and leaves
        /// opening the link to Connect.
        /// </summary>
        public override bool BulkInit(MyDevice device)
        {
            myDevice = device as MyDevicePLCPanasonicMewtocolSerialOverTcp;
            // The constructor value is replaced on the next line by the device's own Station, so
            // the driver uses the configured station rather than 0xEE.
            InnerDriver = new PanasonicMewtocolOverTcp(0xEE);
            InnerDriver.Station = myDevice.Station;
            PipeTcpNet pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port);
            // A 5000 ms connect and receive timeout bounds how long one unreachable PLC or one
            // unanswered read can block the polling pass.
            pipeTcpNet.ConnectTimeOut = 5000;
            pipeTcpNet.ReceiveTimeOut = 5000;
            pipeTcpNet.SleepTime = 0;
            pipeTcpNet.SocketKeepAliveTime = -1;
            // The link is kept open between requests, which matters because BulkReadDevice sends a
            // separate request for each tag.
            pipeTcpNet.IsPersistentConnection = true;
            InnerDriver.CommunicationPipe = pipeTcpNet;
            // Without this assignment, the reads in BulkReadDevice, which all go through
            // InnerDriverBase, would not reach this driver.
            this.InnerDriverBase = InnerDriver;
            return true;
        }
        /// <summary>
        /// Makes one read per tag, walking groups and then tags in their dictionaries' value order;
        /// for instance, 2 groups of 25 tags mean 50 requests per call. A failed read is recorded
        /// on its tag, and the loop continues with the next one.
        /// </summary>
        public override bool BulkReadDevice()
        {
            foreach (MyGroup grp in myDevice.GroupList.Values)
            {
                foreach (MyTag var in grp.TagList.Values)
                {
                    // Taken per tag just before the read and written on both outcomes, so
                    // UpdateTime shows when the tag was last tried, not when it last succeeded.
                    string UpdateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    switch (var.DataType)
                    {
                        case IxbeVex.DataType.Bool:
                            {
                                // The tag's Value must already be an OperateResult<bool>; a
                                // mismatch makes result1 null, and the next assignment throws. The
                                // object is changed in place rather than replaced, so holders of
                                // the reference see each update.
                                HslCommunication.OperateResult<bool> result1 = var.Value as HslCommunication.OperateResult<bool>;
                                HslCommunication.OperateResult<bool> result2 = this.InnerDriverBase.ReadBool(var.AddrValue);
                                if (result2.IsSuccess)
                                {
                                    // Success copies the fresh value and sets ErrorCode to 0,
                                    // which is the flag the summary loop at the end tests.
                                    result1.Content = result2.Content;
                                    result1.ErrorCode = 0;
                                    var.UpdateTime = UpdateTime;
                                    var.GoodTimes++;
                                }
                                else
                                {
                                    // Failure sets ErrorCode to -1 but leaves Content untouched,
                                    // so the last good value stays readable and only ErrorCode
                                    // says it is stale.
                                    result1.ErrorCode = -1;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Byte:
                            {
                                HslCommunication.OperateResult<byte> result1 = var.Value as HslCommunication.OperateResult<byte>;
                                // A one-element raw read; only index 0 of the returned array
                                // becomes the tag value.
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
                                    // In the default unchecked context this cast wraps
                                    // out-of-range bytes, so 128 reads as -128 and 250 as -6.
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
                                // The typed reads from here on leave the decoding of PLC words
                                // into the value, including word and byte order, to the driver.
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
                                    // This is the one branch that also copies result2.Message, so
                                    // only UInt16 tags carry the library's failure text on their
                                    // result.
                                    result1.Message = result2.Message;
                                    var.UpdateTime = UpdateTime;
                                    var.BadTimes++;
                                }
                            }
                            break;
                        case IxbeVex.DataType.Int32:
                            {
                                HslCommunication.OperateResult<Int32> result1 = var.Value as HslCommunication.OperateResult<Int32>;
                                // Int32 through Double64 repeat the same pattern with the matching
                                // typed read, so any change to success or failure handling has to
                                // be made in each branch.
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
                                // ReadString is called with a length argument of 1, so every
                                // string tag is read with that same fixed length regardless of its
                                // address.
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
                        // Any other data type is not read at all, and its tag's time, counters and
                        // result stay as they were.
                        default:
                            break;
                    }
                }
            }
            // Returns true as soon as one tag in any group has ErrorCode 0, and false only when
            // none does, which includes a device with no tags. Tags skipped above are judged by
            // the ErrorCode they already held.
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
            // Closes the connection on the shared driver, maps the library result to a bool and
            // logs either outcome.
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
            // Opens the TCP link prepared in BulkInit and logs the device endpoint on both success
            // and failure.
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

        /// <summary>
        /// Lists the tags of a controller at node and port using HslCommunication's AllenBradleyNet
        /// tag enumeration, independent of any instance state. Returns null when enumeration fails
        /// and a list, possibly empty, otherwise, so callers must check for null as well as for
        /// empty.
        /// </summary>
        public static List<PSBrowseItem> BrowserItem(string node, int port)
        {
            // This local shadows the PanasonicMewtocolOverTcp field of the same name; the method
            // is static and builds its own connection.
            HslCommunication.Profinet.AllenBradley.AllenBradleyNet InnerDriver = new HslCommunication.Profinet.AllenBradley.AllenBradleyNet();
            // Slot is fixed at 0, and the pipe gets a 5000 ms connect timeout and a 10000 ms
            // receive timeout, twice the receive limit used for polling.
            InnerDriver.Slot = 0;
            InnerDriver.CommunicationPipe = new HslCommunication.Core.Pipe.PipeTcpNet(node, port) { ConnectTimeOut = 5000 };
            InnerDriver.CommunicationPipe.ReceiveTimeOut = 10000;
            HslCommunication.OperateResult<AbTagItem[]> result1 = InnerDriver.TagEnumerator();
            if (result1.IsSuccess == false)
            {
                return null;
            }
            AbTagItem[] items = result1.Content;
            List<PSBrowseItem> browseItems = new List<PSBrowseItem>();
            // All tags arrive in one array, and each becomes one browse item, in the same order.
            foreach (AbTagItem item in items)
            {
                PSBrowseItem myitem = new PSBrowseItem();
                myitem.Name = item.Name;
                // DataType holds the library's type text, not a IxbeVex.DataType value.
                myitem.DataType = item.GetTypeText();
                browseItems.Add(myitem);
            }
            return browseItems;
        }
    }
}
