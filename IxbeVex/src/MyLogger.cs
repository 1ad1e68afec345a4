/*
 * Wraps a single log4net logger in static methods. The static constructor configures log4net from
 * a config file chosen by operating system. Each level method prefixes the message with the
 * caller's source file name and member name, which the compiler fills in through caller-info
 * attributes.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IxbeVex
{
    public class MyLogger
    {
        // 定义静态的 ILog 对象
        private static readonly log4net.ILog log;

        static bool isConfigured = false; // 确保配置只执行一次

        static MyLogger()
        {
            // 仅在未配置时执行配置
            if (!isConfigured)
            {
                // 从当前代码段中获取ILoggerRepository
                // 其中Assembly.GetEntryAssembly()为从应用程序的入口点可执行文件 执行
                // 而Assembly.GetCallingAssembly()为从当期调用函数的上一可执行文件 执行

                log4net.Repository.ILoggerRepository repository = LogManager.GetRepository(Assembly.GetEntryAssembly());

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    Console.WriteLine("当前运行在 Windows 平台");
                    // The config file name is relative, so it is resolved against the process's
                    // current directory, not the executable's folder.
                    XmlConfigurator.Configure(repository, new FileInfo("log4net.config.windows"));
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    
                    Console.WriteLine("当前运行在 Linux 平台");
                    XmlConfigurator.Configure(repository, new FileInfo("log4net.config.linux"));
                }
                else
                {
                    // On platforms other than Windows and Linux, no configuration file is loaded.
                    Console.WriteLine("运行在其他平台");
                }

                isConfigured = true; // 标记配置已完成
            }

            log = LogManager.GetLogger(typeof(MyLogger));
        }


        public static void Debug(
                       string message,
                       [CallerMemberName] string memberName = "",
       [CallerFilePath] string sourceFilePath = ""
                       )
        {
            // Example: a call from do_SendMessage in MyBot.cs logs "[MyBot.cs:do_SendMessage]
            // text". Callers should leave the last two arguments to the compiler.
            log.Debug($"[{Path.GetFileName(sourceFilePath)}:{memberName}] {message}");
        }

        public static void Info(
                string message,
                [CallerMemberName] string memberName = "",
[CallerFilePath] string sourceFilePath = ""
                )
        {
            log.Info($"[{Path.GetFileName(sourceFilePath)}:{memberName}] {message}");
        }

        public static void Warn(
                       string message,
                       [CallerMemberName] string memberName = "",
       [CallerFilePath] string sourceFilePath = ""
                       )
        {
            log.Warn($"[{Path.GetFileName(sourceFilePath)}:{memberName}] {message}");
        }

        public static void Error(
                       string message,
                       [CallerMemberName] string memberName = "",
       [CallerFilePath] string sourceFilePath = ""
                       )
        {
            log.Error($"[{Path.GetFileName(sourceFilePath)}:{memberName}] {message}");
        }

        public static void Fatal(
                       string message,
                       [CallerMemberName] string memberName = "",
       [CallerFilePath] string sourceFilePath = ""
                       )
        {
            log.Fatal($"[{Path.GetFileName(sourceFilePath)}:{memberName}] {message}");
        }
    }

}
