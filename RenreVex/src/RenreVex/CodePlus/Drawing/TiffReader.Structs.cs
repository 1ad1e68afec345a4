using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace RenreVex.CodePlus.Drawing
{
    public partial class TiffReader
    {
        /// <summary>
        /// TIFF文件头
        /// </summary>
        public class TiffFileHeader
        {
            /// <summary>
            /// 字节顺序标记
            /// </summary>
            public ByteOrder ByteOrder { get; set; }
            /// <summary>
            /// 文件标识符，必须为42（编码为字节顺序指示的顺序）
            /// </summary>
            public ushort Identifier { get; set; }
            /// <summary>
            /// 第一个IFD的偏移量。第一个IFD可以是文件中的任何偏移。IFD可以按任何顺序放置在文件中，但必须在IFD的2字节边界开始。
            /// </summary>
            public int IFDOffset { get; set; }

            /// <summary>
            /// 构造函数
            /// </summary>
            public TiffFileHeader(ByteOrder byteOrder, int firstIFDOffset)
            {
                ByteOrder = byteOrder;
                Identifier = 0x002A;
                IFDOffset = firstIFDOffset;
            }

            internal TiffFileHeader(TiffBinaryReader reader)
            {
                reader.BaseStream.Position = 0;
                ByteOrder = reader.ReadBytes(2).EncodeToString() == "II" ? ByteOrder.LittleEndian : ByteOrder.BigEndian;
                reader.ByteOrder = ByteOrder;
                Identifier = reader.ReadUInt16();
                IFDOffset = reader.ReadInt32();
            }
        }
        /// <summary>
        /// Tiff二进制读取器
        /// </summary>
        public class TiffBinaryReader : BinaryReader
        {
            /// <summary>
            /// 字节序
            /// </summary>
            public ByteOrder ByteOrder { get; set; }

            /// <summary>
            /// 构造函数
            /// </summary>
            public TiffBinaryReader(Stream input) : base(input) { }

            public override ushort ReadUInt16()
            {
                var v = base.ReadUInt16();
                return ByteOrder == ByteOrder.BigEndian ? (ushort)((v >> 8) | (v << 8)) : v;
            }

            public override short ReadInt16() => unchecked((short)ReadUInt16());

            public override uint ReadUInt32()
            {
                var v = base.ReadUInt32();
                return ByteOrder == ByteOrder.BigEndian
                    ? (v >> 24) | ((v >> 8) & 0xFF00u) | ((v << 8) & 0xFF0000u) | (v << 24)
                    : v;
            }

            public override int ReadInt32() => unchecked((int)ReadUInt32());
        }

        /// <summary>
        /// 设备图像目录
        /// </summary>
        public class TiffFileDirectory
        {
            /// <summary>
            /// 设备图像文件目录条目
            /// </summary>
            public TiffDirectoryEntry[] Entries { get; }

            public uint ImageWidth => GetEntry(TiffTags.ImageWidth).ValueOrOffset;
            public uint ImageLength => GetEntry(TiffTags.ImageLength).ValueOrOffset;
            public uint StripOffsets => GetEntry(TiffTags.StripOffsets).ValueOrOffset;
            public uint RowsPerStrip => GetEntry(TiffTags.RowsPerStrip).ValueOrOffset;
            public uint StripByteCounts => GetEntry(TiffTags.StripByteCounts).ValueOrOffset;
            public double XResolution => GetRational(TiffTags.XResolution);
            public double YResolution => GetRational(TiffTags.YResolution);
            public uint ResolutionUnit => GetEntry(TiffTags.ResolutionUnit).ValueOrOffset;
            public ushort[] BitsPerSample => GetEntry(TiffTags.BitsPerSample).Data.Slice(2).Take((int)GetEntry(TiffTags.BitsPerSample).Count).Select(x => BitConverter.ToUInt16(x, 0)).ToArray();

            public TiffCompression Compression => (TiffCompression)GetEntry(TiffTags.Compression).ValueOrOffset;
            public TiffPhotometricInterpretation PhotometricInterpretation => (TiffPhotometricInterpretation)GetEntry(TiffTags.PhotometricInterpretation).ValueOrOffset;


            /// <summary>
            /// 构造函数
            /// </summary>
            public TiffFileDirectory(TiffDirectoryEntry[] idfs)
            {
                Entries = idfs;
            }
            internal TiffFileDirectory(TiffBinaryReader reader)
            {
                var idfs = new System.Collections.Generic.List<TiffDirectoryEntry>();
                var entryCount = reader.ReadUInt16();
                while (entryCount-- > 0)
                {
                    var entry = new TiffDirectoryEntry(reader);
                    idfs.Add(entry);
                }
                Entries = idfs.ToArray();
            }

            public TiffDirectoryEntry GetEntry(TiffTags tag) => Entries.FirstOrDefault(e => e.Tag == tag);

            /// <summary>
            /// RATIONAL 条目的值：分子除以分母
            /// </summary>
            private double GetRational(TiffTags tag)
            {
                byte[] data = GetEntry(tag).Data;
                return BitConverter.ToUInt32(data, 0) / (double)BitConverter.ToUInt32(data, 4);
            }
        }

        /// <summary>
        /// Tiff标签
        /// </summary>
        /// <remarks>在字段描述中，任何对正整数的参考都是指非零的正整数。Count（ANY）表示二、四字节扳倒格式的任何一个</remarks>
        public enum TiffTags : ushort
        {
            /// <summary>
            /// 一般性数据指标，新的子文件类型标记，0/允许一个设备提取另一个的部分信息。
            /// </summary>
            NewSubfileType = 254,

            /// <summary>
            /// 一般性数据指标，已弃用的标记，非0/使用NewSubfileType
            /// </summary>
            SubfileType = 255,

            /// <summary>
            /// 图像数据资料，图像的最左边像素的幅度
            /// </summary>
            ImageWidth = 256,

            /// <summary>
            /// 图像数据资料，图像的纵向长度
            /// </summary>
            ImageLength = 257,

            /// <summary>
            /// 图像数据资料，每个颜色分量占用的位深度
            /// </summary>
            BitsPerSample = 258,

            /// <summary>
            /// 图像数据资料，当前图像的压缩方法 默认1
            /// </summary>
            Compression = 259,

            /// <summary>
            /// 图像数据资料，图像颜色映射方法，参考[PhotometricInterpretation]
            /// </summary>
            PhotometricInterpretation = 262,

            /// <summary>
            /// 图像数据资料，阈值，描述扫描仪图像是如何被阈值化的。开值1
            /// </summary>
            Thresholding = 263,

            /// <summary>
            /// 图像数据资料，线性图像的水平像素数
            /// </summary>
            CellWidth = 264,

            /// <summary>
            /// 图像数据资料，...
            /// </summary>
            CellLength = 265,

            /// <summary>
            /// 图像数据资料，每个字节的像素顺序，1从左向右 2从右向左
            /// </summary>
            FillOrder = 266,

            /// <summary>
            /// 记录图像信息
            /// </summary>
            ImageDescription = 270,

            /// <summary>
            /// 记录计算机制造商
            /// </summary>
            Make = 271,

            /// <summary>
            /// 记录计算机型号
            /// </summary>
            Model = 272,

            /// <summary>
            /// 图像数据资料，图像数据的起始位置相对于文件开始的偏移量
            /// </summary>
            StripOffsets = 273,

            /// <summary>
            /// 图像数据资料，图像的方向 默认1 量化取值见规范
            /// </summary>
            Orientation = 274,

            /// <summary>
            /// 图像数据资料，图像颜色分量数目，一般为3(RGB)，常为BitsPerSample数组长度
            /// </summary>
            SamplesPerPixel = 277,

            /// <summary>
            /// 图像数据资料，图像条带的高度，默认2^32-1(整个图像)
            /// </summary>
            RowsPerStrip = 278,

            /// <summary>
            /// 图像数据资料，压缩后图像条带的字节数
            /// </summary>
            StripByteCounts = 279,
            MinSampleValue = 280,
            MaxSampleValue = 281,

            /// <summary>
            /// 图像数据资料，水平方向的分辨率，一般使用RATIONAL类型表示
            /// </summary>
            XResolution = 282,

            /// <summary>
            /// 图像数据资料，垂直方向的分辨率，一般使用RATIONAL类型表示
            /// </summary>
            YResolution = 283,

            /// <summary>
            /// 图像数据资料，每个像素点各颜色分量的存储方式 1chunky一单位凌乱存储 2planar按颜色分量分别分开排列
            /// </summary>
            PlanarConfiguration = 284,
            FreeOffsets = 288,
            FreeByteCounts = 289,
            GrayResponseUnit = 290,
            GrayResponseCurve = 291,

            /// <summary>
            /// 图像数据资料，分辨率的单位
            /// </summary>
            ResolutionUnit = 296,
            Software = 305,
            DateTime = 306,
            Artist = 315,
            HostComputer = 316,
            ColorMap = 320,
            ExtraSamples = 338,
            Copyright = 33432
        }

        /// <summary>
        /// TIFF文件图像数据分割方式（行填充机制）
        /// </summary>
        public enum TiffCompression : ushort
        {
            /// <summary>
            /// 无压缩
            /// </summary>
            None = 1,
            /// <summary>
            /// CCITT模型，行程编码方案，非自适应压缩模式，像素级二值化图，压缩率2~20倍
            /// </summary>
            CCITTRLE = 2,

            /// <summary>
            /// CCITT模型，T.4编码方案，非自适应压缩模式，定频间隔采样并保持差值像素，像素级二值化图，压缩率2~20倍
            /// </summary>
            CCITT_T4_FAX3 = 3,

            /// <summary>
            /// CCITT模型，T.6编码方案，分类或者语境敏感的压缩模式，定频间隔采样并保持差值像素，像素级二值化图，压缩率2~20倍
            /// </summary>
            CCITT_T6_FAX4 = 4,

            /// <summary>
            /// LZW编码算法，无损压缩，采用无最大容量哈希表和边归流输出的编码表，压缩率2~5倍
            /// </summary>
            LZW = 5,

            /// <summary>
            /// ***遗弃！***JPEG算法(旧样式) 无Huffman编码，块DCT编码，YUV11:2:2/4:2:0混合编码，压缩率10~16倍
            /// </summary>
            OJPEG = 6,

            /// <summary>
            /// JPEG算法(新样式) 有Huffman编码，块DCT编码，YUV11:2:2/4:2:0混合编码，压缩率10~16倍
            /// </summary>
            JPEG = 7,

            /// <summary>
            /// Next编码器，语境自适应的压缩模式。压缩率1~2倍
            /// </summary>
            Next = 32766,

            /// <summary>
            /// CCITT模型，...模式，RLE算法的行编码扩展，压缩率2~20倍
            /// </summary>
            CCITTRLEW = 32771,

            /// <summary>
            /// Macintosh算法，行程编画，压缩率1.2~1.7倍
            /// </summary>
            PackBits = 32773,

            /// <summary>
            /// ThunderScan算法，四位行程编画，压缩率2倍
            /// </summary>
            ThunderScan = 32809,

            /// <summary>
            /// IT8算法，三位数据，页面总宽的校正，字节下界定位
            /// </summary>
            It8CTPad = 32895,

            /// <summary>
            /// IT8算法，线性艺术品，线性条带宽度的校正
            /// </summary>
            It8LW = 32896,

            /// <summary>
            /// IT8算法，单色图像，单色图像中最近像素的校正
            /// </summary>
            It8MP = 32897,

            /// <summary>
            /// IT8算法，二值化图像，二值图像的最近像素的校正
            /// </summary>
            It8BL = 32898,

            /// <summary>
            /// PixarFilm算法，线性算术编码的10bit实时图像
            /// </summary>
            PixarFilm = 32908,

            /// <summary>
            /// PixarLog算法，线性算术编码的电子显微镜图像，10bit强度数据+校验码，压缩率3~4倍
            /// </summary>
            PixarLog = 32909,

            /// <summary>
            /// Adobe的Deflate信息，Lepel-Zip编码(无损压缩)，2011年后不推荐使用
            /// </summary>
            Deflate = 32946,

            /// <summary>
            /// Adobe的Deflate信息，Lepel-Zip编码(无损压缩)推荐使用标准
            /// </summary>
            AdobeDeflate = 8,

            DCS = 32947,

            JBig = 34661,

            SGILog = 34676,

            SGILog24 = 34677,

            JP2000 = 34712
        }

        /// <summary>
        /// 颜色映射方法枚举值PhotometricInterpretation
        /// </summary>
        public enum TiffPhotometricInterpretation : ushort
        {
            /// <summary>
            /// 黑白图或灰度图 0代表白色 1代表黑色 （0黑1白）
            /// </summary>
            WhiteIsZero = 0,

            /// <summary>
            /// 黑白图或灰度图 1代表白色 0代表黑色 （0白1黑）
            /// </summary>
            BlackIsZero = 1,

            /// <summary>
            /// 彩图
            /// </summary>
            RGB = 2,

            /// <summary>
            /// 彩图 单值映射（256色）
            /// </summary>
            PaletteColor = 3,

            /// <summary>
            /// 图像数据的采样值作为一个透明度蒙版。 掩码为二进制位，此处为类灰度图的掩码，于灰度图无异。 颜色表不需要映射。
            /// </summary>
            TransparencyMask = 4
        }

        /// <summary>
        /// 字节顺序枚举值
        /// </summary>
        public enum ByteOrder
        {
            /// <summary>
            /// <para>小端/尾端，小端将低序存储在开始处（低字节）是最常见的配置。</para>
            /// <para>各类文档中也表示，高字节数据存储在内存的低地址上，低字节数据存储在内存高地址上</para>
            /// <para>即右拉顺序读取</para>
            /// </summary>
            LittleEndian = 0,
            /// <summary>
            /// <para>大端/首端，在大端字节存储中，最重要的字节是最后的字节（高字节）</para>
            /// <para>各类文档中表示，高字节数据存储在内存高地址，低字节数据存储在内存低地址</para>
            /// <para>即从左到右顺序读取</para>
            /// </summary>
            BigEndian = 1,
        }

        /// <summary>
        /// TIFF数据类型
        /// </summary>
        public enum TiffDataType : ushort
        {

            /// <summary>
            /// 无符号8位整数
            /// </summary>
            BYTE = 1,
            /// <summary>
            /// ASCII字符串
            /// </summary>
            ASCII = 2,

            /// <summary>
            /// 无符号16位整数
            /// </summary>
            SHORT = 3,

            /// <summary>
            /// 无符号32位整数
            /// </summary>
            LONG = 4,

            /// <summary>
            /// 无符号32位整数对
            /// </summary>
            /// <remarks>存储为共64位值</remarks>
            RATIONAL = 5,

            /// <summary>
            /// 有符号8位整数数据
            /// </summary>
            SBYTE = 6,
            /// <summary>
            /// 一个字节允许定义字段的类型是任意的取值范围，不受TIFF规范限制
            /// </summary>
            UNDEFINED = 7,
            /// <summary>
            /// 有符号16位整数数据
            /// </summary>
            SSHORT = 8,

            /// <summary>
            /// 有符号32位整数数据
            /// </summary>
            SLONG = 9,

            /// <summary>
            /// 有符号32位整数对
            /// </summary>
            /// <remarks>存储为共64位值</remarks>
            SRATIONAL = 10,

            /// <summary>
            /// IEEE单精度（4字节）浮点数
            /// </summary>
            FLOAT = 11,

            /// <summary>
            /// IEEE双精度（8字节）浮点数
            /// </summary>
            DOUBLE = 12
        }
    }
}
