/*
 * Helpers over byte sequences: hex, Base64 or named-encoding text, an MD5 digest and its hex form,
 * an 8-bit additive checksum, and padding to a fixed length. The padding helpers build their
 * result with Merge from IEnumerableExtensions.
 */
using System.Collections.Generic;

using System.Linq;

using System.Security.Cryptography;

using System.Text;



namespace System.Collections.Generic
{
    public static class BytesExtensions
    {

        /// <summary>

        /// byte[]转Hex的字符串0x##格式

        /// </summary>

        public static string ToHexCodeString(this IEnumerable<byte> data)

        {

            var s = new List<string>();



            foreach (var b in data)

            {

                //127,0,0,1  [0x7F,0x00,0x00,0x01]

                s.Add(string.Format("0x{0:X2}", b));

            }

            // Tokens are joined with a bare comma and no space; empty input gives an empty string.
            return string.Join(",", s.ToArray());

        }


        /// <summary>
        /// byte[]转Hex的字符串##格式
        /// </summary>
        public static string ToHexString(this IEnumerable<byte> data)
        {
            // BitConverter writes upper-case pairs separated by hyphens, e.g. "0A-FF"; removing
            // the hyphens leaves "0AFF".
            return BitConverter.ToString(data.ToArray()).Replace("-", string.Empty);
        }

        /// <summary>
        /// byte[]转Hex的字符串##格式
        /// </summary>
        public static string ToHexString(this IEnumerable<byte> data, string format)
        {
            // A null or empty format falls back to two upper-case hex digits per byte; a custom
            // format must refer to the byte as {0}, e.g. "{0:x2} " gives "0a ff ".
            if (string.IsNullOrEmpty(format))
            {
                format = "{0:X2}";
            }
            StringBuilder sb = new StringBuilder();
            foreach (var b in data)
            {
                sb.AppendFormat(format, b);
            }
            return sb.ToString();
        }
        public static string ToBase64String(this IEnumerable<byte> data)
        {
            return Convert.ToBase64String(data.ToArray());
        }

        /// <summary>
        /// 将字节数组转换为指定编码格式的字符串
        /// </summary>
        public static string EncodeToString(this IEnumerable<byte> data, string encode = "utf-8")
        {
            // encode is an encoding name resolved by Encoding.GetEncoding, which throws for a name
            // it does not know.
            return Encoding.GetEncoding(encode).GetString(data.ToArray());
        }


        /// <summary>

        /// 获取字节数组md5hash

        /// </summary>

        public static byte[] GetMD5(this IEnumerable<byte> data)

        {

            var md5 = new MD5CryptoServiceProvider();

            return md5.ComputeHash(data.ToArray());

        }



        /// <summary>

        /// 获取字节数组的md5 hash值的Hex字符串格式

        /// </summary>

        /// <param name="capital">是否大写,默认大写</param>

        public static string GetMD5String(this IEnumerable<byte> data, bool capital = true)

        {

            var hash = GetMD5(data);

            // X2 gives upper-case digits and x2 lower-case; each of the 16 digest bytes adds two
            // characters, so the result is 32 characters long.
            string format = capital ? "X2" : "x2";

            var sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)

            {

                sb.Append(hash[i].ToString(format));

            }

            return sb.ToString();

        }



        /// <summary>

        /// 获取字节数组的校验下

        /// </summary>

        public static byte CheckSum(this IEnumerable<byte> data)

        {

            byte res = 0;

            foreach (var b in data)

            {

                // The cast keeps the sum modulo 256, e.g. 0xF0 + 0x20 wraps to 0x10.
                res = (byte)(res + b);

            }

            return res;

        }

        /// <summary>
        /// 末尾扩充字节数据
        /// </summary>
        /// <param name="data">源数据</param>
        /// <param name="len">最终长度</param>
        /// <param name="placeholder">占位值</param>
        public static byte[] PadRight(this IEnumerable<byte> data, int len, byte placeholder = 0x00)
        {
            return data.PadValue(len, placeholder, false);
        }
        /// <summary>
        /// 开头扩充字节数据
        /// </summary>
        /// <param name="data">源数据</param>
        /// <param name="len">最终长度</param>
        /// <param name="placeholder">占位值</param>
        public static byte[] PadLeft(this IEnumerable<byte> data, int len, byte placeholder = 0x00)
        {
            return data.PadValue(len, placeholder, true);
        }
        private static byte[] PadValue(this IEnumerable<byte> data, int len, byte placeholder, bool padLeft)
        {
            int dataLength = data.Count();
            // Data already at or beyond len is returned as it is and never truncated.
            if (dataLength >= len)
            {
                return data.ToArray();
            }
            byte[] pad = new byte[len - dataLength];
            // A new byte array is already all 0x00, so it is refilled only when the placeholder is
            // some other value.
            if (placeholder!=0x00)
            {
                pad = pad.Select(v => placeholder).ToArray();
            }
            // padLeft puts the padding before the data, e.g. {1,2} padded to 4 gives {0,0,1,2} on
            // the left and {1,2,0,0} on the right.
            var bytesArr = padLeft ? pad.Merge(data) : data.Merge(pad);
            return bytesArr.ToArray();
        }
    }
}
