/*
 * Reads a TIFF through TiffBinaryReader, and every constructor funnels into that one.
 * InitializeImageParameters reads the header and then the first image file directory. GetImageData
 * joins the strips that directory points to.
 */
using System.IO;

namespace RenreVex.CodePlus.Drawing
{
    /// <summary>
    /// Tiff文件读取器
    /// </summary>
    /// <remarks>
    /// 参考文档：http://www.awaresystems.be/imaging/tiff/specification/TIFF6.pdf  
    /// 版本：6.0
    /// </remarks>
    public partial class TiffReader : BaseImageReader
    {
        /// <summary>
        /// 字节数组
        /// </summary>
        public TiffReader(byte[] bytes) : this(new MemoryStream(bytes)) { }
        /// <summary>
        /// 文件路径
        /// </summary>
        public TiffReader(string path) : this(File.OpenRead(path)) { }
        /// <summary>
        /// 流
        /// </summary>
        public TiffReader(Stream stream) : this(new TiffBinaryReader(stream)) { }
        /// <summary>
        /// BinaryReader
        /// </summary>
        public TiffReader(TiffBinaryReader reader) : base(reader) { }

        /// <summary>
        /// 二进制读取器
        /// </summary>
        public new TiffBinaryReader Reader => (TiffBinaryReader)base.Reader;

        /// <summary>
        /// 文件头
        /// </summary>
        public TiffFileHeader FileHeader { get; private set; }
        /// <summary>
        /// 文件目录
        /// </summary>
        public TiffFileDirectory FileDirectory { get; private set; }

        /// <summary>
        /// 读取图像信息
        /// </summary>
        protected override void InitializeImageParameters()
        {
            // The header comes first because it sets the reader's byte order, which every later
            // multi-byte read depends on.
            FileHeader = new TiffFileHeader(Reader);
            Reader.BaseStream.Position = FileHeader.IFDOffset;
            FileDirectory = new TiffFileDirectory(Reader);
        }

        /// <summary>
        /// 获取图像数据
        /// </summary>
        public byte[] GetImageData()
        {
            // 各条带依次读取并拼接；条带偏移与字节数可为SHORT或LONG
            TiffDirectoryEntry offsets = FileDirectory.GetEntry(TiffTags.StripOffsets), counts = FileDirectory.GetEntry(TiffTags.StripByteCounts);
            // Picks element i from an entry's raw Data, stepping 2 bytes for SHORT and 4 bytes
            // otherwise. With Count 1, the four inline bytes serve as Data.
            uint At(TiffDirectoryEntry e, int i) => e.Type == TiffDataType.SHORT ? System.BitConverter.ToUInt16(e.Data, i * 2) : System.BitConverter.ToUInt32(e.Data, i * 4);
            var data = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < offsets.Count; i++)
            {
                uint offset = At(offsets, i);
                // Seeking to each offset in turn joins the strips in the order they are listed,
                // not in the order of their file positions.
                Reader.BaseStream.Position = offset;
                // Each strip's byte count is clamped to the bytes left after its offset: a strip
                // claiming 5000 bytes at offset 9000 in a 10000-byte file yields 1000.
                long available = System.Math.Max(0L, Reader.BaseStream.Length - offset);
                long byteCount = System.Math.Min((long)At(counts, i), System.Math.Min(available, int.MaxValue));
                data.AddRange(Reader.ReadBytes((int)byteCount));
            }
            return data.ToArray();
        }
    }
}
