/*
 * Reads tag values from a WeCon PLC over Modbus TCP into the tags' own result objects and reports
 * whether the device still answers. BulkInit must run first: it builds the ModbusTcpNet client
 * from the device's settings, attaches a persistent TCP pipe, and publishes the client through the
 * base-class InnerDriverBase field, which BulkReadDevice uses for every read. Connect and Close
 * open and shut that same client. BulkReadDevice walks every group and tag, picks the typed read
 * by the tag's DataType, and stores content plus an error code so its final scan can decide online
 * status.
 */
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using IxbeVex;

namespace RealDriver.WeCon             
{
    /// <summary>
    /// wecon TCP通讯
    /// </summary>
    public class RealDriverPLCWeConNet : RealDriverBase
    {
        /// <summary>
        /// 每次modbus最大允许读取的字节
        /// </summary>
        public static int OneBulkMaxBytes = 100;

        /// <summary>
        /// 内部驱动
        /// </summary>   
        private HslCommunication.ModBus.ModbusTcpNet InnerDriver = null!;

        /// <summary>
        /// 所有读取地址
        /// </summary>
        private List<MyReadPair> AllReadList = [];

        /// <summary>
        /// Set by BulkInit and read by BulkReadDevice and Connect; it supplies the IP, port,
        /// station and byte-order settings as well as the group and tag tree.
        /// </summary>
        private MyDevicePLCWeConNet myDevice = null!;


        /// <summary>
        /// 批量初始化
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public override bool BulkInit(MyDevice device)
        {
            // The device passed in must be a MyDevicePLCWeConNet; for any other type the as-cast
            // yields null and the property reads just below throw NullReferenceException.
            myDevice = device as MyDevicePLCWeConNet;
            // Byte order (DataFormat) and the string byte swap set here apply to every later
            // multi-register and string read, since this one client serves all tags of the device.
            InnerDriver = new HslCommunication.ModBus.ModbusTcpNet
            {
                DataFormat = myDevice.DataFormat,
                Station = myDevice.Station,
                AddressStartWithZero = myDevice.AddressStartWithZero,
                IsStringReverse = myDevice.IsStringReverse //String类型数据位反置
            };
            //设置读写保持寄存器，内部使用者不要改变
            InnerDriver.RegisteredAddressMapping(ModbusMappingAddress.WeCon_Lx5v);
            //使用HSL内部类，也可以直接使用其他通信类的，比如西门子
            PipeTcpNet pipeTcpNet = new PipeTcpNet(myDevice.IP, myDevice.Port)
            {
                ConnectTimeOut = 5000, //连接超时时间毫秒
                ReceiveTimeOut = 5000, //连接接收超时时间毫秒
                SleepTime = 0,         //采样间隔，单位毫秒
                SocketKeepAliveTime = -1, //长连接心跳时间，默认-1
                IsPersistentConnection = true  //是否长连接
            };
            // The pipe carries host, port and timeouts, and IsPersistentConnection keeps the
            // socket opened by Connect between reads; the assignment just after publishes the
            // client to the base class, and BulkReadDevice reads only through that field, so a
            // read before BulkInit has no client to go through.
            InnerDriver.CommunicationPipe = pipeTcpNet;
            //把内层通讯设置对象赋值给上次的对象地址
            InnerDriverBase = InnerDriver;
            // Always returns true; no connection is attempted here, so a wrong IP or port only
            // shows up later in Connect or in the reads.
            return true;
        }

