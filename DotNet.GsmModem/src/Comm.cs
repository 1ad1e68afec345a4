/*
 * Static helpers for testing text against a regex and extracting the text between two markers.
 * Others turn a delimited string into a list and back, and flatten an exception chain into text.
 * No method keeps state between calls. The exception helpers recurse through InnerException, so
 * the outermost exception comes first and the innermost last.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DotNet.GsmModem
{
    public class Comm
    {
        /// <summary>
        /// 判断字符串是否符合正则表达式
        /// </summary>
        /// <param name="text"></param>
        /// <param name="regPattern"></param>
        /// <returns></returns>
        public static bool RegexIsMatch(string text, string regPattern)
        {
            // An invalid pattern surfaces as an ArgumentException from Regex.
            return Regex.IsMatch(text, regPattern);
        }

        /// <summary>
        /// 提取中间的内容
        /// </summary>
        /// <param name="sourceStr"></param>
        /// <param name="startStr"></param>
        /// <param name="endStr"></param>
        /// <returns></returns>
        internal static string GetValue(string sourceStr, string startStr, string endStr)
        {
            // A lookbehind for startStr and a lookahead for endStr keep both markers out of the
            // result, and the lazy *? stops at the first endStr after the start. Singleline lets
            // the match cross line breaks. Both markers are inserted as regex patterns, so literal
            // text holding characters such as "(" or "+" must be escaped by the caller. Example:
            // "<id>42</id>" with "<id>" and "</id>" gives "42".
            var regex = new Regex("(?<=(" + startStr + "))[.\\s\\S]*?(?=(" + endStr + "))", RegexOptions.Multiline | RegexOptions.Singleline);

            // When nothing matches this is the empty string, not null.
            return regex.Match(sourceStr).Value;
        }

        /// <summary>
        /// 将以指定方式拼接的字符串解析为字符串列表
        /// </summary>
        /// <param name="str"></param>
        /// <param name="splitChar"></param>
        /// <returns></returns>
        public static List<string> ConvertToStringList(string str, char splitChar)
        {
            List<string> list = new List<string>();

            // Null or empty input yields null rather than an empty list, so callers must check for
            // null.
            if (!string.IsNullOrEmpty(str))
            {
                // Empty pieces are kept: "a,,b" split on ',' gives "a", "", "b".
                string[] strings = str.Split(splitChar);

                for (int i = 0; i < strings.Length; i++)
                {
                    list.Add(strings[i]);
                }
            }
            else
            {
                list = null;
            }

            return list;
        }

        /// <summary>
        /// 将字符串列表转换为以指定方式拼接的字符串
        /// </summary>
        /// <param name="list"></param>
        /// <param name="splitString"></param>
        /// <param name="withQuotationMarks">单引号</param>
        /// <returns></returns>
        public static string ConvertToString(List<string> list, string splitString, bool withQuotationMarks)
        {
            string str = string.Empty;

            // A null or empty list leaves str as the empty string.
            if (list != null)
            {
                int listCount = list.Count;

                if (listCount != 0)
                {
                    if (listCount == 1)
                    {
                        str = (withQuotationMarks ? "'" : string.Empty) + list[0] + (withQuotationMarks ? "'" : string.Empty);
                    }
                    else
                    {
                        // Every item but the last gets the separator appended; the last is added
                        // after the loop so no separator trails. Example: ["1","2"] with "," and
                        // quotes gives "'1','2'".
                        for (int i = 0; i < list.Count - 1; i++)
                        {
                            str += (withQuotationMarks ? "'" : string.Empty) + list[i] + (withQuotationMarks ? "'" : string.Empty) + splitString;
                        }

                        str += (withQuotationMarks ? "'" : string.Empty) + list[list.Count - 1] + (withQuotationMarks ? "'" : string.Empty);
                    }

                }
            }

            return str;
        }

        /// <summary>
        /// 获取异常信息
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionMessage(Exception ex)
        {
            if (ex.InnerException != null)
            {
                // Messages run outermost first, one per line, down to the innermost.
                return string.Format("{0}{1}{2}", ex.Message, Environment.NewLine, GetExceptionMessage(ex.InnerException));
            }

            return ex.Message;
        }

        /// <summary>
        /// 获取异常跟踪堆栈
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionStackTrace(Exception ex)
        {
            if (ex.InnerException != null)
            {
                // An exception that was never thrown has a null stack trace, which adds an empty
                // segment.
                return string.Format("{0}{1}{2}", ex.StackTrace, Environment.NewLine, GetExceptionStackTrace(ex.InnerException));
            }

            return ex.StackTrace;
        }

        /// <summary>
        /// 获取异常信息和跟踪堆栈
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        public static string GetExceptionInfo(Exception ex)
        {
            if (ex.InnerException != null)
            {
                // Each level adds its message and then its stack trace, followed by the inner
                // exception's text.
                return string.Format("{1}{0}{2}{0}{3}", Environment.NewLine, ex.Message, ex.StackTrace, GetExceptionInfo(ex.InnerException));
            }

            return string.Format("{1}{0}{2}", Environment.NewLine, ex.Message, ex.StackTrace);
        }
    }
}
