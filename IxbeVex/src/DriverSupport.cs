/*
 * Builds the fixed set of system status tags for a parent object and supplies a shared list of
 * texts offered for boolean values. The tag set is keyed by each tag's Name, and the text list is
 * created on the first request and then reused by every later caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace IxbeVex
{
    public class DriverSupport
    {
        /// <summary>
        /// 生成几个状态变量
        /// </summary>
        /// <returns></returns>
        public static ConcurrentDictionary<string, MyTag> FactoryProductSysTag(MyObject parent)
        {
            // Keys come from tag.Name, so if two factory calls produced the same name, TryAdd
            // would keep only the first.
            var tagList = new ConcurrentDictionary<string, MyTag>();

            var tag = MyTag.FactoryProductSysTag(parent, "$Year", DataType.UInt16, "年");
            tagList.TryAdd(tag.Name, tag);

            var tagMonth= MyTag.FactoryProductSysTag(parent, "$Month", DataType.UInt16, "月");
            tagList.TryAdd(tagMonth.Name, tagMonth);

            var tagDay = MyTag.FactoryProductSysTag(parent, "$Day", DataType.UInt16, "日");
            tagList.TryAdd(tagDay.Name, tagDay);

            var tagHour = MyTag.FactoryProductSysTag(parent, "$Hour", DataType.UInt16, "时");
            tagList.TryAdd(tagHour.Name, tagHour);

            var tagMinute = MyTag.FactoryProductSysTag(parent, "$Minute", DataType.UInt16, "分");
            tagList.TryAdd(tagMinute.Name, tagMinute);

            var tagSecond = MyTag.FactoryProductSysTag(parent, "$Second", DataType.UInt16, "秒");
            tagList.TryAdd(tagSecond.Name, tagSecond);

            var tagHeart = MyTag.FactoryProductSysTag(parent, "$Heart", DataType.UInt16, "心跳");
            tagList.TryAdd(tagHeart.Name, tagHeart);

            var tagSN = MyTag.FactoryProductSysTag(parent, "$sn", DataType.String, "序列号");
            tagList.TryAdd(tagSN.Name, tagSN);

            // Every system tag is marked error-free (ErrorCode 0) before the set is handed back.
            foreach(var tag2 in tagList.Values)
            {
                tag2.Value.ErrorCode= 0;
            }

            return tagList;
        }

        private static List<String> boolTextList = null;

        public static List<String> GetBoolTextList()
        {
            // The list is built on the first call; later calls return the same List instance, so a
            // change made by one caller is seen by all.
            if (boolTextList == null)
            {
                boolTextList = new List<string>();
                boolTextList.Add("0");
                boolTextList.Add("1");
                boolTextList.Add("报警");
                boolTextList.Add("正常");
                boolTextList.Add("在线");
                boolTextList.Add("离线");
            }

            return boolTextList;
        }
    }
}
