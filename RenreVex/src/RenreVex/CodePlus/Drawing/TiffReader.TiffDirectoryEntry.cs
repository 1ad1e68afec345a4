/*
 * Reads one 12-byte TIFF directory entry and works out where its value lives. Small values sit in
 * the entry itself; larger ones are fetched from the offset stored there. The reader's byte order
 * decides how Tag, Type, Count and ValueOrOffset are decoded, while Data holds raw bytes.
 * GetByteLength supplies each type's element size.
 */
namespace RenreVex.CodePlus.Drawing
{
    public partial class TiffReader
    {

        /// <summary>
        /// 目录项结构
        /// </summary>
        /// <remarks>
        /// Tag代表每个TAG的意义  
        /// Type代表数据类型  
        /// count代表数据长度  
        /// ValueOrOffset表示是数值还是偏移量
        /// 每个IFD(图像文件目录)条目的字段长度为12字节
        /// </remarks>
        public class TiffDirectoryEntry
        {
            /// <summary>
            /// 表示TAG值，如0x100  无符号两字节 
            /// </summary>
            public TiffTags Tag { get; }

            /// <summary>
            /// 数据类型 无符号两字节
            /// </summary>
            public TiffDataType Type { get; }

            /// <summary>
            /// 数据数量，注意不是一共多少字节，而与Type类型有关 格式为无符号4字节
            /// </summary>
            public uint Count { get; }

            /// <summary>
            /// 值或偏移量 无符号4字节
            /// </summary>
            /// <remarks>
            /// 如果数据总长不超过4字节，则此处为数据的值，
            /// 如果数据超过4字节或者为RATIONAL DOUBLE，...则此处为偏移量。
            /// 然后读取文件偏移位置处数据，数据大小为GetByteLength()*Count(数据长度)
            /// </remarks>
            public uint ValueOrOffset { get; }

            /// <summary>
            /// Either the four inline bytes or those read from the offset; the public constructor
            /// leaves it null.
            /// </summary>
            internal byte[] Data { get; }

            internal TiffDirectoryEntry(TiffBinaryReader reader)
            {
                Tag = (TiffTags)reader.ReadUInt16();
                Type = (TiffDataType)reader.ReadUInt16();
                Count = reader.ReadUInt32();
                // The four bytes are captured raw, then the stream steps back so the same bytes
                // are read again as a byte-order-aware uint.
                Data = reader.ReadBytes(4);
                reader.BaseStream.Position -= 4;
                ValueOrOffset = reader.ReadUInt32();

                // && binds tighter than ||. A SHORT with Count 2 fits in 4 bytes and stays inline;
                // with Count 3 it needs 6 bytes and is fetched. RATIONAL, SRATIONAL and DOUBLE are
                // always fetched. GetByteLength runs only when Count is above 1, so an unknown
                // type with Count 1 does not throw.
                if (Count > 1 && Type.GetByteLength() * Count > 4 || Type == TiffDataType.RATIONAL || Type == TiffDataType.SRATIONAL || Type == TiffDataType.DOUBLE)
                {
                    long begin = reader.BaseStream.Position;
                    reader.BaseStream.Position = ValueOrOffset;
                    long available = System.Math.Max(0L, reader.BaseStream.Length - ValueOrOffset);
                    // The length is clamped to what is left in the stream. A LONG with Count 10 at
                    // offset 100 in a 120-byte stream asks for 40 bytes and reads 20; an offset
                    // past the end reads nothing.
                    long byteLength = System.Math.Min((long)Type.GetByteLength() * Count, System.Math.Min(available, int.MaxValue));
                    Data = reader.ReadBytes((int)byteLength);
                    // Returning to the saved position lets the next entry be read right after this
                    // one.
                    reader.BaseStream.Position = begin;
                }
            }

            /// <summary>
            /// 构造函数
            /// </summary>
            public TiffDirectoryEntry(TiffTags tag, TiffDataType type, uint count, uint valueOrOffset)
            {
                Tag = tag;
                Type = type;
                Count = count;
                ValueOrOffset = valueOrOffset;
            }
        }
    }


    /// <summary>
    /// 数据类型扩展类
    /// </summary>
    public static class TiffDataTypeExtensions
    {
        /// <summary>
        /// 获取数据项长度
        /// </summary>
        /// <exception cref="System.NotImplementedException"></exception>
        public static int GetByteLength(this TiffReader.TiffDataType dataType)
        {
            // RATIONAL and SRATIONAL are pairs of 32-bit integers, hence 8 bytes; any other code
            // throws NotImplementedException.
            return dataType switch
            {
                TiffReader.TiffDataType.BYTE => sizeof(byte),
                TiffReader.TiffDataType.ASCII => sizeof(byte),
                TiffReader.TiffDataType.SHORT => sizeof(short),
                TiffReader.TiffDataType.LONG => sizeof(int),
                TiffReader.TiffDataType.RATIONAL => 8,
                TiffReader.TiffDataType.SBYTE => sizeof(byte),
                TiffReader.TiffDataType.UNDEFINED => sizeof(byte),
                TiffReader.TiffDataType.SSHORT => sizeof(short),
                TiffReader.TiffDataType.SLONG => sizeof(int),
                TiffReader.TiffDataType.SRATIONAL => 8,
                TiffReader.TiffDataType.FLOAT => sizeof(float),
                TiffReader.TiffDataType.DOUBLE => sizeof(double),
                _ => throw new System.NotImplementedException("未知的数据类型"),
            };
        }
    }
}
