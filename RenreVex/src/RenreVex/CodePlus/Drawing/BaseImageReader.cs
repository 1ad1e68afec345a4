/*
 * Base for image readers that read through a BinaryReader built from bytes, a file path or a
 * stream. Every constructor funnels into the BinaryReader one, which calls the abstract
 * InitializeImageParameters so a subclass parses its image data as soon as it is constructed.
 */
using System;
using System.IO;

namespace RenreVex.CodePlus.Drawing
{
    /// <summary>
    /// 图像读取器基类
    /// </summary>
    public abstract class BaseImageReader: IDisposable
    {
        protected Stream Stream { get; }
        protected BinaryReader Reader { get; }
        /// <summary>
        /// 以bytes为源初始化
        /// </summary>
        /// <param name="bytes">图像文件字节</param>
        public BaseImageReader(byte[] bytes):this(new MemoryStream(bytes)) { }

        /// <summary>
        /// 以文件路径path为源初始化
        /// </summary>
        /// <param name="path">文件路径</param>
        public BaseImageReader(string path):this(File.OpenRead(path)) { }
        public BaseImageReader(Stream stream):this(new BinaryReader(stream)) { }

        public BaseImageReader(BinaryReader reader)
        {
            Stream = reader.BaseStream;
            Reader = reader;
            // This virtual call runs from the base constructor, before any subclass constructor
            // body, so subclass fields set there are still unset here.
            InitializeImageParameters();
        }
        
        protected abstract void InitializeImageParameters();

        public void Dispose()
        {
            Reader?.Close();
            Reader?.Dispose();
            Stream?.Close();
            Stream?.Dispose();
        }
    }
}
