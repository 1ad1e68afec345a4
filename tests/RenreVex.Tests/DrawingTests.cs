/*
 * Tests BmpReader, PngReader and TiffReader by building tiny image files byte by byte with
 * BinaryWriter and then checking the parsed headers and extracted data against values known from
 * that layout. The shared Bmp and Chunk helpers build the 24-bit BMP and the PNG chunks. Each test
 * builds its own buffer, so the fixtures are independent.
 */
using System.Drawing;
using System.IO.Compression;
using RenreVex.CodePlus.Drawing;

namespace RenreVex.Tests;

public class DrawingTests
{
    // 3×2、24位 BMP：像素 (x,y) 三个通道都为 16*y+x，行按4字节补齐（9+3），文件中自下而上
    static byte[] Bmp()
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // File header: the total size is 78, which is the 54 header bytes plus two padded rows of
        // 12 bytes. Pixel data starts at offset 54.
        w.Write("BM"u8.ToArray()); w.Write(54 + 24); w.Write(0); w.Write(54);
        // Info header: size 40, width 3, and a positive height of 2, so rows are stored bottom-up.
        // Then 1 plane, 24 bits, compression 0 and an image size of 24, with 16 zero bytes for the
        // remaining fields.
        w.Write(40); w.Write(3); w.Write(2); w.Write((short)1); w.Write((short)24); w.Write(0); w.Write(24); w.Write(new byte[16]);
        // The y=1 row is written first because the file stores the bottom row first.
        for (int y = 1; y >= 0; y--)
        {
            for (int x = 0; x < 3; x++) w.Write(Enumerable.Repeat((byte)(16 * y + x), 3).ToArray());
            w.Write(new byte[3]);
        }
        return ms.ToArray();
    }

    [Fact]
    public void Bmp_ReadsHeadersAndPixelRows()
    {
        using var bmp = new BmpReader(Bmp());
        Assert.Equal(("BM", 78u, 54u), (bmp.FileHeader.Type, bmp.FileHeader.Size, bmp.FileHeader.Offset));
        Assert.Equal((40u, 3, 2, (ushort)24), (bmp.InfoHeader.Size, bmp.InfoHeader.Width, bmp.InfoHeader.Height, bmp.InfoHeader.BitCount));
        Assert.Empty(bmp.GetColorPaletteData());
        byte[][] all = bmp.Take(Rectangle.Empty);           // 整图：含补齐字节的扫描行，自下而上
        Assert.Equal(2, all.Length);
        Assert.Equal(new byte[] { 16, 16, 16, 17, 17, 17, 18, 18, 18, 0, 0, 0 }, all[0]);
        // A sub-rectangle returns only the selected pixels, without padding. Rectangle y=0 selects
        // the row holding 0,1,2, which is the last row stored.
        Assert.Equal(new byte[] { 1, 1, 1, 2, 2, 2 }, bmp.Take(new Rectangle(1, 0, 2, 1)).Single());
        byte[][] block = bmp.Take(new Rectangle(0, 0, 2, 2));
        // A two-row block keeps the stored order, so the row with 16,17 comes before the row with
        // 0,1.
        Assert.Equal([[16, 16, 16, 17, 17, 17], [0, 0, 0, 1, 1, 1]], block);
        // The range covers x 2 through 3, which passes the image width of 3.
        Assert.Throws<ArgumentOutOfRangeException>(() => bmp.Take(new Rectangle(2, 0, 2, 1)));

        // 8×2、1位 BMP（两色调色板）：每行1字节补齐到4字节，自下而上
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // The data offset of 62 is 54 header bytes plus an 8-byte palette with two entries. Each
        // row is 1 byte padded to 4, so the data is 8 bytes.
        w.Write("BM"u8.ToArray()); w.Write(62 + 8); w.Write(0); w.Write(62);
        w.Write(40); w.Write(8); w.Write(2); w.Write((short)1); w.Write((short)1); w.Write(0); w.Write(8); w.Write(new byte[16]);
        // After the zeroed palette come the stored rows: 0x0F is the bottom row and 0xA5 is the
        // top row, which Rectangle y=0 selects.
        w.Write(new byte[8]); w.Write(new byte[] { 0x0F, 0, 0, 0, 0xA5, 0, 0, 0 });
        using var mono = new BmpReader(ms.ToArray());
        Assert.Equal(new byte[] { 0xA5 }, mono.Take(new Rectangle(0, 0, 8, 1)).Single());
    }

    static void Chunk(BinaryWriter w, string name, byte[] data)
    {
        // The length is written big-endian, and four zero bytes take the place of the CRC.
        w.Write(((uint)data.Length).ConvertEndianness()); w.Write(name.GetBytes()); w.Write(data); w.Write(new byte[4]);
    }

    [Fact]
    public void Png_ReadsChunksHeaderPaletteAndImageData()
    {
        var zs = new MemoryStream();
        // Scanline: filter byte 0, then palette indices 0 and 1. leaveOpen keeps zs usable after
        // disposal, and disposal flushes the compressed data into it.
        using (var z = new ZLibStream(zs, CompressionLevel.Optimal, true)) z.Write([0, 0, 1]);
        byte[] idat = zs.ToArray();
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(PngReader.Signature);
        // IHDR data: width 2 and height 1 as big-endian words, bit depth 8, color type 3
        // (indexed), then zero compression, filter and interlace.
        Chunk(w, "IHDR", [0, 0, 0, 2, 0, 0, 0, 1, 8, 3, 0, 0, 0]);
        Chunk(w, "PLTE", [255, 0, 0, 0, 0, 255]);
        Chunk(w, "IDAT", idat);
        Chunk(w, "IEND", []);
        using var png = new PngReader(ms.ToArray());
        Assert.Equal(["IHDR", "PLTE", "IDAT", "IEND"], png.Chunks.Select(c => c.Name));
        var h = png.FileHeader;
        Assert.Equal((2u, 1u, (byte)8, PngReader.PngFileHeaderChunk.PngColorType.IndexedColor), (h.Width, h.Height, h.BitDepth, h.ColorType));
        // ImageData hands back the IDAT bytes still compressed, exactly as written.
        Assert.Equal(idat, png.ImageData.Single().GetRawData());
        Assert.Equal(2, png.Palette.ColorCount);
        Assert.Equal([Color.FromArgb(255, 0, 0), Color.FromArgb(0, 0, 255)], png.Palette.GetColors());
        // Sixteen zero bytes lack the PNG signature, so the constructor rejects them.
        Assert.Throws<InvalidDataException>(() => new PngReader(new byte[16]));
    }

    [Fact]
    public void Tiff_ReadsDirectoryAndJoinsStrips()
    {
        // 2×2、8位灰度，两条带：StripOffsets 为 LONG×2（偏移处的数组），StripByteCounts 为 SHORT×2（内联）
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // "II" marks little-endian order, followed by 42 and the first directory offset of 8.
        w.Write("II"u8.ToArray()); w.Write((short)42); w.Write(8);
        (ushort tag, ushort type, uint count, uint value)[] entries =
        [
            (256, 3, 1, 2), (257, 3, 1, 2), (258, 3, 1, 8), (259, 3, 1, 1), (262, 3, 1, 1),
            (273, 4, 2, 122), (278, 3, 1, 1), (279, 3, 2, 2 | 2 << 16), (282, 5, 1, 134)
        ];
        // The directory is 2 count bytes plus 9 entries of 12 bytes plus a 4-byte next offset, so
        // it ends at 122. Tag 279 packs the SHORTs 2 and 2 into its 4-byte value field.
        w.Write((short)entries.Length);
        foreach (var e in entries) { w.Write(e.tag); w.Write(e.type); w.Write(e.count); w.Write(e.value); }
        // A next-directory offset of 0 ends the directory chain.
        w.Write(0);
        w.Write(130); w.Write(132);                       // 122：两条带的偏移
        w.Write(new byte[] { 1, 2, 3, 4 });              // 130：两条带，各2字节
        w.Write(300); w.Write(1);                        // 134：XResolution 为 RATIONAL 300/1
        using var tiff = new TiffReader(ms.ToArray());
        var d = tiff.FileDirectory;
        Assert.Equal((TiffReader.ByteOrder.LittleEndian, (ushort)42), (tiff.FileHeader.ByteOrder, tiff.FileHeader.Identifier));
        Assert.Equal((9, 2u, 2u, 300.0), (d.Entries.Length, d.ImageWidth, d.ImageLength, d.XResolution));
        Assert.Equal(new ushort[] { 8 }, d.BitsPerSample);
        Assert.Equal((TiffReader.TiffCompression.None, TiffReader.TiffPhotometricInterpretation.BlackIsZero), (d.Compression, d.PhotometricInterpretation));
        // The two 2-byte strips are read through the offset array at 122 and joined in order.
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, tiff.GetImageData());
    }
}
