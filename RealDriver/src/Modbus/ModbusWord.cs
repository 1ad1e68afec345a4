/*
 * Groups a device's register tags of address types "3" and "4" into a small number of bulk reads,
 * decodes each tag's value from the returned bytes, and writes single values with an optional bit
 * mask. The read path runs in a fixed order. GetAllAddrTypeDict computes each tag's register range
 * and collects the ranges, sorted, per address type. GetAllReadList merges them into blocks of at
 * most OneBulkMaxWords registers. FillAllReadList attaches to each block the tags lying inside it,
 * and BulkRead issues one request per block and passes the bytes to GetValueFromBuffer. The tag
 * fields begin_dbb, end_dbb and end_dbx, set by AddAddress, are the state these steps share, while
 * Write3X4X sends its own requests to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HslCommunication;
using IxbeVex;

namespace RealDriver.Modbus;
/// <summary>
/// Has only static members, so the block limit below is shared by every device and every caller of
/// this class.
/// </summary>
public class ModbusWord
{
    /// <summary>
    /// Upper limit, in 16-bit registers, for one bulk read. It is public and mutable, so a change
    /// affects every later GetAllReadList call. A block that reaches exactly this size is closed at
    /// once, and a tag that would push a block past it starts a new block.
    /// </summary>
    public static int OneBulkMaxWords = 120;

    /// <summary>
    /// Maps a tag's type to the first and last register it occupies, at one register per 16 bits:
    /// types up to 16 bits fill one register, 32-bit types two and 64-bit types four. Example: an
    /// Int32 at 40 gives 40..41 and a Double64 at 40 gives 40..43. Bool, Byte and SByte also take a
    /// whole register. For String, and for any type not listed, both outputs stay 0, because i and
    /// j start at 0 and no case changes them.
    /// </summary>
    public static void GetBeginEndDbb(DataType DataType, int start_dbb, out int begin_dbb, out int end_dbb)
    {
        int i = 0;  // begin dbb
        int j = 0;  // end dbb
        switch (DataType)
        {
            case DataType.Bool:
                i = start_dbb;
                j = start_dbb;
                break;
            case DataType.SByte:
            case DataType.Byte:
                i = start_dbb;
                j = start_dbb;
                break;
            case DataType.Int16:
            case DataType.UInt16:
                i = start_dbb;
                j = start_dbb; // 1个字
                break;
            case DataType.Int32:
            case DataType.UInt32:
                i = start_dbb;
                j = start_dbb + 1; // 2个字
                break;
            case DataType.Int64:
            case DataType.UInt64:
                i = start_dbb;
                j = start_dbb + 3; // 4个字
                break;
            case DataType.Float32:
                i = start_dbb;
                j = start_dbb + 1; // 2个字
                break;
            case DataType.Double64:
                i = start_dbb;
                j = start_dbb + 3; // 4个字
                break;
            case DataType.String:
                break;
        }
        begin_dbb = i;
        end_dbb = j;
    }
    /// <summary>
    /// Records one tag's register range. It stores the range on the tag for later matching and
    /// decoding, then appends it to the list for the tag's address type. Example: a UInt32 tag at
    /// "200" gets begin_dbb 200 and end_dbb 201, and a Bool tag at "15.3" gets 15..15 with end_dbx
    /// 3. Tags of any other address type are left untouched.
    /// </summary>
    public static void AddAddress(Dictionary<string, List<MyBeginEndPair>> AllAddrTypeDict, MyTag myTag)
    {
        if (myTag.AddrType is not ("3" or "4")) //FC3
        {
            return;
        }
        // The part before the first dot is the register number, and the part after it is the bit
        // index. ushort.Parse throws FormatException for non-digits and OverflowException above
        // 65535. Nothing here catches either, so the exception reaches the caller of
        // GetAllAddrTypeDict.
        string[] stringArray = myTag.AddrValue.Split('.');
        if (stringArray.Count() >= 1)
        {
            //AddrType
            string addrType = myTag.AddrType;
            //AddrValue
            int addrValue = ushort.Parse(stringArray[0]);
            // A list is created the first time an address type is seen and is filled right away,
            // so every list in the dictionary holds at least one pair. GetAllReadList relies on
            // this when it reads AddrList[0].
            if (!AllAddrTypeDict.ContainsKey(addrType))
            {
                AllAddrTypeDict.Add(addrType, new List<MyBeginEndPair>());
            }
            myTag.AddrType = addrType;

            // The range is kept on the tag because FillAllReadList matches tags to blocks with
            // begin_dbb and end_dbb, and GetValueFromBuffer locates the tag's bytes from
            // begin_dbb.
            GetBeginEndDbb(myTag.DataType, addrValue, out int begin_dbb, out int end_dbb);
            myTag.begin_dbb = begin_dbb;
            myTag.end_dbb = end_dbb;
            
            MyBeginEndPair myBeginEndPair = new();
            myBeginEndPair.begin_addrValue = begin_dbb;
            myBeginEndPair.end_addrValue = end_dbb;

            // Equal addresses are not merged. Two tags at the same register add two equal pairs,
            // and the block builder covers both with the same span.
            AllAddrTypeDict[addrType].Add(myBeginEndPair);

            // Only an address with exactly one dot assigns end_dbx. With no dot, or with more than
            // one dot, end_dbx keeps whatever value the tag already held.
            if (stringArray.Count() == 2)
            {
                // GetValueFromBuffer uses this index to test one bit of the register's 16-bit
                // value for Bool tags.
                int end_dbx = ushort.Parse(stringArray[1]);
                myTag.end_dbx = end_dbx;
            }

        }
    }
    /// <summary>
    /// 从采道中得到所有设备组标签的地址字典
    /// </summary>
    /// <param name="device"></param>
    /// <returns></returns>
    public static Dictionary<string, List<MyBeginEndPair>> GetAllAddrTypeDict(MyDevice device)
    {
        // Visits every tag of every group once and lets AddAddress fill the dictionary and set
        // each tag's range fields. For that reason this must run before FillAllReadList and
        // GetValueFromBuffer, which read those fields. Keys can only be "3" or "4". A device with
        // groups but no such tags yields an empty dictionary, not null.
        Dictionary<string, List<MyBeginEndPair>> AllAddrTypeDict = new();
        // Null, rather than an empty dictionary, signals that the device has no groups.
        // GetAllReadList iterates its argument directly, so this result must be checked before it
        // is passed on.
        if (device.GroupList == null)
        {
            /// @Tip 没有定义组，所有返回空值，用个人方式读点
            return null;
        }
        foreach (var group in device.GroupList.Values)
        {
            // Groups without a tag collection are skipped and not treated as errors.
            if (group.TagList == null)
            {
                continue;
            }
            foreach (var myTag in group.TagList.Values)
            {
                AddAddress(AllAddrTypeDict, myTag);
            }
        }
        foreach (var pair in AllAddrTypeDict)
        {
            // Ascending start order is what GetAllReadList expects: it opens each block at the
            // current pair's start and extends it only forward. The order of pairs with equal
            // starts does not change the blocks.
            pair.Value.Sort((x, y) => x.begin_addrValue.CompareTo(y.begin_addrValue));
        }
        return AllAddrTypeDict;

    }
    /// <summary>
    /// Merges each address type's sorted ranges into read blocks of at most OneBulkMaxWords
    /// registers and returns them with empty tag lists for FillAllReadList to fill. Example with
    /// the limit at 120: an Int16 at 0, an Int32 at 50 and an Int16 at 130 give spans 1, 52 and
    /// then 131. Block (0, 52) is emitted, and block (130, 1) follows after the loop. An empty
    /// dictionary gives an empty list.
    /// </summary>
    public static List<MyReadPair> GetAllReadList(Dictionary<string, List<MyBeginEndPair>> AllAddrTypeDict)
    {
        List<MyReadPair> AllReadList = new();
        foreach (var kvp in AllAddrTypeDict)
        {
            string AddrType = kvp.Key;
            var AddrList = kvp.Value;
            // Index 0 always exists because AddAddress creates a list only when it adds a pair to
            // it.
            int bulk_begin_addr = AddrList[0].begin_addrValue;
            int words = 0;
            int WordListCount = AddrList.Count;
            // AlreadyAdded is true right after a block is emitted. It keeps that block's span from
            // carrying into the next one, and it stops the emit after the loop when the last block
            // was already added.
            bool AlreadyAdded = false;
            int i = 0;
            while (i < WordListCount)
            {
                // words is the span from the start of the open block to the furthest register of
                // its tags up to tag i, inclusive, so a tag that ends inside a longer one does not
                // shorten it. Tag i joins the block while that span is below OneBulkMaxWords.
                // Example: a block opened at 100 and a Long at 150 give 153 - 100 + 1 = 54 words.
                int openWords = AlreadyAdded ? 0 : words;
                words = Math.Max(openWords, AddrList[i].end_addrValue - bulk_begin_addr + 1);
                // Tag i fits, so the block stays open and the next tag is measured. Clearing
                // AlreadyAdded marks the open block as not yet emitted.
                if (words < OneBulkMaxWords)
                {
                    AlreadyAdded = false;
                    ++i;
                    continue;
                }
                else if (words == OneBulkMaxWords)
                {
                    // The block is exactly full with tag i inside it, so it is emitted with the
                    // full limit as its count.
                    MyReadPair readPair = new MyReadPair();
                    readPair.TagList = new List<MyTag>();
                    readPair.addrType = AddrType;
                    readPair.begin_addrValue = bulk_begin_addr;
                    readPair.count = words;
                    AllReadList.Add(readPair);

                    AlreadyAdded = true;

                    // 缓冲区读完了。可以结束了
                    if (i >= WordListCount - 1)
                    {
                        break;
                    }
                    // The next block opens at tag i + 1's start. On the next pass AlreadyAdded
                    // makes openWords 0, so that tag is measured alone from this start. When tag i
                    // is the last one, the break above exits first, so this line never reads past
                    // the end of the list.
                    bulk_begin_addr = AddrList[i + 1].begin_addrValue;
                    ++i;
                    continue;
                }
                else if (words > OneBulkMaxWords)
                {
                    // Tag i would overflow the block, so the block is emitted with openWords, the
                    // span through tag i - 1. openWords is never 0 here: right after an emit,
                    // bulk_begin_addr is the start of the tag being measured, whose span is at
                    // most four registers, which stays below a limit above 4.
                    MyReadPair readPair = new MyReadPair();
                    readPair.TagList = new List<MyTag>();
                    readPair.addrType = AddrType;
                    readPair.begin_addrValue = bulk_begin_addr;
                    readPair.count = openWords;
                    AllReadList.Add(readPair);
                    AlreadyAdded = true;

                    // i is not advanced. The next pass measures tag i again from its own start
                    // with openWords 0, and tag i then joins the new block through the first
                    // branch.
                    bulk_begin_addr = AddrList[i].begin_addrValue;
                    continue;
                }
            }
            // Emits the block still open when the list ends. Example: a single Int64 at 10 never
            // reaches the limit, so the loop ends with words 4 and block (10, 4) is added here.
            if (!AlreadyAdded)
            {
                MyReadPair readPair = new MyReadPair();
                readPair.TagList = new List<MyTag>();
                readPair.addrType = AddrType;
                readPair.begin_addrValue = bulk_begin_addr;
                readPair.count = words;
                AllReadList.Add(readPair);
            }
        }
        return AllReadList;
    }
    /// <summary>
    /// 填充读取集合。
    /// </summary>
    /// <param name="AllReadList"></param>
    /// <param name="device"></param>
    public static void FillAllReadList(List<MyReadPair> AllReadList, MyDevice device)
    {
        // Scans every tag of the device for each block and appends those whose address type
        // matches and whose whole range lies inside the block, so BulkRead knows which tags to
        // decode from each response. Tags are appended, not replaced, so filling the same list
        // twice lists each tag twice. A tag inside the ranges of two blocks is added to both.
        foreach (var pair in AllReadList)
        {
            var AddrType = pair.addrType;
            int begin_addrValue = pair.begin_addrValue;
            int count = pair.count;
            // Last register the block covers. Example: begin 100 with count 52 covers 100 to 151,
            // so a Float32 at 150 (150..151) is taken and one at 151 (151..152) is not.
            int end_addrValue = begin_addrValue + count - 1;
            List<MyTag> TagList = pair.TagList;
            // The device is the same for every block, so with no groups this returns on the first
            // block and no block receives any tag.
            if (device.GroupList == null)
            {
                /// @Tip 没有定义组，所有返回空值，用个人方式读点
                return;
            }
            foreach (var group in device.GroupList.Values)
            {
                if (group.TagList == null)
                {
                    continue;
                }
                foreach (var myTag in group.TagList.Values)
                {
                    // 类型相同且在读取范围之内
                    if (myTag.AddrType == AddrType &&
                        myTag.begin_dbb >= begin_addrValue &&
                        myTag.end_dbb <= end_addrValue)
                    {
                        // 可以加入
                        TagList.Add(myTag);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Decodes one tag's value from a bulk response into the tag's own Value result, using the
    /// block's start register as the offset. BulkRead calls it only after a successful read.
    /// Conversions go through the driver's ByteTransform, so byte and word order follow that
    /// driver. Any exception is logged and becomes ErrorCode -1 with the exception's message. That
    /// includes the case where Value holds a different generic type, because the as cast then gives
    /// null.
    /// </summary>
    public static void GetValueFromBuffer(MyTag myTag, OperateResult<Byte[]> operateResult, int offset, RealDriverBase RealDriver)
    {
        try
        {
            // Each register is two bytes, so the byte offset is twice the register distance from
            // the block start. Example: begin_dbb 105 in a block starting at 100 reads from byte
            // 10.
            int myOffset = (myTag.begin_dbb - offset) * 2;
            int end_dbx = myTag.end_dbx;
            string addr = RealDriver.BuildPLCAddress(myTag.AddrType, myTag.AddrValue);
            switch (myTag.DataType)
            {
                case DataType.Bool:
                    {
                        // A bit mask is refused for Bool, which selects its bit through the index
                        // in the address instead. Only the error fields are set, and the previous
                        // Content stays.
                        if (myTag.BitEnable)
                        {
                            myTag.Value.Message = "not support bit mask";
                            myTag.Value.ErrorCode = -1;
                            break;
                        }
                        OperateResult<bool> result = myTag.Value as OperateResult<bool>;
                        // The bit part of the address is the bit of the register's 16-bit value.
                        // Example: tag "103.5" in a block at 100 tests bit 5 of the word at byte 6.
                        result.Content = (RealDriver.InnerDriverBase.ByteTransform.TransUInt16(operateResult.Content, myOffset) & (1 << end_dbx)) != 0;
                        result.ErrorCode = operateResult.ErrorCode;
                    }
                    break;
                case DataType.Byte:
                    {
                        if (myTag.BitEnable)
                        {
                            myTag.Value.Message = "not support bit mask";
                            myTag.Value.ErrorCode = -1;
                            break;
                        }
                        // Byte and SByte read the first of the register's two bytes as they sit in
                        // the response, and the other byte is ignored.
                        OperateResult<byte> result = myTag.Value as OperateResult<byte>;
                        result.Content = RealDriver.InnerDriverBase.ByteTransform.TransByte(operateResult.Content, myOffset);
                        result.ErrorCode = operateResult.ErrorCode;
                    }
                    break;
                case DataType.SByte:
                    {
                        if (myTag.BitEnable)
                        {
                            myTag.Value.Message = "not support bit mask";
                            myTag.Value.ErrorCode = -1;
                            break;
                        }
                        OperateResult<sbyte> result = myTag.Value as OperateResult<sbyte>;
                        // The cast reinterprets the byte, so 0xFF becomes -1.
                        result.Content = (sbyte)RealDriver.InnerDriverBase.ByteTransform.TransByte(operateResult.Content, myOffset);
                        result.ErrorCode = operateResult.ErrorCode;
                    }
                    break;
                case DataType.Int16:
                    {
                        if (myTag.BitEnable) // bitEnable
                        {
                            byte[] bytesFiltered = new byte[2] { 0x0, 0x0 };
                            byte[] revert_byteData = new byte[2] { 0x0, 0x0 };
                            // Masked decoding first checks that the buffer holds the whole value.
                            // A null or short buffer yields "byte length error" and ErrorCode -1
                            // instead of a copy.
                            if (operateResult.Content != null && operateResult.Content.Length >= myOffset + 2)
                            {
                                Array.Copy(operateResult.Content, myOffset, revert_byteData, 0, 2);
                                // 应用BitMask到byteData，最后赋值给value, 显式转换回数组
                                byte[] bitMaskBytes = BitConverter.GetBytes(myTag.BitMask);
                                // BitConverter lays the mask out in host byte order, low byte
                                // first on little-endian hosts, while a Modbus register arrives
                                // high byte first. Pairing buffer byte 0 with mask byte 1, and
                                // byte 1 with mask byte 0, lines the two up on such hosts.
                                bytesFiltered[0] = (byte)(revert_byteData[0] & bitMaskBytes[1]);
                                bytesFiltered[1] = (byte)(revert_byteData[1] & bitMaskBytes[0]);
                                UInt16 _value = RealDriver.InnerDriverBase.ByteTransform.TransUInt16(bytesFiltered, 0);
                                // 向右移动位数，使得value以0位为起始比较
                                int shiftCount = 0;
                                UInt16 mask = myTag.BitMask;
                                // Counts the mask's trailing zero bits so the masked field moves
                                // down to bit 0. Example: mask 0x0F00 gives shift 8, so register
                                // 0x1234 filters to 0x0200 and yields 2. A zero mask ends the loop
                                // at once with shift 0, and the result is 0 because every bit was
                                // filtered out.
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                // The shift is done on the unsigned value, so the field is not
                                // sign-extended, and the cast to Int16 only reinterprets the
                                // result.
                                Int16 value = (Int16)(_value >> shiftCount);
                                var port = myTag.Value as OperateResult<Int16>;
                                port.Content = value;
                                port.ErrorCode = operateResult.ErrorCode;
                            }
                            else
                            {
                                myTag.Value.Message = "byte length error";
                                myTag.Value.ErrorCode = -1;
                            }

                        }
                        else// bitEnable
                        {
                            var port = myTag.Value as OperateResult<Int16>;
                            port.Content = RealDriver.InnerDriverBase.ByteTransform.TransInt16(operateResult.Content, myOffset);
                            port.ErrorCode = operateResult.ErrorCode;
                        }
                    }
                    break;
                case DataType.UInt16:
                    {
                        if (myTag.BitEnable) // bitEnable
                        {
                            byte[] bytesFiltered = new byte[2] { 0x0, 0x0 };
                            byte[] revert_byteData = new byte[2] { 0x0, 0x0 };
                            if (operateResult.Content != null && operateResult.Content.Length >= myOffset + 2)
                            {
                                Array.Copy(operateResult.Content, myOffset, revert_byteData, 0, 2);
                                // 应用BitMask到byteData，最后赋值给value, 显式转换回数组
                                byte[] bitMaskBytes = BitConverter.GetBytes(myTag.BitMask);
                                // Same byte pairing and shift as the Int16 case, with the field
                                // returned as an unsigned value.
                                bytesFiltered[0] = (byte)(revert_byteData[0] & bitMaskBytes[1]);
                                bytesFiltered[1] = (byte)(revert_byteData[1] & bitMaskBytes[0]);
                                UInt16 _value = RealDriver.InnerDriverBase.ByteTransform.TransUInt16(bytesFiltered, 0);
                                // 向右移动位数，使得value以0位为起始比较
                                int shiftCount = 0;
                                UInt16 mask = myTag.BitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                UInt16 value = (UInt16)(_value >> shiftCount);
                                var port = myTag.Value as OperateResult<UInt16>;
                                port.Content = value;
                                port.ErrorCode = operateResult.ErrorCode;
                            }
                            else
                            {
                                myTag.Value.Message = "byte length error";
                                myTag.Value.ErrorCode = -1;
                            }
                        }
                        else // bitEnable
                        {
                            var port = myTag.Value as OperateResult<UInt16>;
                            port.Content = RealDriver.InnerDriverBase.ByteTransform.TransUInt16(operateResult.Content, myOffset);
                            port.ErrorCode = operateResult.ErrorCode;
                        }

                    }
                    break;
                case DataType.Int32:
                    {
                        if (myTag.BitEnable) // bitEnable
                        {
                            byte[] bytesFiltered = new byte[4] { 0x0, 0x0, 0x0, 0x0 };
                            byte[] revert_byteData = new byte[4] { 0x0, 0x0, 0x0, 0x0 };
                            if (operateResult.Content != null && operateResult.Content.Length >= myOffset + 4)
                            {
                                Array.Copy(operateResult.Content, myOffset, revert_byteData, 0, 4);
                                // 应用BitMask到byteData，最后赋值给value, 显式转换回数组
                                byte[] bitMaskBytes = BitConverter.GetBytes((UInt32)myTag.BitMask);
                                // BitMask has 16 bits, so after widening to UInt32 its bytes 2 and
                                // 3 are zero. The first register of the pair is masked as in the
                                // 16-bit case, and the second register is cleared before
                                // conversion.
                                bytesFiltered[0] = (byte)(revert_byteData[0] & bitMaskBytes[1]);
                                bytesFiltered[1] = (byte)(revert_byteData[1] & bitMaskBytes[0]);
                                bytesFiltered[2] = (byte)(revert_byteData[2] & bitMaskBytes[3]);
                                bytesFiltered[3] = (byte)(revert_byteData[3] & bitMaskBytes[2]);
                                int _value = RealDriver.InnerDriverBase.ByteTransform.TransInt32(bytesFiltered, 0);
                                // 向右移动位数，使得value以0位为起始比较
                                int shiftCount = 0;
                                UInt16 mask = myTag.BitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                // C# shifts a signed int arithmetically, so a negative converted
                                // value keeps its sign bits after the shift.
                                int value = _value >> shiftCount;
                                var port = myTag.Value as OperateResult<Int32>;
                                port.Content = value;
                                port.ErrorCode = operateResult.ErrorCode;
                            }
                            else
                            {
                                myTag.Value.Message = "byte length error";
                                myTag.Value.ErrorCode = -1;
                            }
                        }
                        else // bitEnable
                        {
                            var port = myTag.Value as OperateResult<Int32>;
                            port.Content = RealDriver.InnerDriverBase.ByteTransform.TransInt32(operateResult.Content, myOffset);
                            port.ErrorCode = operateResult.ErrorCode;

                        }
                    }
                    break;
                case DataType.UInt32:
                    {
                        if (myTag.BitEnable) // bitEnable
                        {
                            byte[] bytesFiltered = new byte[4] { 0x0, 0x0, 0x0, 0x0 };
                            byte[] revert_byteData = new byte[4] { 0x0, 0x0, 0x0, 0x0 };
                            if (operateResult.Content != null && operateResult.Content.Length >= myOffset + 4)
                            {
                                Array.Copy(operateResult.Content, myOffset, revert_byteData, 0, 4);
                                // 应用BitMask到byteData，最后赋值给value, 显式转换回数组
                                byte[] bitMaskBytes = BitConverter.GetBytes((UInt32)myTag.BitMask);
                                bytesFiltered[0] = (byte)(revert_byteData[0] & bitMaskBytes[1]);
                                bytesFiltered[1] = (byte)(revert_byteData[1] & bitMaskBytes[0]);
                                bytesFiltered[2] = (byte)(revert_byteData[2] & bitMaskBytes[3]);
                                bytesFiltered[3] = (byte)(revert_byteData[3] & bitMaskBytes[2]);
                                uint _value = RealDriver.InnerDriverBase.ByteTransform.TransUInt32(bytesFiltered, 0);
                                // 向右移动位数，使得value以0位为起始比较
                                int shiftCount = 0;
                                UInt16 mask = myTag.BitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                // On uint the shift is logical and fills with zeros.
                                uint value = _value >> shiftCount;
                                var port = myTag.Value as OperateResult<uint>;
                                port.Content = value;
                                port.ErrorCode = operateResult.ErrorCode;
                            }
                            else
                            {
                                myTag.Value.Message = "byte length error";
                                myTag.Value.ErrorCode = -1;
                            }
                        }
                        else // bitEnable
                        {
                            var port = myTag.Value as OperateResult<uint>;
                            port.Content = RealDriver.InnerDriverBase.ByteTransform.TransUInt32(operateResult.Content, myOffset);
                            port.ErrorCode = operateResult.ErrorCode;

                        }
                    }
                    break;
                case DataType.Int64:
                    {
                        if (myTag.BitEnable) // bitEnable
                        {
                            byte[] bytesFiltered = new byte[8] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
                            byte[] revert_byteData = new byte[8] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
                            if (operateResult.Content != null && operateResult.Content.Length >= myOffset + 8)
                            {
                                Array.Copy(operateResult.Content, myOffset, revert_byteData, 0, 8);
                                // 应用BitMask到byteData，最后赋值给value, 显式转换回数组
                                byte[] bitMaskBytes = BitConverter.GetBytes((UInt32)myTag.BitMask);
                                // For 64-bit types the first register is masked and the second is
                                // cleared. Bytes 4 to 7, the last two registers, are kept whole,
                                // because an AND with 0xFF leaves a byte unchanged.
                                bytesFiltered[0] = (byte)(revert_byteData[0] & bitMaskBytes[1]);
                                bytesFiltered[1] = (byte)(revert_byteData[1] & bitMaskBytes[0]);
                                bytesFiltered[2] = (byte)(revert_byteData[2] & bitMaskBytes[3]);
                                bytesFiltered[3] = (byte)(revert_byteData[3] & bitMaskBytes[2]);
                                bytesFiltered[4] = (byte)(revert_byteData[4] & 0xFF);
                                bytesFiltered[5] = (byte)(revert_byteData[5] & 0xFF);
                                bytesFiltered[6] = (byte)(revert_byteData[6] & 0xFF);
                                bytesFiltered[7] = (byte)(revert_byteData[7] & 0xFF);

                                long _value = RealDriver.InnerDriverBase.ByteTransform.TransInt64(bytesFiltered, 0);
                                // 向右移动位数，使得value以0位为起始比较
                                int shiftCount = 0;
                                UInt16 mask = myTag.BitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                // As with Int32, the signed 64-bit value is shifted
                                // arithmetically, while the UInt64 case below shifts logically.
                                long value = _value >> shiftCount;
                                var port = myTag.Value as OperateResult<Int64>;
                                port.Content = value;
                                port.ErrorCode = operateResult.ErrorCode;
                            }
                            else
                            {
                                myTag.Value.Message = "byte length error";
                                myTag.Value.ErrorCode = -1;
                            }
                        }
                        else // bitEnable
                        {
                            var port = myTag.Value as OperateResult<Int64>;
                            port.Content = RealDriver.InnerDriverBase.ByteTransform.TransInt64(operateResult.Content, myOffset);
                            port.ErrorCode = operateResult.ErrorCode;
                        }
                    }
                    break;
                case DataType.UInt64:
                    {

                        if (myTag.BitEnable) // bitEnable
                        {
                            byte[] bytesFiltered = new byte[8] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
                            byte[] revert_byteData = new byte[8] { 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0, 0x0 };
                            if (operateResult.Content != null && operateResult.Content.Length >= myOffset + 8)
                            {
                                Array.Copy(operateResult.Content, myOffset, revert_byteData, 0, 8);
                                // 应用BitMask到byteData，最后赋值给value, 显式转换回数组
                                byte[] bitMaskBytes = BitConverter.GetBytes((UInt32)myTag.BitMask);
                                bytesFiltered[0] = (byte)(revert_byteData[0] & bitMaskBytes[1]);
                                bytesFiltered[1] = (byte)(revert_byteData[1] & bitMaskBytes[0]);
                                bytesFiltered[2] = (byte)(revert_byteData[2] & bitMaskBytes[3]);
                                bytesFiltered[3] = (byte)(revert_byteData[3] & bitMaskBytes[2]);
                                bytesFiltered[4] = (byte)(revert_byteData[4] & 0xFF);
                                bytesFiltered[5] = (byte)(revert_byteData[5] & 0xFF);
                                bytesFiltered[6] = (byte)(revert_byteData[6] & 0xFF);
                                bytesFiltered[7] = (byte)(revert_byteData[7] & 0xFF);

                                ulong _value = RealDriver.InnerDriverBase.ByteTransform.TransUInt64(bytesFiltered, 0);
                                // 向右移动位数，使得value以0位为起始比较
                                int shiftCount = 0;
                                UInt16 mask = myTag.BitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                ulong value = _value >> shiftCount;
                                var port = myTag.Value as OperateResult<UInt64>;
                                port.Content = value;
                                port.ErrorCode = operateResult.ErrorCode;
                            }
                            else
                            {
                                myTag.Value.Message = "byte length error";
                                myTag.Value.ErrorCode = -1;
                            }
                        }
                        else // bitEnable
                        {
                            var port = myTag.Value as OperateResult<UInt64>;
                            port.Content = RealDriver.InnerDriverBase.ByteTransform.TransUInt64(operateResult.Content, myOffset);
                            port.ErrorCode = operateResult.ErrorCode;
                        }

                    }
                    break;
                case DataType.Float32:
                    {
                        // Float32 and Double64 refuse a bit mask like Bool, Byte and SByte do:
                        // only the error fields are set and the last Content stays.
                        if (myTag.BitEnable)
                        {
                            myTag.Value.Message = "not support bit mask";
                            myTag.Value.ErrorCode = -1;
                            break;
                        }
                        var port = myTag.Value as OperateResult<Single>;
                        port.Content = RealDriver.InnerDriverBase.ByteTransform.TransSingle(operateResult.Content, myOffset);
                        port.ErrorCode = operateResult.ErrorCode;
                    }
                    break;
                case DataType.Double64:
                    {
                        if (myTag.BitEnable)
                        {
                            myTag.Value.Message = "not support bit mask";
                            myTag.Value.ErrorCode = -1;
                            break;
                        }
                        var port = myTag.Value as OperateResult<Double>;
                        port.Content = RealDriver.InnerDriverBase.ByteTransform.TransDouble(operateResult.Content, myOffset);
                        port.ErrorCode = operateResult.ErrorCode;
                    }
                    break;
                case DataType.String:
                    {
                        // Strings are not decoded. Without a mask the tag's Value is left as it
                        // was, and with one only the error fields are set.
                        if (myTag.BitEnable)
                        {
                            myTag.Value.Message = "not support bit mask";
                            myTag.Value.ErrorCode = -1;
                            break;
                        }
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            // The error is stored on the tag itself, so one bad tag does not stop BulkRead from
            // decoding the rest of its block.
            IxbeVex.MyLogger.Error(e.Message);
            myTag.Value.ErrorCode = -1;
            myTag.Value.Message = e.Message;
        }
    }
    /// <summary>
    /// Issues one device read per block, in list order, and updates every tag of that block. On
    /// success each tag is decoded, stamped and counted as good. On failure each tag has BadTimes
    /// raised and ErrorCode set to -1 while its last Content stays. A failed block does not stop
    /// the blocks after it. Without FillAllReadList first, the blocks are still read but no tag is
    /// updated.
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
        foreach (var pair in AllReadList)
        {
            var AddrType = pair.addrType;
            int begin_addrValue = pair.begin_addrValue;
            int count = pair.count;
            List<MyTag> TagList = pair.TagList;
            // The block's start register is passed as a number together with its address type, and
            // the driver builds the request address from them.
            string addrString = RealDriver.BuildPLCAddress(AddrType, begin_addrValue);
            System.Diagnostics.Stopwatch sw = new();
            sw.Start();
            // The response carries two bytes per register, which is the layout
            // GetValueFromBuffer's offset arithmetic assumes.
            var operateResult = RealDriver.InnerDriverBase.Read(addrString, (UInt16)count);
            // One timestamp, taken as the read returns, is shared by every tag in the block.
            string UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            sw.Stop();
            IxbeVex.MyLogger.Info($"end Read plc from {addrString},{count} words, update {TagList.Count} tags, 耗费时间 {sw.ElapsedMilliseconds} ms");
            if (operateResult.IsSuccess)
            {
                foreach (var myTag in TagList)
                {
                    // begin_addrValue is passed as the offset so that each tag's bytes are located
                    // relative to the block start.
                    GetValueFromBuffer(myTag, operateResult, begin_addrValue, RealDriver);
                    myTag.UpdateTime = UpdateTime;
                    ++myTag.GoodTimes;
                }
            }
            else
            {
                foreach (var myTag in TagList)
                {
                    // Content is not cleared on failure, so readers tell a stale value from a
                    // fresh one by ErrorCode and UpdateTime.
                    ++myTag.BadTimes;
                    myTag.Value.ErrorCode = -1;
                }
                IxbeVex.MyLogger.Error("Read plc, failed---------------------------");
            }
        }
    }

    /// <summary>
    /// Writes one value to the address built from addrType and addrValue, choosing the driver call
    /// by writeDataType. newValue must be an OperateResult of the matching .NET type. The result is
    /// null when newValue's type does not match, when a mask is requested for a type that refuses
    /// one, for String, or when an exception is thrown. These cases are only logged, so callers
    /// must check for null.
    /// </summary>
    public static OperateResult Write3X4X(RealDriverBase RealDriver, DataType writeDataType, OperateResult newValue, string addrType, string addrValue, bool bitEnable, UInt16 bitMask)
    {
        OperateResult result = null;
        try
        {
            // 生产地址，并连接
            string format_addr = RealDriver.BuildPLCAddress(addrType, addrValue);
            switch (writeDataType)
            {
                case DataType.Bool:
                    {
                        if (newValue is OperateResult<Boolean> p)
                        {
                            // Bool is written through the driver's bool overload, and bitEnable is
                            // not consulted for it.
                            result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.SByte:
                    {
                        if (newValue is OperateResult<SByte> p)
                        {
                            if (bitEnable)
                            {
                                IxbeVex.MyLogger.Error($"{writeDataType} not support sbyte bitmask");
                                break;
                            }
                            // Byte and SByte values are widened to Int16 and written as one whole
                            // register. Example: SByte -1 becomes register value 0xFFFF, and Byte
                            // 200 stays 200.
                            result = RealDriver.InnerDriverBase.Write(format_addr, (Int16)p.Content);
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Byte:
                    {
                        if (newValue is OperateResult<Byte> p)
                        {
                            if (bitEnable)
                            {
                                IxbeVex.MyLogger.Error($"{writeDataType} not support byte bitmask");
                                break;
                            }
                            result = RealDriver.InnerDriverBase.Write(format_addr, (Int16)p.Content);
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Int16:
                    {
                        if (newValue is OperateResult<Int16> p)
                        {
                            if (bitEnable)
                            {
                                // A masked write is read-modify-write: the current register is
                                // read first, and only the bits under the mask are replaced. The
                                // read and the write are two separate requests; a failed read
                                // ends the write with the read's failure.
                                OperateResult<Int16> original = RealDriver.InnerDriverBase.ReadInt16(format_addr ?? "");
                                if (!original.IsSuccess)
                                {
                                    result = original;
                                    break;
                                }
                                Int16 originalValue = original.Content;
                                // The mask's trailing zeros give the distance the new value is
                                // shifted into place. Example: mask 0x00F0 shifts by 4, so new
                                // value 7 becomes 0x70, and with original 0x1234 the result is
                                // 0x70 | 0x1204 = 0x1274. New-value bits wider than the mask are
                                // dropped by the AND with the mask.
                                int shiftCount = 0;
                                UInt16 mask = bitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                Int16 temp = (Int16)(p.Content << shiftCount);
                                UInt16 reverseBitMask = (UInt16)~bitMask;
                                Int16 value = (Int16)((temp & bitMask) | (originalValue & reverseBitMask));
                                result = RealDriver.InnerDriverBase.Write(format_addr, value);
                            }
                            else
                            {
                                result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                            }
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.UInt16:
                    {
                        if (newValue is OperateResult<UInt16> p)
                        {
                            if (bitEnable)
                            {
                                // Same read-modify-write as the Int16 case, using unsigned
                                // arithmetic.
                                OperateResult<UInt16> original = RealDriver.InnerDriverBase.ReadUInt16(format_addr ?? "");
                                if (!original.IsSuccess)
                                {
                                    result = original;
                                    break;
                                }
                                UInt16 originalValue = original.Content;
                                int shiftCount = 0;
                                UInt16 mask = bitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                UInt16 temp = (UInt16)(p.Content << shiftCount);
                                UInt16 reverseBitMask = (UInt16)~bitMask;
                                UInt16 value = (UInt16)((temp & bitMask) | (originalValue & reverseBitMask));
                                result = RealDriver.InnerDriverBase.Write(format_addr, value);
                            }
                            else
                            {
                                result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                            }
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Int32:
                    {
                        if (newValue is OperateResult<Int32> p)
                        {
                            if (bitEnable)
                            {
                                OperateResult<Int32> original = RealDriver.InnerDriverBase.ReadInt32(format_addr ?? "");
                                if (!original.IsSuccess)
                                {
                                    result = original;
                                    break;
                                }
                                Int32 originalValue = original.Content;
                                int shiftCount = 0;
                                UInt16 mask = bitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                Int32 temp = p.Content << shiftCount;
                                // ~bitMask on the promoted int sets all 16 upper bits, so the
                                // upper half of the original value is always kept. The mask can
                                // only replace bits among the lower 16 bits of the number.
                                // Example: mask 0x00FF with new value 5 gives (original & ~0xFF) |
                                // 5.
                                Int32 reverseBitMask = ~bitMask;
                                Int32 value = (Int32)((temp & bitMask) | (originalValue & reverseBitMask));
                                result = RealDriver.InnerDriverBase.Write(format_addr, value);
                            }
                            else
                            {
                                result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                            }
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.UInt32:
                    {
                        if (newValue is OperateResult<UInt32> p)
                        {
                            if (bitEnable)
                            {
                                OperateResult<UInt32> original = RealDriver.InnerDriverBase.ReadUInt32(format_addr ?? "");
                                if (!original.IsSuccess)
                                {
                                    result = original;
                                    break;
                                }
                                UInt32 originalValue = original.Content;
                                int shiftCount = 0;
                                UInt16 mask = bitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                UInt32 temp = p.Content << shiftCount;
                                // Widening before ~ keeps the upper 16 bits of the inverted mask
                                // set, so, as with Int32, only the low 16 bits of the number are
                                // open to the mask.
                                UInt32 reverseBitMask = ~(UInt32)bitMask;
                                UInt32 value = (UInt32)((temp & bitMask) | (originalValue & reverseBitMask));
                                result = RealDriver.InnerDriverBase.Write(format_addr, value);
                            }
                            else
                            {
                                result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                            }
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Int64:
                    {
                        if (newValue is OperateResult<Int64> p)
                        {
                            if (bitEnable)
                            {
                                OperateResult<Int64> original = RealDriver.InnerDriverBase.ReadInt64(format_addr ?? "");
                                if (!original.IsSuccess)
                                {
                                    result = original;
                                    break;
                                }
                                Int64 originalValue = original.Content;
                                int shiftCount = 0;
                                UInt16 mask = bitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                Int64 temp = p.Content << shiftCount;
                                // Here the inverted mask keeps the upper 48 bits of the original
                                // 64-bit value, and only the low 16 bits can change.
                                Int64 reverseBitMask = ~(Int64)bitMask;
                                Int64 value = (Int64)((temp & bitMask) | (originalValue & reverseBitMask));
                                result = RealDriver.InnerDriverBase.Write(format_addr, value);
                            }
                            else
                            {
                                result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                            }
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.UInt64:
                    {
                        if (newValue is OperateResult<UInt64> p)
                        {
                            if (bitEnable)
                            {
                                OperateResult<UInt64> original = RealDriver.InnerDriverBase.ReadUInt64(format_addr ?? "");
                                if (!original.IsSuccess)
                                {
                                    result = original;
                                    break;
                                }
                                UInt64 originalValue = original.Content;
                                int shiftCount = 0;
                                UInt16 mask = bitMask;
                                while (((mask & 1) == 0) && mask != 0)
                                {
                                    mask >>= 1;
                                    ++shiftCount;
                                }
                                UInt64 temp = p.Content << shiftCount;
                                UInt64 reverseBitMask = ~(UInt64)bitMask;
                                UInt64 value = (UInt64)((temp & bitMask) | (originalValue & reverseBitMask));
                                result = RealDriver.InnerDriverBase.Write(format_addr, value);
                            }
                            else
                            {
                                result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                            }
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Float32:
                    {
                        if (newValue is OperateResult<Single> p)
                        {
                            if (bitEnable)
                            {
                                // Floating-point values refuse a mask and return null. Without a
                                // mask they are written through the driver's float or double
                                // overload.
                                IxbeVex.MyLogger.Error($"{writeDataType} not support float bitmask");
                                break;
                            }
                            result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.Double64:
                    {
                        if (newValue is OperateResult<Double> p)
                        {
                            if (bitEnable)
                            {
                                IxbeVex.MyLogger.Error($"{writeDataType} not support double bitmask");
                                break;
                            }
                            result = RealDriver.InnerDriverBase.Write(format_addr, p.Content);
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                        }
                    }
                    break;
                case DataType.String:
                    {
                        // Strings are not written: the error is logged and null is returned.
                        IxbeVex.MyLogger.Error($"{writeDataType} 转换数据类型失败");
                    }
                    break;
            }
        }
        catch (Exception e)
        {
            // Each branch assigns result only as its last step, so when an exception from the
            // address builder or the driver reaches here, result is still null.
            IxbeVex.MyLogger.Error(e.Message);
        }

        return result;
    }
}
