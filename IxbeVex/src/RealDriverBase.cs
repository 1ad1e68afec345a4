/*
 * Serves as the base class for device drivers built on an HslCommunication DeviceCommunication
 * held in InnerDriverBase. That connection must be set before any read or write. BulkReadDevice
 * walks each tag of each group of a device and reads it by its DataType from its address. It
 * copies the result into the tag's own OperateResult and updates the tag's time and good or bad
 * counters. WriteValue goes the other way: it casts the supplied OperateResult to the type named
 * by the DataType and writes its Content. Connect, Close, bulk init and browse are minimal
 * defaults for subclasses to override.
 */
using System;
using System.Collections.Concurrent;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.ModBus;

namespace IxbeVex
{
    /// <summary>
    /// 驱动基类
    /// </summary>
    public class RealDriverBase
    {
        /// <summary>
        /// 获取设备ID
        /// </summary>
        public string DeviceId { get; }

        /// <summary>
        /// 获取驱动是否已经成功连接的状态，如果异常，则返回False
        /// </summary>
        public bool IsConnected { get; protected set; }

        /// <summary>
        ///  等待服务器返回数据的超时时间
        /// </summary>
        public int Timeout { get; }

        /// <summary>
        /// 最高刷新频率，默认为0，不限制刷新频率
        /// </summary>
        public uint MinPeriod { get; }

        /// <summary>
        /// 连接对象
        /// </summary>
        public DeviceCommunication InnerDriverBase {
            get;
            set;
           }

        /// <summary>
        /// The base version only sets IsConnected and reports success without contacting a device.
        /// </summary>
        public virtual bool Connect()
        {
            IsConnected = true;
            return true;
        }

