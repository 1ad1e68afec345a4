// Stand-in for HslCommunication: data format, byte transform and helpers.
using System.Text;

namespace HslCommunication.Core
{
    /// <summary>Byte order of multi-byte values; A is the most significant byte.</summary>
    public enum DataFormat { ABCD, BADC, CDAB, DCBA }

    public static class HslHelper
    {
        public static void ThreadSleep(int milliseconds) => Thread.Sleep(milliseconds);
    }

    /// <summary>
    /// Turns wire bytes into values and back. Values are big endian (ABCD) on the wire, then
    /// CDAB/DCBA reverse the order of the 16-bit words and BADC/DCBA swap the two bytes of each word.
    /// </summary>
    public class ByteTransform
    {
        public DataFormat DataFormat { get; set; } = DataFormat.ABCD;
        /// <summary>Swap the two bytes of every word of a string.</summary>
        public bool IsStringReverseByteWord { get; set; }

        /// <summary>Reorders n bytes (n = 2, 4 or 8) between wire order and big endian; the step is its own inverse.</summary>
        public byte[] Reorder(byte[] buffer, int index, int length)
        {
            var b = new byte[length];
            Array.Copy(buffer, index, b, 0, length);
            if (DataFormat == DataFormat.CDAB || DataFormat == DataFormat.DCBA)
                for (int i = 0; i < length / 4; i++)
                    for (int k = 0; k < 2; k++) (b[2 * i + k], b[length - 2 - 2 * i + k]) = (b[length - 2 - 2 * i + k], b[2 * i + k]);
            if (DataFormat == DataFormat.BADC || DataFormat == DataFormat.DCBA)
                for (int i = 0; i + 1 < length; i += 2) (b[i], b[i + 1]) = (b[i + 1], b[i]);
            return b;
        }

        ulong Big(byte[] buffer, int index, int length)
        {
            ulong v = 0;
            foreach (var x in Reorder(buffer, index, length)) v = (v << 8) | x;
            return v;
        }

        byte[] FromBig(ulong v, int length)
        {
            var b = new byte[length];
            for (int i = length - 1; i >= 0; i--, v >>= 8) b[i] = (byte)v;
            return Reorder(b, 0, length);
        }

        public byte TransByte(byte[] buffer, int index) => buffer[index];
        public short TransInt16(byte[] buffer, int index) => (short)Big(buffer, index, 2);
        public ushort TransUInt16(byte[] buffer, int index) => (ushort)Big(buffer, index, 2);
        public int TransInt32(byte[] buffer, int index) => (int)Big(buffer, index, 4);
        public uint TransUInt32(byte[] buffer, int index) => (uint)Big(buffer, index, 4);
        public long TransInt64(byte[] buffer, int index) => (long)Big(buffer, index, 8);
        public ulong TransUInt64(byte[] buffer, int index) => Big(buffer, index, 8);
        public float TransSingle(byte[] buffer, int index) => BitConverter.Int32BitsToSingle(TransInt32(buffer, index));
        public double TransDouble(byte[] buffer, int index) => BitConverter.Int64BitsToDouble(TransInt64(buffer, index));

        public byte[] TransByte(short value) => FromBig((ushort)value, 2);
        public byte[] TransByte(ushort value) => FromBig(value, 2);
        public byte[] TransByte(int value) => FromBig((uint)value, 4);
        public byte[] TransByte(uint value) => FromBig(value, 4);
        public byte[] TransByte(long value) => FromBig((ulong)value, 8);
        public byte[] TransByte(ulong value) => FromBig(value, 8);
        public byte[] TransByte(float value) => TransByte(BitConverter.SingleToInt32Bits(value));
        public byte[] TransByte(double value) => TransByte(BitConverter.DoubleToInt64Bits(value));

        /// <summary>ASCII text, zero padded to whole words, bytes of each word swapped when IsStringReverseByteWord.</summary>
        public byte[] TransByte(string value)
        {
            var b = Encoding.ASCII.GetBytes(value ?? "");
            Array.Resize(ref b, (b.Length + 1) / 2 * 2);
            return IsStringReverseByteWord ? SwapWords(b) : b;
        }

        public string TransString(byte[] buffer)
        {
            var b = IsStringReverseByteWord ? SwapWords((byte[])buffer.Clone()) : buffer;
            return Encoding.ASCII.GetString(b).TrimEnd('\0');
        }

        static byte[] SwapWords(byte[] b)
        {
            for (int i = 0; i + 1 < b.Length; i += 2) (b[i], b[i + 1]) = (b[i + 1], b[i]);
            return b;
        }
    }
}
