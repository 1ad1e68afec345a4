/*
 * Appends timestamped entries to a daily log file under a folder for the current year. Each entry
 * is a time line, the message and a dashed separator. Writes through one instance are serialized
 * by its lock object.
 */
using System;
using System.IO;

namespace DotNet.GsmModem
{
    /// <summary>
    /// Log日志帮助类
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// 获取日志路径
        /// </summary>
        /// <returns></returns>
        private string GetLogPath(string logPath)
        {
            /*
             * 根据所属年份创建文件夹
             */
            string path = logPath + DateTime.Now.ToString("/yyyy/");

            // The year folder is created on first use; "logs" becomes "logs/<yyyy>/".
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            //返回文件夹路径
            return path;
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="message"></param>
        /// <param name="logPath"></param>
        /// <param name="fileNameIndexStr"></param>
        public void WriteLog(string message, string logPath, string fileNameIndexStr)
        {
            // Null or empty messages are skipped before any folder is created.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            string path = GetLogPath(logPath);
            // The caller's prefix plus yyyyMMdd gives one file per prefix per day.
            string fileName = string.Format("{0}{1:yyyyMMdd}.log",fileNameIndexStr, DateTime.Now);
            string fileFullName = System.IO.Path.Combine(path, fileName);

            //附属参数 时间
            string logStr = "【Time】{0}{1}{2}{1}";

            //取得参数列表
            message = string.Format(logStr, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Environment.NewLine, message);
            // The dashed line and newline close each entry so entries stay apart in the file.
            message += @"------------------------------------------------------------------------------------";
            message += Environment.NewLine;

            #region 写文件操作 线程安全

            // syncObj is an instance field, so only writes through the same LogHelper wait for
            // each other.
            lock (syncObj)
            {
                File.AppendAllText(fileFullName, message);
            }

            #endregion
        }


        Object syncObj = new object();
    }

}