        /// <summary>
        /// 批量读取
        /// </summary>
        /// <returns></returns>
        public override bool BulkReadDevice()
        {
            // Tags are read one at a time, one request per tag, so a device with N tags costs N
            // round trips per poll; a failed read result only marks that tag and the loop goes on.
            foreach (MyGroup myGroup in myDevice.GroupList.Values)
            {
                foreach (MyTag myTag in myGroup.TagList.Values)
                {
                    // The timestamp is taken per tag as second-resolution local-time text and is
                    // written on success and failure alike, so UpdateTime shows when the tag was
                    // last tried, not when it was last read well.
                    string dt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    // Each case expects myTag.Value to already be an OperateResult of the matching
                    // element type; if it is not, the as-cast gives null and the o! dereference
                    // throws, ending the whole poll. A DataType with no case leaves the tag
                    // untouched, keeping its old ErrorCode for the online check below.
                    switch (myTag.DataType)
                    {
                        case DataType.Bool:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<bool>;
                                var r = InnerDriverBase.ReadBool(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    // ErrorCode 0 is the success marker that the online scan at
                                    // the end of this method looks for.
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    // On failure Content is left as it was, so the tag keeps its
                                    // last good value while ErrorCode -1 flags it as not
                                    // refreshed.
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Byte:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<byte>;
                                // Modbus counts this length in registers, so one register (two
                                // bytes) comes back and only the second (low) byte is kept.
                                var r = InnerDriverBase.Read(myTag.AddrValue, 1);
                                if (r.IsSuccess)
                                {
                                    // Example: if the register holds 0x1234, Content comes back as
                                    // [0x12, 0x34] and the tag gets 0x34; the high byte 0x12 is
                                    // dropped.
                                    o!.Content = r.Content[1];           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.SByte:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<sbyte>;
                                var r = InnerDriverBase.Read(myTag.AddrValue, 1);
                                if (r.IsSuccess)
                                {
                                    // The cast reinterprets the kept byte as signed, so 0xFF
                                    // becomes -1 and 0x80 becomes -128.
                                    o!.Content = (sbyte)r.Content[1];           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Int16:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<short>;
                                // Int16 and UInt16 each take one 16-bit register and differ only
                                // in how the top bit is read, e.g. raw 0xFFFF gives -1 here and
                                // 65535 in the UInt16 case.
                                var r = InnerDriverBase.ReadInt16(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.UInt16:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<ushort>;
                                var r = InnerDriverBase.ReadUInt16(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                    // Only this case copies the library's failure Message onto the
                                    // tag; the other cases leave Message as it was.
                                    o.Message = r.Message;
                                }
                                break;
                            }
                        case DataType.Int32:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<int>;
                                // 32-bit values span two 16-bit registers and are reassembled in
                                // the word order given by DataFormat from BulkInit; with CDAB, for
                                // example, the second register supplies the high word.
                                var r = InnerDriverBase.ReadInt32(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.UInt32:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<uint>;
                                var r = InnerDriverBase.ReadUInt32(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Int64:
                            {
                                // 64-bit values span four registers, ordered by the same
                                // DataFormat setting.
                                var o = myTag.Value as HslCommunication.OperateResult<long>;
                                var r = InnerDriverBase.ReadInt64(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.UInt64:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<ulong>;
                                var r = InnerDriverBase.ReadUInt64(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Float32:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<float>;
                                // Float32 uses the same two-register layout as Int32, with the 32
                                // bits then taken as an IEEE 754 single.
                                var r = InnerDriverBase.ReadFloat(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.Double64:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<double>;
                                // Double64 takes four registers, read as an IEEE 754 double after
                                // the DataFormat reordering.
                                var r = InnerDriverBase.ReadDouble(myTag.AddrValue);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                        case DataType.String:
                            {
                                var o = myTag.Value as HslCommunication.OperateResult<string>;
                                // The same length of 1 is passed for every string tag;
                                // IsStringReverse from BulkInit decides the byte order within the
                                // string before it is decoded.
                                var r = InnerDriverBase.ReadString(myTag.AddrValue, 1);
                                if (r.IsSuccess)
                                {
                                    o!.Content = r.Content;           //o是source，r是返回值
                                    o.ErrorCode = 0;
                                    myTag.UpdateTime = dt;
                                    myTag.GoodTimes++;
                                }
                                else
                                {
                                    o!.ErrorCode = -1;
                                    myTag.UpdateTime = dt;
                                    myTag.BadTimes++;
                                }
                                break;
                            }
                    }
                }
            }

            //判断是否还在线：有一个成功就创建成功
            foreach (MyGroup myGroup in myDevice.GroupList.Values)
            {
                foreach (MyTag myTag in myGroup.TagList.Values)
                {
                    // The scan reads the tags' stored ErrorCode, so it also counts tags whose
                    // DataType matched no case above and kept an older 0.
                    if (myTag.Value.ErrorCode == 0)
                    {
                        return true;  //有一个成功就创建成功
                    }
                }
            }
            // Reached when every tag failed and also when the device has no groups or no tags, so
            // an empty device is reported as offline.
            return false;    //全部失败，认为设备中断
        }

        /// <summary>
        /// 关闭
        /// </summary>
        /// <returns></returns>
        public override bool Close()
        {
            // The result of shutting the client's connection is logged and mapped to true or
            // false, with no retry.
            var ret = InnerDriver.ConnectClose();
            if (ret.IsSuccess)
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
        /// 连接
        /// </summary>
        /// <returns></returns>
        public override bool Connect()
        {
            // Opens the persistent TCP connection configured in BulkInit, so BulkInit must run
            // first; the log line names the target IP and port to tell devices apart.
            var ret = InnerDriver.ConnectServer();
            if (ret.IsSuccess)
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
