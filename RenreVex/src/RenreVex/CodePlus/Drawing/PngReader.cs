/*
 * Parses a PNG byte stream into its chunks. InitializeImageParameters checks the signature, reads
 * length-prefixed chunks until IEND, and then builds typed views over them. PngFileHeaderChunk
 * decodes the IHDR fields, and PngPaletteChunk turns PLTE bytes into colors. Each IDAT chunk
 * becomes a PngImageDataChunk that keeps a reference to the header. The views read from the
 * PngChunk objects stored in Chunks rather than holding their own copies.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Collections.Generic;
using System.IO.Compression;

namespace RenreVex.CodePlus.Drawing
{
    /// <summary>
    /// PNG文件读取器
    /// </summary>
    public class PngReader : BaseImageReader
    {
        /// <summary>
        /// PNG数据块列表
        /// </summary>
        /// <remarks>除过文件头之外的数据块</remarks>
        public List<PngChunk> Chunks { get; } = new List<PngChunk>();

        /// <summary>
        /// 字节数组
        /// </summary>
        public PngReader(byte[] bytes) : base(bytes) { }
        /// <summary>
        /// 文件路径
        /// </summary>
        public PngReader(string path) : base(path) { }
        /// <summary>
        /// 流
        /// </summary>
        public PngReader(Stream stream) : base(stream) { }
        /// <summary>
        /// BinaryReader
        /// </summary>
        public PngReader(BinaryReader reader) : base(reader) { }


        /// <summary>
        /// PNG文件头
        /// </summary>
        public PngFileHeaderChunk FileHeader { get; private set; }
        /// <summary>
        /// PNG颜色板
        /// </summary>
        /// <remarks>灰度图像或真彩色图像中不包含PLTE数据块</remarks>
        public PngPaletteChunk Palette { get; private set; }
        /// <summary>
        /// PNG图像数据
        /// </summary>
        public PngImageDataChunk[] ImageData { get; private set; }


        /// <summary>
        /// 读取各PNG数据块
        /// </summary>
        protected override void InitializeImageParameters()
        {
            // Rewinds first, because the signature is expected at byte 0 whatever the stream
            // position was.
            Reader.BaseStream.Position = 0;
            // Only the first Signature.Length bytes are compared; a shorter stream yields fewer
            // bytes and fails the same check.
            if (!Reader.ReadBytes(Signature.Length).SequenceEqual(Signature))
                throw new InvalidDataException("不是合法的PNG数据格式");

            PngChunk chunk;
            // A do-while adds the IEND chunk itself before the loop stops. A stream without IEND
            // runs out, and the reader throws EndOfStreamException.
            do
            {
                // Every PngChunk reads from the shared Reader, so chunks must be constructed one
                // after another in stream order.
                chunk = new PngChunk(Reader);
                // Chunks keeps every chunk in file order, including IHDR, IEND and types not
                // handled here.
                Chunks.Add(chunk);
            } while (chunk.Name != "IEND");

            // The header is built first because every PngImageDataChunk holds it; only the first
            // IHDR is used.
            FileHeader = new PngFileHeaderChunk(Chunks.FirstOrDefault(c => c.Name == "IHDR"));
            // IDAT chunks keep their file order, which matters because their data forms one
            // compressed stream when joined.
            ImageData = Chunks.Where(c => c.Name == "IDAT").Select(c => new PngImageDataChunk(FileHeader, c)).ToArray();
            // Palette stays null when the file has no PLTE chunk, as in grayscale images; only the
            // first PLTE is used.
            Palette = Chunks.Where(c => c.Name == "PLTE").Select(c => new PngPaletteChunk(c)).FirstOrDefault();
        }

        /// <summary>
        /// PNG文件签名
        /// </summary>
        public static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>
        /// PNG数据块
        /// </summary>
        /// <remarks>
        /// 数据块作为数据流的基本单位：  
        /// + 数据区域：可以为0到2147483647字节内的任何长度；长度由Length的值给出
        /// + 长度（4个字节）：数据块中数据域的长度。长度中必须包含2147483647以内的且不带+/-号的整数
        /// + 块类型代码（4个字节）：像 IHDR, PLTE或者 IDAT。只包含大小写的拉丁字符。  
        ///     当块类型代码中有一个32字节空格的二进制数据，则将第5位的值用于指示块操作。
        /// + CRC（4个字节）：用32位CRC对块类型代码和数据域进行校验，但不包含长度域
        /// </remarks>
        public class PngChunk
        {
            /// <summary>
            /// The data length as read from the file, after conversion from the big-endian order
            /// PNG uses.
            /// </summary>
            internal uint Length { get; set; }

            /// <summary>
            /// 块类型代码（4个字节）
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 具体的块数据（0~2147483647字节）
            /// </summary>
            public byte[] Data { get; set; }

            /// <summary>
            /// CRC循环校验码（4个字节）
            /// </summary>
            public byte[] Crc { get; set; }

            internal PngChunk(BinaryReader reader)
            {
                // A chunk is its length, a four-byte type, the data and four CRC bytes, read
                // strictly in that order so the stream ends at the start of the next chunk.
                Length = reader.ReadUInt32().ConvertEndianness();
                Name = reader.ReadBytes(4).EncodeToString();
                // The cast to int turns a length above int.MaxValue negative, and ReadBytes then
                // throws ArgumentOutOfRangeException; a short stream returns fewer bytes than
                // Length.
                Data = reader.ReadBytes((int)Length);
                Crc = reader.ReadBytes(4);
            }
        }

        /// <summary>
        /// PNG文件头
        /// </summary>
        /// <remarks>
        /// 文件头数据块IHDR  
        /// 该数据块由13字节组成
        /// </remarks>
        public class PngFileHeaderChunk
        {
            /// <summary>
            /// 图像宽度，以像素为单位
            /// </summary>
            public uint Width { get; set; }
            /// <summary>
            /// 图像高度，以像素为单位
            /// </summary>
            public uint Height { get; set; }

            /// <summary>
            /// 每个像素点作用
            /// </summary>
            /// <remarks>
            /// 每个像素所占的位数：  
            /// 可能的值依赖于颜色类型（如下）。  
            /// 颜色类型的值用于表示每个是否带有调色板信息（PLTE常量块），是否是彩色的，是否带有Alpha通道。
            /// </remarks>
            public byte BitDepth { get; set; }

            /// <summary>
            /// 标记的值，由颜色类型的值合成
            /// </summary>
            /// <remarks>
            /// 值为 0 (灰度图像)：每个像素点上包含的灰度位数是1、2、4、8或16  
            /// 值为 2 (真彩色)：每个通道中位数为8或者16，三个通道  
            /// 值为 3 ：索引化颜色。在本种颜色类型中，每个通道维度位数为1、2、4、8三种，并且此时必须存在一个PLTE调色板常量块  
            /// 值为 4 (带Alpha灰度图像)：每个灰度图像类型的通道中位数为8或者16，带上每个像素点上8或16位的alpha通道。  
            /// 值为 6 (带Alpha通道的真彩色)：每个真彩色类型的通道中位数为8或者16，另外添加每个像素点上8或16位的alpha通道。
            /// </remarks>
            public PngColorType ColorType { get; set; }
            /// <summary>
            /// 压缩方式标识，用于确定该文件数据压缩方法，当前仅定义了undefined==0(定义了开放的压缩方式，但是保留未用)
            /// </summary>
            [Obsolete("当前所有数据均为0")]
            public PngCompressionMethod CompressionMethod { get; set; }
            /// <summary>
            /// 过滤方式标识，由0~4循环的过滤行方式
            /// </summary>
            public PngFilterMethod FilterMethod { get; set; }
            /// <summary>
            /// 标识隔行方式
            /// </summary>
            public PngInterlaceMethod InterlaceMethod { get; set; }

            /// <summary>
            /// 构造
            /// </summary>
            internal PngFileHeaderChunk(PngChunk chunk)
            {
                // The 13-byte IHDR data is read in its fixed order: width and height as 32-bit
                // values, then five single bytes.
                using (MemoryStream stream = new MemoryStream(chunk.Data))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // Width and Height pass through ConvertEndianness because PNG stores them
                    // big-endian, while BinaryReader reads little-endian.
                    Width = reader.ReadUInt32().ConvertEndianness();
                    Height = reader.ReadUInt32().ConvertEndianness();
                    BitDepth = reader.ReadByte();
                    // The casts do not check the byte, so an unlisted value such as color type 5
                    // is kept as a bare enum number.
                    ColorType = (PngColorType)reader.ReadByte();
                    CompressionMethod = (PngCompressionMethod)reader.ReadByte();
                    FilterMethod = (PngFilterMethod)reader.ReadByte();
                    // InterlaceMethod is the last field read; any further bytes in Data are
                    // ignored.
                    InterlaceMethod = (PngInterlaceMethod)reader.ReadByte();
                }
            }
            /// <summary>
            /// PNG颜色类型
            /// </summary>
            /// <remarks>Enum辅助值，用于生成实际的ColorType值</remarks>
            public enum PngColorType : byte
            {
                /// <summary>
                /// 灰度图像
                /// </summary>
                Grayscale = 0,

                /// <summary>
                /// 真彩色
                /// </summary>
                TrueColor = 2,

                /// <summary>
                /// 索引化颜色
                /// </summary>
                IndexedColor = 3,
                /// <summary>
                /// 带Alpha灰度图像
                /// </summary>
                GrayscaleWithAlpha = 4,
                /// <summary>
                /// 带Alpha通道的真彩色
                /// </summary>
                TruecolorWithAlpha = 6
            }

            /// <summary>
            /// PNG压缩方式
            /// </summary>
            public enum PngCompressionMethod : byte
            {
                /// <summary>
                /// 通常采用的压缩算法为Deflate
                /// </summary>
                Deflate = 0
            }

            /// <summary>
            /// PNG过滤类型
            /// </summary>
            public enum PngFilterMethod : byte
            {
                /// <summary>
                /// 为了适应过滤器，使一行扫描时的数据适宜于压缩中的解压缩，应当指出每一行开始是采用Adaptive方式进行过滤的
                /// </summary>
                Adaptive = 0,
            }

            /// <summary>
            /// 隔行处理方式
            /// </summary>
            /// <remarks>
            /// 对于隔行处理方式， 图像的行是以一种不连续的顺序进行存储的， 每一行包括那些重要的倍数的像素点。  
            /// 隔行处理方式允许一个粗糙的图像有一个早期的显示。
            /// </remarks>
            public enum PngInterlaceMethod : byte
            {
                /// <summary>
                /// 非隔行
                /// </summary>
                None = 0,
                /// <summary>
                /// 有7次行传递的Adam7隔行方式
                /// </summary>
                Adam7 = 1
            }
        }

        /// <summary>
        /// PNG调色板
        /// </summary>
        /// <remarks>
        /// PNG文件中不包含PLTE数据块  
        /// 当色彩类型为索引化颜色(值为3)时，存在PLTE数据块  
        /// 当色彩类型为真彩色(值为 2 和 6), 该数据块则为可选项 
        /// </remarks>
        public class PngPaletteChunk
        {
            /// <summary>
            /// Holds the source chunk, so GetColorData returns its bytes directly.
            /// </summary>
            private readonly PngChunk chunk;

            /// <summary>
            /// 颜色数量
            /// </summary>
            public int ColorCount { get; }

            /// <summary>
            /// 获取颜色数据
            /// </summary>
            public byte[] GetColorData => chunk.Data;

            /// <summary>
            /// 构造函数
            /// </summary>
            public PngPaletteChunk(PngChunk chunk)
            {
                this.chunk = chunk;
                // Integer division drops a trailing partial entry: 768 bytes give 256 colors, and
                // 770 bytes still give 256.
                ColorCount = chunk.Data.Length / 3;   //三个字节表示一种颜色
            }
            /// <summary>
            /// 获取颜色列表
            /// </summary>
            public Color[] GetColors() => GetColorData.Slice(3).Select(v => Color.FromArgb(v[0], v[1], v[2])).ToArray();
        }

        /// <summary>
        /// PNG图像数据
        /// </summary>
        public class PngImageDataChunk
        {
            private readonly PngFileHeaderChunk headerChunk;
            private readonly PngChunk chunk;

            /// <summary>
            /// 构造函数
            /// </summary>
            public PngImageDataChunk(PngFileHeaderChunk headerChunk, PngChunk chunk)
            {
                this.headerChunk = headerChunk;
                this.chunk = chunk;
            }

            /// <summary>
            /// 获取原始数据
            /// </summary>
            /// <returns>压缩的图像像素</returns>
            public byte[] GetRawData() => chunk.Data;


            // 依靠采用Deflate算法(Deflate 数据格式号为1.3)将所有压缩后的数据块连接在一起形成一个单一的数据流
            // http://www.w3.org/TR/2003/REC-PNG-20031110/#10Compression  这里本应该是Z-Library


            private static byte[] DecompressImageData(byte[] compressedData)
            {
                // The whole decompressed result is buffered in memory before it is returned.
                using (MemoryStream inStream = new MemoryStream(compressedData))
                using (MemoryStream outStream = new MemoryStream())
                {
                    using (DeflateStream decompressionStream = new DeflateStream(inStream, CompressionMode.Decompress))
                        decompressionStream.CopyTo(outStream);
                    // ToArray copies the output out before the using blocks dispose both streams.
                    return outStream.ToArray();
                }
            }

            private static byte[] CompressImageData(byte[] deompressedData)
            {
                // Works in the opposite direction to DecompressImageData: it reads the plain bytes
                // and writes raw deflate output.
                using (MemoryStream inStream = new MemoryStream(deompressedData))
                using (MemoryStream outStream = new MemoryStream())
                {
                    // leaveOpen keeps outStream usable after the DeflateStream is disposed. That
                    // disposal must happen before ToArray so the final compressed block is
                    // written.
                    using (DeflateStream compressionStream = new DeflateStream(outStream, CompressionMode.Compress, true))
                        inStream.CopyTo(compressionStream);
                    return outStream.ToArray();
                }
            }
        }
    }
}
