/*
 * String helpers: MD5 digests and byte conversion by named encoding, hex decoding, fixed-size
 * slicing and repetition, tag-delimited extraction, dictionary-driven replacement and
 * case-insensitive wildcard matching. The extraction helpers search in different ways:
 * MiddleExtract takes one match, while CutString and MatchByPrefixAndSuffix step through the
 * string, searching again after each end marker.
 */
using System.Collections.Generic;

using System.Security.Cryptography;

using System.Text;

using System.Linq;

using System.Text.RegularExpressions;



namespace System

{
    /// <summary>

    /// 字符串扩展

    /// </summary>

    public static class StringExtensions
    {
        #region Encrypt



        /// <summary>

        /// 使用MD5加密

        /// </summary>

        /// <param name="input">需要加密的</param>

        /// <param name="encodeName">字符编码 默认UTF-8</param>

        public static string GetMD5String(this string input, string encodeName = "UTF-8")

        {

            byte[] hashBytes = GetMD5(input, encodeName);

            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < hashBytes.Length; i++)

            {

                // x2 gives lower-case digits, so the 16-byte digest becomes 32 lower-case hex
                // characters.
                sBuilder.Append(hashBytes[i].ToString("x2"));

            }

            return sBuilder.ToString();
        }



        /// <summary>
        /// 使用MD5获取原始的Hash
        /// </summary>
        /// <param name="input">需要加密的</param>
        /// <param name="encodeName">字符编码 默认UTF-8</param>
        public static byte[] GetMD5(this string input, string encodeName = "UTF-8")
        {
            using (MD5 md5Hash = MD5.Create())

            {

                // encodeName is resolved by Encoding.GetEncoding, so the same text can hash
                // differently under different encodings.
                return md5Hash.ComputeHash(Encoding.GetEncoding(encodeName).GetBytes(input));

            }
        }

        public static byte[] GetBytes(this String str, string encodeName = "UTF-8")
        {
            return Encoding.GetEncoding(encodeName).GetBytes(str);
        }
        #endregion



        #region Convert



        /// <summary>

        ///  字符串十六进制转换为byte[]

        /// </summary>

        public static byte[] HexStringToBytes(this string hexString)

        {

            // Each byte takes two characters and an odd trailing character is ignored, e.g. "0A1"
            // gives {0x0A}; a pair that is not hex throws FormatException.
            byte[] returnBytes = new byte[hexString.Length / 2];

            for (int i = 0; i < returnBytes.Length; i++)

            {

                int v = Convert.ToInt32(hexString.Substring(i * 2, 2), 16);

                returnBytes[i] = (byte)v;

            }

            return returnBytes;

        }

        #endregion

        #region 处理

        /// <summary>
        /// 截取字符串中指定起始和结尾的内容，如中间内容缺失则返回空字符串
        /// </summary>
        public static string MiddleExtract(this string sourse, string startTag, string endTag)
        {
            // Null or empty input throws, while a missing tag only returns an empty string.
            if (string.IsNullOrEmpty(sourse))
            {
                throw new ArgumentNullException(nameof(sourse));
            }
            string result = string.Empty;
            var startIndex = sourse.IndexOf(startTag);
            if (startIndex == -1)
            {
                return result;
            }
            var temp = sourse.Substring(startIndex + startTag.Length);

            int endIndex;
            if ((endIndex = temp.IndexOf(endTag)) == -1)
            {
                return result;
            }
            // The end tag is searched only after the first start tag, e.g. "a[b]c[d]" with "[" and
            // "]" gives "b".
            result = temp.Remove(endIndex);
            return result;
        }

        /// <summary>
        /// 等距插入字符串指定字符
        /// </summary>
        public static string IsometricInsert(this string source, int size, string value)
        {
            // e.g. "abcdefg" with size 3 and "-" gives "abc-def-g".
            return string.Join(value, source.Slice(size));
        }

