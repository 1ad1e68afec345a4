/*
 * Reads an uncompressed BMP through the base class's reader: InitializeImageParameters parses the
 * file header and then the info header, and these headers drive every later seek.
 * GetColorPaletteData returns the bytes between the fixed 54-byte header area and the pixel data.
 * Take computes padded row lengths and byte offsets from the headers and reads either every stored
 * row or the rows and bytes covering a rectangle, keeping the file's bottom-up row order. Take
 * holds a lock while it moves the reader's position and reads.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Collections.Generic;

namespace RenreVex.CodePlus.Drawing
{
    /// <summary>
    /// BMP文件读取器
    /// </summary>
    public class BmpReader : BaseImageReader
    {
        /// <summary>
        /// Take holds this lock so that its seek-and-read sequence on the reader is not interleaved
        /// with another call to Take.
        /// </summary>
        private readonly object _lockerReader = new object();
        /// <summary>
        /// 字节数组
        /// </summary>
        public BmpReader(byte[] bytes) : base(bytes) { }
        /// <summary>
        /// 文件路径
        /// </summary>
        public BmpReader(string path) : base(path) { }
        /// <summary>
        /// 流
        /// </summary>
        public BmpReader(Stream stream) : base(stream) { }
        /// <summary>
        /// BinaryReader
        /// </summary>
        public BmpReader(BinaryReader reader) : base(reader) { }

        /// <summary>
        /// 文件头
        /// </summary>
        public BmpFileHeader FileHeader { get; private set; }
        /// <summary>
        /// 信息头
        /// </summary>
        public BmpInfoHeader InfoHeader { get; private set; }

        /// <summary>
        /// 读取信息头，初始化图像参数
        /// </summary>
        protected override void InitializeImageParameters()
        {
            // Both headers read from the reader's current position, so this order matters: 14
            // bytes of file header come first, then 40 bytes of info header.
            FileHeader = new BmpFileHeader(Reader);
            InfoHeader = new BmpInfoHeader(Reader);
        }

        /// <summary>
        /// 获取颜色板
        /// </summary>
        public byte[] GetColorPaletteData()
        {
            // 54 is the 14-byte file header plus the 40-byte info header; anything before Offset
            // is palette, e.g. Offset 1078 gives 1024 bytes, 256 four-byte entries.
            uint size = FileHeader.Offset - 54;
            if (size > 0)
            {
                // Seek explicitly, since the reader may have been moved by an earlier Take.
                Reader.BaseStream.Position = 54;
                return Reader.ReadBytes((int)size);
            }
            else
            {
                // Offset equal to 54 means pixel data follows the headers directly, so there is no
                // palette.
                return new byte[0];
            }
        }

        /// <summary>
        /// 按区域获取图像数据（截取指定矩形）
        /// </summary>
        /// <param name="rectangle">截取范围（像素单位，裁剪的矩形范围）</param>
        /// <returns>源图像指定矩形内的扫描行数据（像素数据，不包括颜色板数据，从下往上布局）</returns>
        public byte[][] Take(Rectangle rectangle)
        {
            // Only the far edges are checked against the image size; Rectangle.Empty passes
            // because all its values are zero.
            if (rectangle.Left + rectangle.Width > InfoHeader.Width ||
                rectangle.Top + rectangle.Height > InfoHeader.Height)
                throw new ArgumentOutOfRangeException("选中区域超出图像");

            lock (_lockerReader)
            {
                byte[][] raw;

                //每行的字节数，含行尾按4字节补齐的填充
                int rowByteCount = (InfoHeader.Width * InfoHeader.BitCount + 31) / 32 * 4;

                // Row length example: width 10 at 24 bits gives (240 + 31) / 32 * 4 = 32 bytes, 30
                // of pixels plus 2 of padding.
                if (rectangle == Rectangle.Empty)   //为空时图像为全图
                {
                    // Everything from Offset up to the header's Size is taken as pixel data and
                    // handed to Slice with the padded row length, so rows stay in stored bottom-up
                    // order.
                    Reader.BaseStream.Position = FileHeader.Offset;
                    raw = Reader.ReadBytes((int)(FileHeader.Size - FileHeader.Offset))
                        .Slice(rowByteCount).ToArray();
                }
                else
                {
                    //每个像素的位数（1位、4位图像一个字节含多个像素）
                    int pixelBitCount = InfoHeader.BitCount;

                    //矩形在行内的第一个字节
                    int firstByte = rectangle.Left * pixelBitCount / 8;

                    //设置起始位置
                    Reader.BaseStream.Position = FileHeader.Offset +
                        (InfoHeader.Height - rectangle.Top - rectangle.Height) * rowByteCount + firstByte;

                    //每行要读取的字节数：含矩形像素的各字节，不足一字节的像素格式可带上同一字节里矩形外的像素
                    int readByteCount = ((rectangle.Left + rectangle.Width) * pixelBitCount + 7) / 8 - firstByte;

                    //每行要跳过的字节数
                    int skipCount = rowByteCount - readByteCount;

                    // Rows are stored bottom-up, so the start row is Height - Top - rect.Height;
                    // for a 100-row image with Top 10 and Height 20, reading starts at stored row
                    // 70, which is image row 29. For 1-bit pixels with Left 3 and Width 10,
                    // firstByte is 0 and readByteCount is (13 + 7) / 8 = 2.
                    List<byte[]> tempRaw = new List<byte[]>();
                    for (int i = 0; i < rectangle.Height; i++)
                    {
                        // BinaryReader.ReadBytes returns a shorter array instead of throwing if
                        // the stream ends early.
                        byte[] bytes = Reader.ReadBytes(readByteCount);
                        tempRaw.Add(bytes);
                        // readByteCount + skipCount equals rowByteCount, so this lands on
                        // firstByte of the next stored row.
                        Reader.BaseStream.Position += skipCount;
                    }
                    raw = tempRaw.ToArray();
                }

                // Rows come out bottom-up: the first array is the rectangle's lowest image row.
                return raw;
            }
        }

        /// <summary>
        /// BMP文件头
        /// </summary>
        public class BmpFileHeader
        {
            /// <summary>
            /// 文件类型
            /// </summary>
            public string Type { get; }
            /// <summary>
            /// 文件大小，以字节为单位
            /// </summary>
            public uint Size { get; }
            /// <summary>
            /// 保留字
            /// </summary>
            public ushort Reserved1 { get; }
            /// <summary>
            /// 保留字
            /// </summary>
            public ushort Reserved2 { get; }
            /// <summary>
            /// 头文件结尾到实际图像数据之间的偏移字节数
            /// </summary>
            public uint Offset { get; }

            /// <summary>
            /// 构造函数
            /// </summary>
            public BmpFileHeader(string type, uint size, uint offset)
            {
                // Builds a header from values; Reserved1 and Reserved2 stay 0.
                Type = type;
                Size = size;
                Offset = offset;
            }

            /// <summary>
            /// BinaryReader reads little-endian, matching BMP; fields are read in file order, 2 + 4
            /// + 2 + 2 + 4 = 14 bytes.
            /// </summary>
            internal BmpFileHeader(BinaryReader reader)
            {
                Type = Encoding.ASCII.GetString(reader.ReadBytes(2));
                Size = reader.ReadUInt32();
                Reserved1 = reader.ReadUInt16();
                Reserved2 = reader.ReadUInt16();
                // Offset counts from the start of the file; Take and GetColorPaletteData seek to
                // it directly.
                Offset = reader.ReadUInt32();
            }
        }

        /// <summary>
        /// BMP信息头
        /// </summary>
        public class BmpInfoHeader
        {
            /// <summary>
            /// 信息头大小，单位字节，一般为40字节
            /// </summary>
            public uint Size { get; }
            /// <summary>
            /// 图像宽度，单位像素
            /// </summary>
            public int Width { get; }
            /// <summary>
            /// 图像高度，单位像素
            /// </summary>
            public int Height { get; }
            /// <summary>
            /// （目标设备的级别），必须是1
            /// </summary>
            public ushort Planes { get; }
            /// <summary>
            /// 颜色深度，每个像素所需的位数，必须是1（双色），4（16色），8(256色)或24（真彩色）之一
            /// </summary>
            public ushort BitCount { get; }
            /// <summary>
            /// 位图压缩类型，必须是 0（不压缩）
            /// </summary>
            public uint Compression { get; }
            /// <summary>
            /// 图像大小，单位为字节，若此处BI_RGB则设置为文件数据域大小
            /// </summary>
            public uint SizeImage { get; }
            /// <summary>
            /// （水平像素数/米）
            /// </summary>
            public uint XPelsPerMeter { get; }
            /// <summary>
            /// （垂直像素数/米）
            /// </summary>
            public uint YPelsPerMeter { get; }
            /// <summary>
            /// 位图实际使用的彩色表中的颜色索引数为0，则按照2的bitcount次方来计算。
            /// </summary>
            public uint ClrUsed { get; }
            /// <summary>
            /// 对图像显示有重要影响的颜色索引数目。如果是0，表示都重要。
            /// </summary>
            public uint ClrImportant { get; }

            /// <summary>
            /// 构造函数
            /// </summary>
            public BmpInfoHeader(uint size, int width, int height, ushort planes, ushort bitCount, uint compression,
                uint sizeImage, uint xPelsPerMeter = 0, uint yPelsPerMeter = 0, uint clrUsed = 0, uint clrImportant = 0)
            {
                // Optional resolution and colour-count arguments default to 0.
                Size = size;
                Width = width;
                Height = height;
                Planes = planes;
                BitCount = bitCount;
                Compression = compression;
                SizeImage = sizeImage;
                XPelsPerMeter = xPelsPerMeter;
                YPelsPerMeter = yPelsPerMeter;
                ClrUsed = clrUsed;
                ClrImportant = clrImportant;
            }

            /// <summary>
            /// Reads 40 bytes in field order; Width, Height and BitCount feed Take's row-length and
            /// offset arithmetic.
            /// </summary>
            internal BmpInfoHeader(BinaryReader reader)
            {
                Size = reader.ReadUInt32();
                Width = reader.ReadInt32();
                Height = reader.ReadInt32();
                Planes = reader.ReadUInt16();
                BitCount = reader.ReadUInt16();
                Compression = reader.ReadUInt32();
                SizeImage = reader.ReadUInt32();
                XPelsPerMeter = reader.ReadUInt32();
                YPelsPerMeter = reader.ReadUInt32();
                ClrUsed = reader.ReadUInt32();
                ClrImportant = reader.ReadUInt32();
            }
        }
    }
}
