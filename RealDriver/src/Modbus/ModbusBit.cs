/*
 * Groups Modbus coil and discrete-input tags (address types "0" and "1") into bulk bit reads of at
 * most OneBulkMaxBits bits, then spreads each read's bits back onto the tags and handles
 * single-bit writes. The read path runs in a fixed order: GetAllAddrTypeDict collects one sorted
 * begin/end pair per tag, and GetAllReadList merges them into MyReadPair blocks. FillAllReadList
 * then attaches the matching tags to each block, and BulkRead issues one ReadBool per block and
 * copies the results through GetValueFromBuffer. The tag fields begin_dbb and end_dbb, set in
 * AddAddress, are the shared state that links a tag to the block that reads it. Write0X1X turns
 * any numeric value into a single bit and writes it alone.
 */
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.ModBus;
using HslCommunication.Profinet.Omron;
using HslCommunication.Profinet.Siemens;
using IxbeVex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RealDriver.Modbus;
public class ModbusBit
{
    /// <summary>
    /// Widest span, in bits, that GetAllReadList puts into one read block. It is public, static and
    /// mutable, so a change affects every later grouping in the process, though blocks already
    /// built keep their counts.
    /// </summary>
    public static int OneBulkMaxBits = 100;

    /// <summary>
    /// Gives every data type a one-bit span, begin and end both equal to start_dbb, because a coil
    /// or discrete input holds only one bit whatever type the tag reports. All three switch
    /// branches are the same, so a new DataType member needs no change here. The span is what
    /// GetAllReadList measures and what FillAllReadList matches against.
    /// </summary>
    public static void GetBeginEndDbb(DataType DataType, int start_dbb, out int begin_dbb, out int end_dbb)
    {
        int temp_begin = 0;
        int temp_end = 0;
        switch (DataType)
        {
            case DataType.Bool:
                temp_begin = start_dbb;
                temp_end = start_dbb;
                break;
            case DataType.SByte:
            case DataType.Byte:
            case DataType.Int16:
            case DataType.UInt16:
            case DataType.Int32:
            case DataType.UInt32:
            case DataType.Int64:
            case DataType.UInt64:
            case DataType.Float32:
            case DataType.Double64:
            case DataType.String:
                temp_begin = start_dbb;
                temp_end = start_dbb;
                break;
            default:
                temp_begin = start_dbb;
                temp_end = start_dbb;
                break;
        }
        begin_dbb = temp_begin;
        end_dbb = temp_end;
    }