        /// <summary>
        /// 等大分片
        /// </summary>
        public static List<string> Slice(this string source, int size)
        {
            List<string> result = new List<string>();
            int i = 0;
            try
            {
                for (; i < source.Length; i += size)
                {
                    // Substring throws when fewer than size characters remain, and the catch then
                    // adds the remainder, e.g. "abcdefg" with size 3 stops at i = 6 and adds 7 % 3
                    // = 1 character, "g".
                    result.Add(source.Substring(i, size));
                }
            }
            catch (Exception)
            {
                result.Add(source.Substring(i, source.Length % size));
            }
            return result;
        }

        /// <summary>
        /// 创建字符串的指定次数
        /// </summary>
        public static string Times(this string source, int times)
        {
            StringBuilder sb = new StringBuilder();
            // Zero or negative times gives an empty string.
            while (times-- > 0)
            {
                sb.Append(source);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 创建字符的指定次数的字符串
        /// </summary>
        public static string Times(this char source, int times)
        {
            StringBuilder sb = new StringBuilder();
            while (times-- > 0)
            {
                sb.Append(source);
            }
            return sb.ToString();
        }

        /// <summary>
        /// 截取指定区间的字符串
        /// </summary>
        public static IEnumerable<string> CutString(this string source, string startMark, string endMark)
        {
            while (true)
            {
                var startMarkIndex = source.IndexOf(startMark);
                var endMarkIndex = source.IndexOf(endMark);
                // Both marks are searched from the start of what remains, so an end mark that
                // comes before the first start mark ends the enumeration instead of being skipped.
                if (startMarkIndex == -1 || endMarkIndex == -1)
                {
                    yield break;
                }
                if (startMarkIndex > endMarkIndex)
                {
                    yield break;
                }
                yield return source.Substring(startMarkIndex + startMark.Length, endMarkIndex - startMarkIndex - startMark.Length);
                // e.g. "[a][b]" with "[" and "]" yields "a", then goes on with "[b]" and yields
                // "b".
                source = source.Substring(endMarkIndex + endMark.Length);
            }
        }

        /// <summary>
        /// 根据指定的字典批量替换字符串的值
        /// </summary>
        public static string Replace(this string source, IDictionary<string, string> dictionary)
        {
            var stringBuilder = new StringBuilder(source);
            foreach (var item in dictionary)
            {
                // Pairs are applied one after another over the whole text in dictionary order, so
                // a later key can match text put in by an earlier value.
                stringBuilder.Replace(item.Key, item.Value);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 通过通配符匹配字符串
        /// </summary>
        public static bool MatchByWildcard(this string source, string wildcard)
        {
            // Escaping first makes every other character literal; then the escaped ? becomes any
            // single character and * any run, and the pattern is anchored to the whole string,
            // e.g. "a*.txt" matches "ABC.TXT".
            var pattern = "^" + Regex.Escape(wildcard).Replace("\\?", ".").Replace("\\*", ".*") + "$";
            return Regex.IsMatch(source, pattern, RegexOptions.IgnoreCase);
        }

        public static string Join(this IEnumerable<string> source, string separator = "")
        {
            return string.Join(separator, source);
        }

        public static IEnumerable<string> MatchByPrefixAndSuffix(this string source, string prefix, string suffix)
        {
            int sourceLen = source.Length;
            int prefixLen = prefix.Length;
            int suffixLen = suffix.Length;

            int indexPrefix = source.IndexOf(prefix);
            // The suffix is looked for only after the prefix; when either one is missing, the loop
            // does not run.
            int indexSuffix = source.IndexOf(suffix, indexPrefix + prefixLen);
            while (indexPrefix < indexSuffix && indexPrefix != -1 && indexSuffix != -1)
            {
                var result = source.Substring(indexPrefix + prefixLen, indexSuffix - indexPrefix - prefixLen);
                yield return result;

                // Stops when the text after this suffix is too short to hold another prefix, e.g.
                // "<a><b>" with "<" and ">" yields "a" and "b", then stops at 5 + 1 + 1 = 7 > 6.
                if (indexSuffix + suffixLen + prefixLen > sourceLen)
                {
                    yield break;
                }

                indexPrefix = source.IndexOf(prefix, indexSuffix + suffixLen);
                indexSuffix = source.IndexOf(suffix, indexPrefix + prefixLen);
            }
        }

        #endregion
    }
}
