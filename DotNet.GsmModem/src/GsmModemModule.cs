/*
 * Groups one GsmModem with its two pool paths, its send timer and thread, and two file watchers,
 * so a caller can keep one entry per serial port in a list. The first constructor builds the modem
 * from port settings; the second wraps a modem the caller already has. Static helpers search such
 * a list by port name, case-insensitively, taking the first match. Another helper reports whether
 * any modem in the list is open. GsmModemException is the exception type for modem errors.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;

namespace DotNet.GsmModem
{
    /// <summary>
    /// 调制解调器
    /// </summary>
    public class GsmModemModule
    {
        /// <summary>
        /// 调制解调器
        /// </summary>
        private GsmModem _modem;

        /// <summary>
        /// 发送短信定时器
        /// </summary>
        private System.Timers.Timer _timerSendMsg;

        /// <summary>
        /// 发送短信线程
        /// </summary>
        private Thread _threadSendMsg;

        /// <summary>
        /// 存储长短信内容的路径
        /// </summary>
        private string _pathOfMsgPool = string.Empty;

        /// <summary>
        /// 存储长短信拼接过程中收到的短消息的内容的路径
        /// </summary>
        private string _pathOfLongMsgPool = string.Empty;

        /// <summary>
        /// 监控长短信文件文件夹变化事件
        /// </summary>
        private FileSystemWatcher _fileWatcherForLongMsg = new FileSystemWatcher();

        /// <summary>
        /// 监控单条短信文件变化事件
        /// </summary>
        private FileSystemWatcher _fileWatcherForMsg = new FileSystemWatcher();

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="comPort">串口名称</param>
        /// <param name="baudRate">波特率</param>
        /// <param name="isAutoDelMsg">是否自动删除短信</param>
        /// <param name="isAutoCombineLongMsg">是否自动拼接长短信</param>
        /// <param name="isAddPrefixOfMsgContent">长短消息内容是否添加前缀</param>
        /// <param name="longMsgTimeOutMinutes">在长短信拼接过程中，用于判断短信息内容是否属于同一个长短信的时间（单位：分钟）</param>
        /// <param name="pathOfMsgPool">存储长短信内容的路径</param>
        /// <param name="pathOfLongMsgPool">存储长短信拼接过程中收到的短消息的内容的路径</param>
        /// <param name="timerSendMsg">发送短信定时器</param>
        /// <param name="threadSendMsg">发送短信线程</param>
        /// <param name="fileWatcherForLongMsg">监控长短信文件文件夹变化事件</param>
        /// <param name="fileWatcherForMsg">监控单条短信文件变化事件</param>
        public GsmModemModule(string comPort, int baudRate, bool isAutoDelMsg, bool isAutoCombineLongMsg, bool isAddPrefixOfMsgContent, int longMsgTimeOutMinutes, string pathOfMsgPool, string pathOfLongMsgPool, System.Timers.Timer timerSendMsg, Thread threadSendMsg, FileSystemWatcher fileWatcherForLongMsg, FileSystemWatcher fileWatcherForMsg)
        {
            //初始化调制解调器
            _modem = new GsmModem(comPort, baudRate, isAutoDelMsg, isAutoCombineLongMsg, isAddPrefixOfMsgContent, longMsgTimeOutMinutes);
            // The paths, thread, timer and watchers are stored exactly as passed, with no null
            // check, replacing the watchers created by the field initialisers.
            _pathOfMsgPool = pathOfMsgPool;
            _pathOfLongMsgPool = pathOfLongMsgPool;
            _threadSendMsg = threadSendMsg;
            _timerSendMsg = timerSendMsg;
            _fileWatcherForLongMsg = fileWatcherForLongMsg;
            _fileWatcherForMsg = fileWatcherForMsg;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="module">调制解调器</param>
        /// <param name="isAutoDelMsg">是否自动删除短信</param>
        /// <param name="pathOfMsgPool">存储长短信内容的路径</param>
        /// <param name="pathOfLongMsgPool">存储长短信拼接过程中收到的短消息的内容的路径</param>
        /// <param name="timerSendMsg">发送短信定时器</param>
        /// <param name="threadSendMsg">发送短信线程</param>
        /// <param name="fileWatcherForLongMsg">监控长短信文件文件夹变化事件</param>
        /// <param name="fileWatcherForMsg">监控单条短信文件变化事件</param>
        public GsmModemModule(GsmModem module, bool isAutoDelMsg, string pathOfMsgPool, string pathOfLongMsgPool, System.Timers.Timer timerSendMsg, Thread threadSendMsg, FileSystemWatcher fileWatcherForLongMsg, FileSystemWatcher fileWatcherForMsg)
        {
            // The given modem is kept as is; the other objects are stored exactly as passed.
            _modem = module;
            _pathOfMsgPool = pathOfMsgPool;
            _pathOfLongMsgPool = pathOfLongMsgPool;
            _threadSendMsg = threadSendMsg;
            _timerSendMsg = timerSendMsg;
            _fileWatcherForLongMsg = fileWatcherForLongMsg;
            _fileWatcherForMsg = fileWatcherForMsg;
        }

        /// <summary>
        /// 监控长短信文件文件夹变化事件
        /// </summary>
        public FileSystemWatcher FileWatcherForLongMsg
        {
            get { return _fileWatcherForLongMsg; }
        }

        /// <summary>
        /// 监控单条短信文件变化事件
        /// </summary>
        public FileSystemWatcher FileWatcherForMsg
        {
            get { return _fileWatcherForMsg; }
        }

        public System.Timers.Timer TimerSendMsg
        {
            get { return _timerSendMsg; }
        }

        public Thread ThreadSendMsg
        {
            get { return _threadSendMsg; }
            // The thread is the only member that can be replaced after construction.
            set { _threadSendMsg = value; }
        }

        /// <summary>
        /// 调制解调器实例
        /// </summary>
        public GsmModem GsmModemInstanse
        {
            get { return _modem; }
        }

        /// <summary>
        /// 存储长短信内容的路径
        /// </summary>
        public string PathOfMsgPool
        {
            get { return _pathOfMsgPool; }
        }

        /// <summary>
        /// 存储长短信拼接过程中收到的短消息的内容的路径
        /// </summary>
        public string PathOfLongMsgPool
        {
            get { return _pathOfLongMsgPool; }
        }

        /// <summary>
        /// 获取调制解调器实例
        /// </summary>
        /// <param name="TModule">实体集</param>
        /// <param name="comPort">串口名称</param>
        /// <returns></returns>
        public static GsmModem GetGsmModemInstanse(List<GsmModemModule> TModule, string comPort)
        {
            // A miss, signalled by -1, gives null.
            int index = GetGsmModemInstanseIndex(TModule, comPort);

            if (index > -1)
            {
                return TModule[index].GsmModemInstanse;
            }

            return null;
        }

        /// <summary>
        /// 获取调制解调器实例索引
        /// </summary>
        /// <param name="TModule">实体集</param>
        /// <param name="comPort">串口名称</param>
        /// <returns></returns>
        public static int GetGsmModemInstanseIndex(List<GsmModemModule> TModule, string comPort)
        {
            int index = -1;

            // A null or empty list gives -1.
            if (TModule != null && TModule.Count > 0)
            {
                for (int i = 0; i < TModule.Count; i++)
                {
                    // Port names compare case-insensitively, so "com3" matches "COM3", and the
                    // first match wins if a port appears twice. A null comPort throws here.
                    if (TModule[i].GsmModemInstanse.ComPort.ToUpper() == comPort.ToUpper())
                    {
                        index = i;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// 判断是否有调制解调器是打开着的
        /// </summary>
        /// <param name="TModule">实体集</param>
        /// <returns></returns>
        public static bool IsOpen(List<GsmModemModule> TModule)
        {
            // A null or empty list counts as nothing open.
            if (TModule == null || TModule.Count < 1)
            {
                return false;
            }

            foreach (var item in TModule)
            {
                // Returns at the first open modem without checking the rest.
                if (item.GsmModemInstanse.IsOpen)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 获取调制解调器实例索引
        /// </summary>
        /// <param name="TModule">实体集</param>
        /// <param name="module">调制解调器</param>
        /// <returns></returns>
        public static int GetGsmModemInstanseIndex(List<GsmModemModule> TModule, GsmModem module)
        {
            // Matching is by port name, so a different modem object on the same port also matches.
            return GetGsmModemInstanseIndex(TModule, module.ComPort);
        }
    }

    /// <summary>
    /// GSM调制解调器异常类
    /// </summary>
    public class GsmModemException : Exception
    {
        public GsmModemException() { }

        /// <summary>
        /// The message is passed to the base Exception.
        /// </summary>
        public GsmModemException(string str)
            : base(str) { }
    }

}//namespace: DotNet.GsmModem
