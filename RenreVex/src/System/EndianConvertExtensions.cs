/*
 * Reverses the byte order of each primitive numeric type by taking its bytes, reversing them and
 * reading them back. For the integer types, applying it twice returns the original value.
 */
namespace System

{

    public static class EndianConvertExtensions
    {
        public static Int16 ConvertEndianness(this Int16 value)
        {
            var data = BitConverter.GetBytes(value);
            // e.g. Int16 0x00FF (255) becomes 0xFF00, which reads as -256 when signed.
            Array.Reverse(data);
            return BitConverter.ToInt16(data, 0);
        }

        public static UInt16 ConvertEndianness(this UInt16 value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToUInt16(data, 0);
        }

        public static Int32 ConvertEndianness(this Int32 value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            // e.g. 0x01020304 becomes 0x04030201; the swap is the same whatever the machine's byte
            // order.
            return BitConverter.ToInt32(data, 0);
        }

        public static UInt32 ConvertEndianness(this UInt32 value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToUInt32(data, 0);
        }

        public static Int64 ConvertEndianness(this Int64 value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToInt64(data, 0);
        }

        public static UInt64 ConvertEndianness(this UInt64 value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToUInt64(data, 0);
        }

        public static float ConvertEndianness(this float value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            // The reversed bytes are read back as a float, so the result can be NaN or an
            // unrelated number and has meaning only as the swapped raw pattern.
            return BitConverter.ToSingle(data, 0);
        }

        public static double ConvertEndianness(this double value)
        {
            var data = BitConverter.GetBytes(value);
            Array.Reverse(data);
            return BitConverter.ToDouble(data, 0);
        }
    }
}