    /// <summary>
    /// 把myTag添加到字典里
    /// </summary>
    /// <param name="myTag"></param>
    /// <param name="AllAddrTypeDict"></param>
    public static void AddAddress(Dictionary<string, List<MyBeginEndPair>> AllAddrTypeDict, MyTag myTag)
    {
        //目前只支持线圈和离散输入寄存器，因为这两个可以一次读多个发送一次指令
        if (myTag.AddrType != "0" && myTag.AddrType != "1")
            return;

        // Only a plain number with no '.' is handled; an address such as "10.2" gives two parts
        // and the tag is skipped silently, so it gets no begin/end pair.
        string[] tempAallAddrs = myTag.AddrValue.Split('.');
        if (tempAallAddrs.Count() == 1)
        {
            string tempAddrType = myTag.AddrType;
            // ushort.Parse throws on non-numeric, negative or larger-than-65535 text, and the
            // exception is not caught here. It also escapes GetAllAddrTypeDict, so one bad tag
            // aborts the whole dictionary build.
            int tempvalue = ushort.Parse(tempAallAddrs[0]);
            // The list for an address type is only created when its first tag arrives, so every
            // list in the dictionary holds at least one pair; GetAllReadList relies on this when
            // it reads element 0.
            if (!AllAddrTypeDict.ContainsKey(tempAddrType))
            {
                AllAddrTypeDict.Add(tempAddrType, new List<MyBeginEndPair>());
            }
            //填充tag的地址类型
            myTag.AddrType = tempAddrType;
            //计算当前tag的起始地址和结束地址
            int temp_begin;
            int temp_end;
            // For address "37" both temp_begin and temp_end come back as 37, because
            // GetBeginEndDbb gives every type a single-bit span.
            GetBeginEndDbb(myTag.DataType, tempvalue, out temp_begin, out temp_end);
            //填充tag的起始地址和结束地址
            myTag.begin_dbb = temp_begin;
            myTag.end_dbb = temp_end;

            MyBeginEndPair myBeginEndPair = new MyBeginEndPair();
            myBeginEndPair.begin_addrValue = temp_begin;
            myBeginEndPair.end_addrValue = temp_end;

            // Two tags on the same address add two equal pairs; GetAllReadList tolerates that
            // because an equal pair does not widen the span.
            AllAddrTypeDict[tempAddrType].Add(myBeginEndPair);
        }
    }
    /// <summary>
    /// 把一个设备里的所有线圈和寄存器地址的起始和结束地址放到字典里,用于批量读取
    /// </summary>
    /// <param name="device"></param>
    /// <returns></returns>
    public static Dictionary<string, List<MyBeginEndPair>> GetAllAddrTypeDict(MyDevice device)
    {
        // Keyed by address type ("0" or "1"), each value holding one begin/end pair per accepted
        // tag.
        Dictionary<string, List<MyBeginEndPair>> AllAddrTypeDict = new Dictionary<string, List<MyBeginEndPair>>();
        if (device.GroupList == null)
        {
            // Returns null, not an empty dictionary, when the device has no groups; callers must
            // check before handing it to GetAllReadList, whose foreach cannot enumerate null.
            return null;
        }
        foreach (var mygroup in device.GroupList.Values)
        {
            if (mygroup.TagList != null)
            {
                foreach (var mytag in mygroup.TagList.Values)
                {
                    AddAddress(AllAddrTypeDict, mytag);
                }
            }
        }
        // Sorting by begin address is required: GetAllReadList assumes each pair starts at or
        // after the previous one when it measures a span from the block start.
        foreach (var mypair in AllAddrTypeDict)
        {
            mypair.Value.Sort((x, y) => x.begin_addrValue.CompareTo(y.begin_addrValue));
        }
        return AllAddrTypeDict;
    }

