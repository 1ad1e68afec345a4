/*
 * Starts a background service. It exits at once if another process with the same name is running.
 * Otherwise it pins the working directory and config file paths to the executable's folder, then
 * starts the data source, an MQTT server on port 18833, an MQTT client on that port and a DCP
 * server on port 11678. The MQTT client's address comes from the first box in the data source's
 * BoxList, so StartWork must create MyDataSrc before either reads it. Main then waits in WaitRun,
 * which periodically checks status on Xyz.Instance; StopWork runs only after that loop ends.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using HslCommunication;
using IxbeVex;
using SoftwareLicensing;

namespace JalmeBex;

public static class Program
{
    /// <summary>
    /// These are null until StartWork creates them. Other classes, such as
    /// StateMachineDataBase.PostMessage, reach the MQTT client through these statics and treat a
    /// null client as a failed post.
    /// </summary>
    public static MyDataSrc? _myDataSrc;
    public static MyMqttServer? _myMqttServer;
    public static MyMqttSyncClient? _myMqttSyncClient;
    public static DCPServer? _dcpServer;
    public static string? _boxName { get; set; }

    private static async Task Main(string[] args)
    {
        Console.WriteLine("正在 Windows 平台编译");
        PrintCompileTime();
        // Processes are matched by name and the current process is ignored, so a second copy
        // returns before it changes any state.
        var myAppStatus = SingleApp.IsProcessRunning("JalmeBex");
        if (myAppStatus)
        {
            Console.WriteLine("JalmeBex 已经在运行");
            return;
        }


        // Adds the legacy code-page encodings so later Encoding lookups by code page can succeed
        // on .NET; this has to happen before any code asks for one.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        var appPath = Assembly.GetExecutingAssembly().Location;
        var documentPath = Path.GetDirectoryName(appPath);
        // Relative paths used later resolve against the executable's folder rather than the folder
        // the program was launched from.
        Directory.SetCurrentDirectory(documentPath);

        AppConfigHelper.SetAppSettings("lastPath", "box1.box");
        MyConfig.fileName = "box1.box";

        // The ?? "" covers GetDirectoryName returning null.
        MyConfig.dir = documentPath ?? "";
        MyConfig.filePathName = Path.Combine(MyConfig.dir, MyConfig.fileName);
        ProgramData.InitCacheDir();


        StartWork();
        await WaitRun();
        StopWork();
    }

    public static void StartWork()
    {
        // Must run first, because it fills the shared license list on Xyz.Instance before any task
        // starts.
        check2();


        var self = @"
  ____    ____    ____                    _     _                    
 |  _ \  / ___|  |  _ \   _   _   _ __   | |_  (_)  _ __ ___     ___ 
 | |_) | \___ \  | |_) | | | | | | '_ \  | __| | | | '_ ` _ \   / _ \
 |  __/   ___) | |  _ <  | |_| | | | | | | |_  | | | | | | | | |  __/
 |_|     |____/  |_| \_\  \__,_| |_| |_|  \__| |_| |_| |_| |_|  \___|                                                                 
";

        MyLogger.Info(self);

        Authorization.SetAuthorizationCode("YOUR-HSL-AUTHORIZATION-CODE"); //正式授权码，请勿外泄
        HistoryEF.CreateDataBase();

        // Must be created before UpdateBoxName and GetNotifyIp, which both read its BoxList;
        // without it the MQTT client would fall back to 127.0.0.1.
        _myDataSrc = new MyDataSrc();
        _myDataSrc.Start();

        UpdateBoxName();


        _myMqttServer = new MyMqttServer();
        _myMqttServer.Start(18833);

        _myMqttSyncClient = new MyMqttSyncClient();
        _myMqttSyncClient.Start(GetNotifyIp(), 18833);
        
        _dcpServer = new DCPServer();
        _dcpServer.Start(11678);
        
    }

    public static void StopWork()
    {
        // Each stop is null-conditional, so if StartWork threw partway, only the parts that were
        // created get stopped.
        _myDataSrc?.Stop();
        _myMqttServer?.Stop();
        _myMqttSyncClient?.Stop();
    }


    private static bool check1()
    {
        var dogID = "TTRuntime"; //加密狗ID--即加密狗内部写入的用户ID
        var sn = new long[]
        {
            0L, 0L, 0L, 0L
        }; //4组数据相加就得到该加密狗的加密狗序列码
        NetDriver.SetInfo(dogID, sn);

        var ok = NetDriver.GetStatus(); //判断加密狗状态
        if (!ok)
        {
            var random = new Random();
            return false;
        }

        ok = NetDriver.GetAuth(); //认证加密狗
        if (!ok) return false;

        return true;
    }


    /// <summary>
    /// Keeps only the stored licenses whose Validate() returns true and assigns them to
    /// Xyz.Instance.LicenseInfoList, replacing the previous list.
    /// </summary>
    private static void check2()
    {
        var code = Hardware.GetHashedMotherboardSerial(32);

        var byteUnionCode = Encoding.UTF8.GetBytes(code);
        var lics = ProgramData.GetAllLicenseInfo();
        Xyz.Instance.LicenseInfoList = lics
            .Where(license => license.Validate())
            .ToList();
    }


    public static async Task WaitRun()
    {
        var msg = "";
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
        }

        var assembly = Assembly.GetExecutingAssembly();
        var version = assembly.GetName().Version.ToString();
        MyLogger.Info("JalmeBex " + version + msg);


        // Next's upper bound is exclusive, so the wait is 1700 to 1799 seconds; for example, 1750
        // gives 29 min 10 s between checks.
        var random = new Random().Next(1700, 1800);
        var interval = TimeSpan.FromSeconds(random);

        while (true)
            try
            {
                MyLogger.Info($"JalmeBex Running {random}");

                await Task.Delay(interval); //每半小时检查一次
                
                // Each failing check stops only its own task, and the loop keeps running while at
                // least one check passes.
                if (!Xyz.Instance.IsTransmitterOK()) _myDataSrc.StopTransmitterTask();

                if (!Xyz.Instance.IsCollectorOK()) _myDataSrc.StopCollectorTask();

                if (!Xyz.Instance.IsGateWayOK()) _myDataSrc.StopGatewayTask();

                // Only when all three checks fail are the system tasks stopped and the process
                // ended with exit code 0. On this path StopWork in Main never runs.
                if (!Xyz.Instance.IsTransmitterOK()
                    && !Xyz.Instance.IsCollectorOK()
                    && !Xyz.Instance.IsGateWayOK()
                   )
                {
                    _myDataSrc.StopSysTask();
                    MyLogger.Info("expired , JalmeBex  Exit ");
                    Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
                // Any exception logs its message and ends the loop, which returns control to Main
                // so StopWork runs.
                break;
            }
    }



    /// <summary>
    /// Takes the Name of whichever box the enumeration yields first and stops there. If the data
    /// source or the list is null, or the list is empty, _boxName is left unchanged.
    /// </summary>
    public static void UpdateBoxName()
    {
        if (_myDataSrc == null) return;
        if (_myDataSrc.BoxList == null) return;
        foreach (var box in _myDataSrc.BoxList.Values)
        { 
            _boxName = box.Name;
            return; 
        }
    }

    public static string GetNotifyIp()
    {
        var ip = "127.0.0.1";
        var box = _myDataSrc?.BoxList?.Values.FirstOrDefault() ?? null;
        if (box != null)
        {
            if (box.NotifyIP != null) ip = box.NotifyIP;
        }
        else
        {

            MyLogger.Error("GetNotifyIp failed, set to default "+ip);
        }

        return ip;
    }
    
    public static MyBox? GetDefaultBox()
    {
        // On an empty list, FirstOrDefault yields a default pair whose Value is null.
        return _myDataSrc.BoxList.FirstOrDefault().Value;
    }
    
    public static void PrintCompileTime()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var atr = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>();

        if (atr != null)
        {
            var info = atr.InformationalVersion;
            // Only the text after the first "build" is parsed, and it must be exactly 14 digits in
            // yyyyMMddHHmmss form. Any other suffix fails the parse and prints nothing; the error
            // message appears only when the attribute itself is missing.
            if (info.Contains("build"))
            {
                var buildIndex = info.IndexOf("build");
                if (buildIndex >= 0)
                {
                    buildIndex += 5;
                    var buildInfo = info.Substring(buildIndex, info.Length - buildIndex);
                    if (DateTime.TryParseExact(buildInfo, "yyyyMMddHHmmss", null, System.Globalization.DateTimeStyles.None, out var buildDate))
                    {
                        Console.WriteLine($"编译时间 : {buildDate}");
                    }
                }
            }
        }
        else
        {
            Console.WriteLine("无法获取编译时间。");
        }
    }
}