        /// <summary>
        /// The base version only clears IsConnected.
        /// </summary>
        public virtual bool Close()
        {
            IsConnected = false;
            return true;
        }

 
        /// <summary>
        /// 批量读取驱动数据
        /// </summary>
        /// <returns></returns>
        public virtual bool BulkReadDevice(MyDevice myDeviceBase)
        {
            // Each tag's Value must already hold an OperateResult of the type that matches its
            // DataType. Otherwise the as-cast gives null and the assignments below throw.
            foreach(MyGroup myGroup in myDeviceBase.GroupList.Values)
            {
                foreach( MyTag myTag in myGroup.TagList.Values)
                {
                  

                    // The timestamp is taken per tag and is updated on both success and failure.
                    string nowDateTime =  DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                    // A DataType with no case here is skipped: no read is made and no time or
                    // counter is updated.
                    switch(myTag.DataType)
                    {
                        case DataType.Bool:
                            
                            OperateResult<bool> destV_bool = myTag.Value as OperateResult<bool>;
                            // Each tag is read with its own call, and nothing is batched across
                            // tags in this method.
                            OperateResult<bool> srcV_bool = InnerDriverBase.ReadBool(myTag.AddrValue);
                            if (srcV_bool.IsSuccess)
                            {
                                // The new value is written into the tag's existing result object,
                                // so anything already holding myTag.Value sees the update.
                                destV_bool.Content = srcV_bool.Content;
                                destV_bool.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                // GoodTimes and BadTimes keep growing across passes and are not
                                // reset in this class.
                                myTag.GoodTimes++;                          
                            }
                            else
                            {
                                // On failure, Content keeps the last good value, and only
                                // ErrorCode marks it as failed.
                                destV_bool.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }

                            break;
                        case DataType.Byte:
                            OperateResult<byte> destV_byte = myTag.Value as OperateResult<byte>;
                            // Reads a length of 1 and decodes the first two returned bytes as a
                            // 16-bit word through the device's ByteTransform. The cast then keeps
                            // the low 8 bits, so a word of 258 becomes 2.
                            OperateResult<byte[]> srcV_byte = InnerDriverBase.Read(myTag.AddrValue, 1);                                                    
                            if (srcV_byte.IsSuccess)
                            {
                                destV_byte.Content = (byte)InnerDriverBase.ByteTransform.TransUInt16(srcV_byte.Content, 0);
                                destV_byte.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_byte.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.SByte:
                            OperateResult<sbyte> destV_sbyte = myTag.Value as OperateResult<sbyte>;
                            OperateResult<byte[]> srcV_sbyte = InnerDriverBase .Read(myTag.AddrValue, 1);
                             
                            if (srcV_sbyte.IsSuccess)
                            {
                                // This works like Byte but is signed: a word of 300 becomes 44,
                                // and -1 stays -1.
                                destV_sbyte.Content = (sbyte)InnerDriverBase.ByteTransform.TransInt16(srcV_sbyte.Content, 0);
                                destV_sbyte.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_sbyte.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.Int16:
                            OperateResult<Int16> destV_Int16 = myTag.Value as OperateResult<Int16>;
                            // From Int16 onward, each type uses its matching typed read, so no
                            // cast is needed.
                            OperateResult<Int16> srcV_Int16 = InnerDriverBase.ReadInt16(myTag.AddrValue);

                            if (srcV_Int16.IsSuccess)
                            {
                                destV_Int16.Content = srcV_Int16.Content;
                                destV_Int16.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_Int16.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.UInt16:
                            OperateResult<UInt16> destV_UInt16 = myTag.Value as OperateResult<UInt16>;
                            OperateResult<UInt16> srcV_UInt16 = InnerDriverBase.ReadUInt16(myTag.AddrValue);

                            if (srcV_UInt16.IsSuccess)
                            {
                                destV_UInt16.Content = srcV_UInt16.Content;
                                destV_UInt16.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_UInt16.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                                // Only the UInt16 case also copies the read's error message onto
                                // the tag value.
                                destV_UInt16.Message = srcV_UInt16.Message;
                            }
                            break;
                        case DataType.Int32:
                            OperateResult<int> destV_Int32 = myTag.Value as OperateResult<int>;
                            OperateResult<int> srcV_Int32 = InnerDriverBase.ReadInt32(myTag.AddrValue);

                            if (srcV_Int32.IsSuccess)
                            {
                                destV_Int32.Content = srcV_Int32.Content;
                                destV_Int32.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_Int32.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.UInt32:
                            OperateResult<UInt32> destV_UInt32 = myTag.Value as OperateResult<UInt32>;
                            OperateResult<UInt32> srcV_UInt32 = InnerDriverBase.ReadUInt32(myTag.AddrValue);

                            if (srcV_UInt32.IsSuccess)
                            {
                                destV_UInt32.Content = srcV_UInt32.Content;
                                destV_UInt32.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_UInt32.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.Int64:
                            OperateResult<long> destV_Int64 = myTag.Value as OperateResult<long>;
                            OperateResult<long> srcV_Int64 = InnerDriverBase.ReadInt64(myTag.AddrValue);

                            if (srcV_Int64.IsSuccess)
                            {
                                destV_Int64.Content = srcV_Int64.Content;
                                destV_Int64.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_Int64.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.UInt64:
                            OperateResult<UInt64> destV_UInt64 = myTag.Value as OperateResult<UInt64>;
                            OperateResult<UInt64> srcV_UInt64 = InnerDriverBase.ReadUInt64(myTag.AddrValue);

                            if (srcV_UInt64.IsSuccess)
                            {
                                destV_UInt64.Content = srcV_UInt64.Content;
                                destV_UInt64.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_UInt64.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.Float32:
                            OperateResult<float> destV_float = myTag.Value as OperateResult<float>;
                            OperateResult<float> srcV_float = InnerDriverBase.ReadFloat(myTag.AddrValue);

                            if (srcV_float.IsSuccess)
                            {
                                destV_float.Content = srcV_float.Content;
                                destV_float.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_float.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.Double64:
                            OperateResult<double> destV_double = myTag.Value as OperateResult<double>;
                            OperateResult<double> srcV_double = InnerDriverBase.ReadDouble(myTag.AddrValue);

                            if (srcV_double.IsSuccess)
                            {
                                destV_double.Content = srcV_double.Content;
                                destV_double.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_double.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                        case DataType.String:
                            OperateResult<string> destV_string = myTag.Value as OperateResult<string>;
                            // String tags are always requested with a length of 1.
                            OperateResult<string> srcV_string = InnerDriverBase.ReadString(myTag.AddrValue, 1);

                            if (srcV_string.IsSuccess)
                            {
                                destV_string.Content = srcV_string.Content;
                                destV_string.ErrorCode = 0;
                                myTag.UpdateTime = nowDateTime;
                                myTag.GoodTimes++;
                            }
                            else
                            {
                                destV_string.ErrorCode = -1;
                                myTag.UpdateTime = nowDateTime;
                                myTag.BadTimes++;
                            }
                            break;
                    }
                    
                }

            
            }

            //收集异常信息
            foreach (MyGroup myGroup in myDeviceBase.GroupList.Values)
            {
                // Returns true as soon as any tag has ErrorCode 0, so one good tag makes the whole
                // device read count as success. It returns false when every tag failed or the
                // device has no tags. Tags skipped above keep whatever ErrorCode they had before.
                foreach (MyTag myTag in myGroup.TagList.Values)
                {
                    if (myTag.Value.ErrorCode == 0)
                    {
                        return true;
                    }
                }
            }

            return false;

        }

        /// <summary>
        /// 批量读取 BulkInit 时给定设备的数据，由各驱动实现；基类不知道设备，什么也没读到
        /// </summary>
        public virtual bool BulkReadDevice()
        {
            return false;
        }

        /// <summary>
        /// The base channel read reports success without reading anything.
        /// </summary>
        public virtual bool BulkReadChannel()
        {
            return true;
        }


        /// <summary>
        /// Both BulkInit overloads accept any device or channel and report success without doing
        /// anything in the base class.
        /// </summary>
        public virtual bool BulkInit(MyDevice device)
        {
            return true;
        }

        public virtual bool BulkInit(MyChannel device)
        {
            return true;
        }
        /// <summary>
        /// 写设备数据
        /// </summary>
        /// <param name="adddress"></param>
        /// <param name="writeDataType"></param>
        /// <param name="newValue"></param>
        /// <returns></returns>
        public virtual OperateResult WriteValue(string adddress, DataType writeDataType, OperateResult newValue)
        {
            Type vType = newValue.GetType();

            if (vType.IsGenericType)
            {
                foreach (Type D in vType.GetGenericArguments())
                {

                }
            }

            // newValue must be an OperateResult<T> whose T matches writeDataType. A mismatch makes
            // the as-cast null and falls through to the not-supported result instead of throwing.
            switch (writeDataType)
            {
                case DataType.Bool:                  
                    OperateResult<bool> boolValue = newValue as OperateResult<bool>;
                    if(boolValue != null)
                    {
                       // The library's write result is returned as is, so a failure on the device
                       // side reaches the caller as a failed OperateResult.
                       return InnerDriverBase.Write(adddress, boolValue.Content);                       
                    }                       
                    break;
                case DataType.Byte:                  
                    OperateResult<byte> byteValue = newValue as OperateResult<byte>;
                    if (byteValue != null)
                    {
                        // Byte and SByte are widened to short so they are sent with the 16-bit
                        // write: byte 200 is written as 200 and sbyte -5 as -5.
                        return InnerDriverBase.Write(adddress, (short)byteValue.Content);
                    }
                    break;
                case DataType.SByte:                  
                    OperateResult<sbyte> sbyteValue = newValue as OperateResult<sbyte>;
                    if (sbyteValue != null)
                    {
                        return InnerDriverBase.Write(adddress,(short)sbyteValue.Content);
                    }
                    break;
                case DataType.Int16:
                    OperateResult<Int16> int16Value = newValue as OperateResult<Int16>;
                    if (int16Value != null)
                    {
                        return InnerDriverBase.Write(adddress, int16Value.Content);
                    }                 
                    break;
                case DataType.UInt16:                    
                    OperateResult<UInt16> uint16Value = newValue as OperateResult<UInt16>;
                    if(uint16Value != null)
                    {
                        return InnerDriverBase.Write(adddress, uint16Value.Content);                        
                    }                    
                    break;
                case DataType.Int32:
                    OperateResult<int> int32Value = newValue as OperateResult<int>;
                    if (int32Value != null)
                    {
                        return InnerDriverBase.Write(adddress, int32Value.Content);
                    }                  
                    break;
                case DataType.UInt32:                   
                    OperateResult<UInt32> uint32Value = newValue as OperateResult<UInt32>;
                    if(uint32Value != null)
                    {
                        return InnerDriverBase.Write(adddress, uint32Value.Content);                     
                    }                    
                    break;
                case DataType.Int64:
                    OperateResult<Int64> int64Value = newValue as OperateResult<Int64>;
                    if (int64Value != null)
                    {
                        return InnerDriverBase.Write(adddress,int64Value.Content);
                    }                    
                    break;
                case DataType.UInt64:                 
                    OperateResult<UInt64> uint64Value = newValue as OperateResult<UInt64>;
                    if(uint64Value != null)
                    {
                        return InnerDriverBase.Write(adddress, uint64Value.Content);                        
                    }                  
                    break;
                case DataType.Float32:                  
                    OperateResult<float> floatValue = newValue as OperateResult<float>;
                    if(floatValue != null)
                    {
                        return InnerDriverBase.Write(adddress,floatValue.Content);                       
                    }                   
                    break;
                case DataType.Double64:
                    OperateResult<double> doubleValue = newValue as OperateResult<Double>;
                    if (doubleValue != null)
                    {
                        return InnerDriverBase.Write(adddress, doubleValue.Content);
                    }                    
                    break;
                case DataType.String:
                    OperateResult<string> stringValue = newValue as OperateResult<string>;
                    if (stringValue != null)
                    {
                        return InnerDriverBase.Write(adddress, stringValue.Content);
                    }                   
                    break;
                default:
                    // An unlisted DataType returns a failed OperateResult carrying the library's
                    // not-supported message.
                    return new OperateResult(StringResources.Language.NotSupportedFunction);
            }
            // This is reached only when the cast in the matching case failed.
            return new OperateResult(StringResources.Language.NotSupportedFunction);
        }

        /// <summary>
        /// 写点位：基类按地址直接做类型写入，位掩码由需要的驱动处理
        /// </summary>
        public virtual OperateResult Write2Device(DataType writeDataType, OperateResult newValue, string addrType, string addrValue, bool bitEnable, ushort bitMask)
        {
            // The address comes from BuildPLCAddress, so overriding that method alone changes
            // where every write from this path goes.
            return WriteValue(BuildPLCAddress(addrType, addrValue), writeDataType, newValue);
        }

        /// <summary>
        /// 由地址类型和地址组成设备地址，基类直接用地址
        /// </summary>
        public virtual string BuildPLCAddress<T>(string addrType, T addrValue)
        {
            // A null addrValue gives null, which is then used as the write address.
            return addrValue?.ToString();
        }

        public virtual OperateResult BrowseItem()
        {
         
            // Both browse methods return null in the base class rather than an OperateResult, so
            // callers need to check for null.
            return null;

        }

        public virtual OperateResult BrowseServer()
        {
            return null;
        }
    }
}