    /// <summary>
    /// Greedy merge of each sorted list into read blocks. A block opens at the first pair's address
    /// and grows until the span from its start to the current pair's end reaches OneBulkMaxBits;
    /// the block is then closed and the next one opens at a later pair. Example with the limit 100
    /// and bits 0, 5, 99, 150: at 99 the span is exactly 100, giving block (0, 100), then 150 opens
    /// a new block that ends as (150, 1).
    /// </summary>
    public static List<MyReadPair> GetAllReadList(Dictionary<string, List<MyBeginEndPair>> AllAddrTypeDict)
    {
        List<MyReadPair> AllReadList = new List<MyReadPair>();
        foreach (var addrTypeitem in AllAddrTypeDict)
        {
            var addrTypes = addrTypeitem.Key;
            var beginEndPairs = addrTypeitem.Value;
            // Safe only because every list from GetAllAddrTypeDict has at least one pair; an empty
            // list would throw here.
            int begin = beginEndPairs[0].begin_addrValue;
            int count = 0;
            int size = beginEndPairs.Count;
            bool exceedLen = false;
            for (int i = 0; i < size; i++)
            {
                // Span from the open block's start to this pair's last bit; with begin 0 and a
                // pair ending at 57 it is 58.
                count = beginEndPairs[i].end_addrValue - begin + 1;
                // Still under the limit, so the pair joins the open block; clearing exceedLen
                // marks that this block still has to be emitted after the loop.
                if (count < OneBulkMaxBits)
                {
                    exceedLen = false;
                    continue;
                }
                // An exact fit closes the block with this pair included and opens the next block
                // at the following pair.
                if (count == OneBulkMaxBits)
                {
                    MyReadPair myReadPair = new MyReadPair();
                    myReadPair.TagList = new List<MyTag>();
                    myReadPair.addrType = addrTypes;
                    myReadPair.begin_addrValue = begin;
                    myReadPair.count = count;
                    AllReadList.Add(myReadPair);
                    exceedLen = true;

                    // When the exact fit is the last pair there is nothing left to open, and
                    // exceedLen stays true so no tail block is added after the loop.
                    if (i >= size - 1)
                    {
                        exceedLen = true;
                        break;
                    }
                    begin = beginEndPairs[i + 1].begin_addrValue;
                    continue;
                }

                // The pair would push the block past the limit, so the block is closed just before
                // it. Example with bits 0, 50, 120: at 120 the span is 121, so block (0, 51) is
                // emitted and 120 opens the next block.
                if (count > OneBulkMaxBits)
                {
                    MyReadPair myReadPair = new MyReadPair();
                    myReadPair.TagList = new List<MyTag>();
                    myReadPair.addrType = addrTypes;
                    myReadPair.begin_addrValue = begin;
                    // i is at least 1 here, since the first pair always spans one bit from its own
                    // start and cannot exceed the limit.
                    myReadPair.count = beginEndPairs[i - 1].end_addrValue - begin + 1;
                    AllReadList.Add(myReadPair);
                    exceedLen = true;
                    begin = beginEndPairs[i].begin_addrValue;
                    // Steps back so the same pair is measured again against the block it now
                    // opens; its span is then 1, which lands in the under-limit branch and clears
                    // exceedLen.
                    i--;
                    continue;
                }
            }
            // Emits the block still open when the loop ends; count holds the span up to the last
            // pair from its final evaluation.
            if (exceedLen == false)
            {
                MyReadPair myReadPair = new MyReadPair();
                myReadPair.TagList = new List<MyTag>();
                myReadPair.addrType = addrTypes;
                myReadPair.begin_addrValue = begin;
                myReadPair.count = count;
                AllReadList.Add(myReadPair);
            }
        }
        return AllReadList;
    }

    /// <summary>
    /// Attaches to each read block every tag of the device whose address type matches and whose
    /// begin_dbb..end_dbb lies inside the block's range. Tags are appended to the existing TagList,
    /// so running this twice over the same blocks lists each tag twice.
    /// </summary>
    public static void FillAllReadList(List<MyReadPair> AllReadList, MyDevice device)
    {
        foreach (var myReadPair in AllReadList)
        {
            var addrType = myReadPair.addrType;
            var begin_addrValue = myReadPair.begin_addrValue;
            var count = myReadPair.count;
            // Inclusive last bit of the block: a block starting at 120 with count 1 ends at 120.
            var end_addrValue = begin_addrValue + count - 1;
            var TagList = myReadPair.TagList;
            // The return leaves the whole method, not just this block, so no block gets tags when
            // the device has no groups.
            if (device.GroupList == null)
            {
                return;
            }
            foreach (var mygroup in device.GroupList.Values)
            {
                if (mygroup.TagList != null)
                {
                    foreach (var mytag in mygroup.TagList.Values)
                    {
                        // Because every tag span is one bit and the blocks come from the same
                        // pairs, each tag added in AddAddress lands in exactly one block.
                        if (mytag.AddrType == addrType && mytag.begin_dbb >= begin_addrValue && mytag.end_dbb <= end_addrValue)
                        {
                            TagList.Add(mytag);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies one tag's bit out of a bulk read result. offset is the block's first address, so the
    /// bit sits at begin_dbb - offset: a tag at 125 in a block starting at 120 reads element 5. For
    /// non-bool types the bit becomes 1 or 0 of that type, and the bulk result's ErrorCode is
    /// copied onto the tag.
    /// </summary>
    public static void GetValueFromBuffer(MyTag myTag, OperateResult<bool[]> operateResult, int offset, RealDriverBase RealDriver)
    {
        int startIndex = myTag.begin_dbb - offset;
        int endIndex = myTag.end_dbx;
        var str_canshu_1 = RealDriver.BuildPLCAddress(myTag.AddrType, myTag.AddrValue);
        DataType dataType = myTag.DataType;
        switch (dataType)
        {
            case DataType.Bool:
                {
                    // myTag.Value must already be an OperateResult of the type named by DataType;
                    // the "as" cast gives null otherwise and the assignment below then throws.
                    OperateResult<bool> operateResult1 = myTag.Value as OperateResult<bool>;
                    operateResult1.Content = operateResult.Content[startIndex];
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.SByte:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<sbyte> operateResult1 = myTag.Value as OperateResult<sbyte>;
                    // A set bit becomes 1 and a clear bit 0, the same mapping used for each
                    // numeric type below.
                    operateResult1.Content = (sbyte)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.Byte:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<byte> operateResult1 = myTag.Value as OperateResult<byte>;
                    operateResult1.Content = (byte)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.Int16:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<short> operateResult1 = myTag.Value as OperateResult<short>;
                    operateResult1.Content = (short)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.UInt16:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<ushort> operateResult1 = myTag.Value as OperateResult<ushort>;
                    operateResult1.Content = (ushort)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.Int32:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<int> operateResult1 = myTag.Value as OperateResult<int>;
                    operateResult1.Content = (tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.UInt32:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<uint> operateResult1 = myTag.Value as OperateResult<uint>;
                    operateResult1.Content = (uint)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.Int64:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<long> operateResult1 = myTag.Value as OperateResult<long>;
                    operateResult1.Content = (long)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.UInt64:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<ulong> operateResult1 = myTag.Value as OperateResult<ulong>;
                    operateResult1.Content = (ulong)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.Float32:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<float> operateResult1 = myTag.Value as OperateResult<float>;
                    operateResult1.Content = (float)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.Double64:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<double> operateResult1 = myTag.Value as OperateResult<double>;
                    operateResult1.Content = (double)(tempValue ? 1 : 0);
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            case DataType.String:
                {
                    bool tempValue = operateResult.Content[startIndex];
                    OperateResult<string> operateResult1 = myTag.Value as OperateResult<string>;
                    // Strings get the text "1" or "0" rather than a boolean word.
                    operateResult1.Content = (tempValue ? "1" : "0");
                    operateResult1.ErrorCode = operateResult.ErrorCode;
                }
                break;
            // Unknown types leave the tag's value untouched.
            default:
                break;
        }
    }
    /// <summary>
    /// Reads every block built by GetAllReadList and filled by FillAllReadList, one ReadBool
    /// request per block, updating each attached tag's value, counters and time. A block with no
    /// tags is still read. Exceptions from the read or from GetValueFromBuffer are not caught and
    /// stop the remaining blocks.
    /// </summary>
    public static void BulkRead(List<MyReadPair> AllReadList, RealDriverBase RealDriver)
    {
        if (AllReadList == null)
        {
            return;
        }
        if (RealDriver == null)
        {
            return;
        }
        foreach (var myReadPair in AllReadList)
        {
            var addrType = myReadPair.addrType;
            var begin_addrValue = myReadPair.begin_addrValue;
            int count = myReadPair.count;
            var TagList = myReadPair.TagList;
            // The device address for the block's first bit; count then says how many consecutive
            // bits to fetch from there.
            string str_canshu_1 = RealDriver.BuildPLCAddress(addrType, begin_addrValue);
            {
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                MyLogger.Info($"start Read plc from {str_canshu_1},{count} bits");
                // count never exceeds OneBulkMaxBits, so the cast to ushort keeps its value as
                // long as the limit stays within ushort range.
                OperateResult<bool[]> operateResult = RealDriver.InnerDriverBase.ReadBool(str_canshu_1, (ushort)count);
                // One timestamp, taken after the reply, is shared by every tag of the block.
                var str_yyyyMMdd = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                stopwatch.Stop();
                MyLogger.Info($"end Read plc from {str_canshu_1},{count} bits, update {TagList.Count} tags, time {stopwatch.ElapsedMilliseconds} ms");
                // IsSuccess applies to the whole block: either every tag in it is updated or every
                // tag is marked bad.
                if (operateResult.IsSuccess)
                {
                    foreach (var myTag in TagList)
                    {
                        GetValueFromBuffer(myTag, operateResult, begin_addrValue, RealDriver);
                        myTag.UpdateTime = str_yyyyMMdd;
                        myTag.GoodTimes++;
                    }
                }
                else
                {
                    // On failure the tag contents keep their previous values; only ErrorCode -1
                    // and BadTimes show the miss.
                    foreach (var myTag in TagList)
                    {
                        myTag.BadTimes++;
                        myTag.Value.ErrorCode = -1;
                    }
                    MyLogger.Error("Read plc, failed---------------------------");
                }
            }
             
        }
    }

    /// <summary>
    /// Writes one bit at the given address. A Bool tag writes its own value; every numeric type
    /// writes true when the value is greater than 0 and false otherwise, so -5 and 0 both write
    /// false. If the DataType does not match the runtime type of newValue, or the type is String,
    /// an error is logged and null is returned without writing.
    /// </summary>
    public static OperateResult Write0X1X(RealDriverBase RealDriver, DataType writeDataType, OperateResult newValue, string addrType, string addrValue)
    {
        OperateResult operateResult = null;
        try
        {
            string str_canshu_1 = RealDriver.BuildPLCAddress(addrType, addrValue);
            switch (writeDataType)
            {
                case DataType.Bool:
                    {
                        if (newValue is OperateResult<bool> operateResult2)
                        {
                            MyLogger.Debug("start Write");
                            operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, operateResult2.Content);
                            MyLogger.Debug($"end Write result {operateResult.ErrorCode}");
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.SByte:
                    {
                        if (newValue is OperateResult<sbyte> operateResult2)
                        {
                            // Only the sign matters: 1 and 100 both write true.
                            if (operateResult2.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Byte:
                    {
                        if (newValue is OperateResult<byte> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Int16:
                    {
                        if (newValue is OperateResult<short> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.UInt16:
                    {
                        if (newValue is OperateResult<ushort> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Int32:
                    {
                        if (newValue is OperateResult<int> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.UInt32:
                    {
                        if (newValue is OperateResult<uint> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Int64:
                    {
                        if (newValue is OperateResult<long> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.UInt64:
                    {
                        if (newValue is OperateResult<ulong> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Float32:
                    {
                        if (newValue is OperateResult<float> newOperateResult)
                        {
                            // For Float32 and Double64 any positive fraction such as 0.1 writes
                            // true, while NaN compares as not greater than 0 and writes false.
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Double64:
                    {
                        if (newValue is OperateResult<double> newOperateResult)
                        {
                            if (newOperateResult.Content > 0)
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, true);
                            }
                            else
                            {
                                operateResult = RealDriver.InnerDriverBase.Write(str_canshu_1, false);
                            }
                        }
                        else
                        {
                            MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.String:
                    {
                        // Strings are never written; the caller gets null back.
                        MyLogger.Error($"{writeDataType} 转换数据类型失败");
                    }
                    break;
                default:
                    break;
            }
        }
        catch (Exception ex)
        {
            // Exceptions, including any from BuildPLCAddress, are logged and swallowed, so the
            // method returns whatever result was set before the throw, usually null.
            MyLogger.Error(ex.Message);
        }
        // Callers must check for null as well as the result's own ErrorCode.
        return operateResult;
    }
}
