/*
 * Builds the runtime for a single box and runs it as a set of long-lived background tasks, then
 * cancels them on request. Start loads or creates the box, overwrites its serial and type from the
 * hardware, registers it in BoxList, and launches one task for the system-tag group plus tasks for
 * the enabled notifiers, collectors and servers found in the box's lists. Each task group gets the
 * token of its own CancellationTokenSource, so Stop cancels all four groups while each Stop...Task
 * method cancels just one. A continuation over all started tasks clears AnyThreadRunning, the flag
 * that Stop polls. Two static factories map driver and server type values to new concrete
 * implementations.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxbeVex;

namespace JalmeBex
{
    /// <summary>
    /// Holds the box registry and the four cancellation sources; the Stop...Task methods
    /// dereference the sources without a null check, so Start must have run before any of them is
    /// called.
    /// </summary>
    public class MyDataSrc : MyObject
    {
        /// <summary>
        /// Cancels the system-tag task; splitting cancellation into four sources lets one task
        /// group be stopped without touching the others.
        /// </summary>
        private CancellationTokenSource CTS_SYS;
        /// <summary>
        /// One shared source for every notifier task, whatever its NotifyType.
        /// </summary>
        private CancellationTokenSource CTS_TransmitterTask;
        /// <summary>
        /// Covers both kinds of collector task, the per-device ones and the per-channel ones.
        /// </summary>
        private CancellationTokenSource CTS_CollectorTask;
        /// <summary>
        /// Covers the gateway server tasks started from the box's server list.
        /// </summary>
        private CancellationTokenSource CTS_GatewayTask;

        /// <summary>
        /// Keyed by box name; Start replaces it with a fresh dictionary that holds only the loaded
        /// or created box, and Stop treats null as never started.
        /// </summary>
        public ConcurrentDictionary<string, MyBox> BoxList { get; set; }

        /// <summary>
        /// Set true before any task is launched and set false only by the continuation at the end
        /// of Start, once every started task has completed.
        /// </summary>
        private bool AnyThreadRunning { get; set; }

        /// <summary>
        /// The only await is the 100 ms delay after the system-tag task, so awaiting Start returns
        /// once the tasks are launched, not when they finish; completion is reported through
        /// AnyThreadRunning instead.
        /// </summary>
        public async Task Start()
        {
            string hashmac;
            // A null result sends control into the branch that builds a default box and saves it.
            MyBox box1 = MyBox.LoadBox(MyConfig.filePathName, "", SoftwareLicensing.LicenseType.HardwareLocking);
            if (box1 == null)
            {
                MyLogger.Info("use new empty box1.box");

                // The factory result is cast to MyBox; both IP fields start at the loopback
                // address and FileName comes from MyConfig.
                box1 = (MyBox)MyBox.FactoryProduct(this, "box1");
                box1.FileName = MyConfig.fileName;
                box1.IP = "127.0.0.1";
                box1.NotifyIP = "127.0.0.1";

                hashmac = Hardware.GetHashedMotherboardSerial(32);
                box1.SN = hashmac;
                box1.BoxType = Hardware.GetBoxType();
                MyBox.SaveBox(box1);
            }
            else
            {
                // The loaded box keeps its stored settings, but SN and BoxType are replaced from
                // the hardware on each start and the box is saved straight back, exactly as in the
                // new-box branch, so the file's stored SN and BoxType never survive startup.
                hashmac = Hardware.GetHashedMotherboardSerial(32);
                box1.SN = hashmac;
                box1.BoxType = Hardware.GetBoxType();
                MyBox.SaveBox(box1);
            }

            // A new dictionary is built on every call, so BoxList only ever holds this one box,
            // keyed by its Name.
            BoxList = new ConcurrentDictionary<string, MyBox>();
            BoxList.TryAdd(box1.Name, box1);


            List<Task> taskList = new List<Task>();
            TaskFactory factory = Task.Factory;
            // All four sources are created before any task starts, and their tokens are read into
            // locals, so each lambda captures a token and not the field.
            CTS_SYS = new CancellationTokenSource();
            CTS_TransmitterTask = new CancellationTokenSource();
            CTS_CollectorTask = new CancellationTokenSource();
            CTS_GatewayTask = new CancellationTokenSource();
            var token_SYS = CTS_SYS.Token;
            var token_TransmitterTask = CTS_TransmitterTask.Token;
            var token_CollectorTask = CTS_CollectorTask.Token;
            var token_GatewayTask = CTS_GatewayTask.Token;
            // Raised before any task is launched; only the ContinueWhenAll continuation lowers it
            // again.
            AnyThreadRunning = true;
            // BoxList was filled with box1 just above, so this yields that box; the null check
            // only guards an empty dictionary.
            var box = BoxList.Values.FirstOrDefault();
            if (box != null)
            {
                //添加系统参数共享内存的任务处理函数,
                StateMachineDataSysTag stateMachineSysTag = new StateMachineDataSysTag();
                // The state machine object is passed both as the call target and as an argument,
                // together with the box's system tag group and the system token.
                var taskSysParaUpdate = factory.StartNew(() => stateMachineSysTag.task_work(token_SYS, stateMachineSysTag, box.mySysTagGroup));
                taskList.Add(taskSysParaUpdate);
                // A short pause after the system-tag task starts, before any notifier, collector
                // or server task is created.
                await Task.Delay(100);


                //启动变送任务:收集Tag要发送到的服务端
                foreach (var notify in box.myNotifyList.NotifyList.Values)
                {
                    // A disabled notifier is logged and skipped, and no state machine or task is
                    // created for it.
                    if (notify.Enable == false)
                    {
                        MyLogger.Info(notify.Name + " 已禁用");
                        continue;
                    }
                    // Each enabled notifier gets a fresh state machine of its own kind and the
                    // shared transmitter token; a NotifyType with no case here starts nothing and
                    // logs nothing.
                    switch (notify.NotifyType)
                    {
                        case NotifyType.Modem:
                            {
                                StateMachineNotifyModem stateMachine = new StateMachineNotifyModem();
                                // Unlike collectors and servers, the notifier state machine is not
                                // stored on the notify object, and task_work takes only the token
                                // and the notifier.
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case NotifyType.Email:
                            {
                                StateMachineNotifyEmail stateMachine = new StateMachineNotifyEmail();
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case NotifyType.Wechat:
                            {
                                StateMachineNotifyWeChat stateMachine = new StateMachineNotifyWeChat();
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case NotifyType.WeCom:
                            {
                                StateMachineNotifyWeCom stateMachine = new StateMachineNotifyWeCom();
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case NotifyType.SP:
                            {
                                StateMachineNotifySP stateMachine = new StateMachineNotifySP();
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case NotifyType.Bot:
                            {
                                StateMachineNotifyBot stateMachine = new StateMachineNotifyBot();
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case NotifyType.Speech:
                            {
                                StateMachineNotifySpeech stateMachine = new StateMachineNotifySpeech();
                                var taskUpdate = factory.StartNew(() => stateMachine.task_work(token_TransmitterTask, notify));
                                taskList.Add(taskUpdate);
                            }
                            break;
                    }

                }



                // Enable is checked top-down: a disabled driver skips all its channels and a
                // disabled channel skips all its devices, so a Net device runs only when its
                // driver, its channel and the device itself are all enabled.
                foreach (var driver in box.DriverList.Values)
                {
                    if (driver.Enable == false)
                    {
                        MyLogger.Info(driver.Name + " 已禁用");
                        continue;
                    }
                    foreach (var channel in driver.ChannelList.Values)
                    {
                        if (channel.Enable == false)
                        {
                            MyLogger.Info(channel.Name + " 已禁用");
                            continue;
                        }
                        // The driver's ChannelType decides the task granularity. Net starts one
                        // collector task per enabled device, while Com starts one task for the
                        // whole channel and ignores its device list.
                        switch (driver.ChannelType)
                        {
                            // Example: a Net driver with one enabled channel of three devices, one
                            // of them disabled, starts two collector tasks.
                            case ChannelType.Net:
                                foreach (var device in channel.DeviceList.Values)
                                {
                                    if (device.Enable == false)
                                    {
                                        MyLogger.Info(device.Name + " 已禁用");
                                        continue;
                                    }
                                    // The state machine is stored on the device before its task
                                    // starts, so the device carries a reference to the machine
                                    // that polls it.
                                    var statemachine = new StateMachineDataDevice();
                                    device.stateMachine = statemachine;
                                    // All device tasks share the collector token, so
                                    // StopCollectorTask cancels them together with the channel
                                    // tasks.
                                    var taskRead = factory.StartNew(() => statemachine.task_work(token_CollectorTask, statemachine, device));
                                    taskList.Add(taskRead);
                                }
                                break;
                            case ChannelType.Com:
                                {
                                    // One state machine serves the whole channel and is stored on
                                    // it; device Enable flags are not consulted on this path.
                                    var statemachine = new StateMachineDataChannel();
                                    channel.stateMachine = statemachine;
                                    var taskRead = factory.StartNew(() => statemachine.task_work(token_CollectorTask, statemachine, channel));
                                    taskList.Add(taskRead);

                                }
                                // A ChannelType other than Net or Com starts no collector for that
                                // channel.
                                break;
                        }
                    }

                }


                // Disabled servers are logged and skipped, the same way as notifiers, drivers and
                // channels.
                foreach (var server in box.myServerList.ServerList.Values)
                {
                    if (server.Enable == false)
                    {
                        MyLogger.Info(server.Name + " 已禁用");
                        continue;
                    }

                    // Only ModbusTcpServer and MQTTClient start tasks; any other ServerType is
                    // skipped without logging.
                    switch (server.ServerType)
                    {
                        case ServerType.ModbusTcpServer:
                            {
                                var statemachine = new StateMachineServerModbusTcpServer();
                                server.stateMachine = statemachine;
                                // As with collectors, the server keeps a reference to its state
                                // machine, set before the task starts.
                                var taskUpdate = factory.StartNew(() => statemachine.task_work(token_GatewayTask, statemachine, server));
                                taskList.Add(taskUpdate);
                            }
                            break;
                        case ServerType.MQTTClient:
                            {
                                var statemachine = new StateMachineServerMQTTClient();
                                server.stateMachine = statemachine;
                                var taskUpdate = factory.StartNew(() => statemachine.task_work(token_GatewayTask, statemachine, server));
                                taskList.Add(taskUpdate);
                            }
                            break;
                    }
                }
            }


            // ContinueWhenAll runs once every task in the list has completed, whether it ran to
            // completion, faulted or was cancelled; its argument x is not used, and this is the
            // only place AnyThreadRunning goes false.
            factory.ContinueWhenAll(taskList.ToArray(), x =>
            {
                MyLogger.Info(" ----- all task exit");
                AnyThreadRunning = false;
            });
        }

        /// <summary>
        /// Returns true both when Start never ran and after all tasks have exited; it never returns
        /// false.
        /// </summary>
        public bool Stop()
        {
            if (BoxList == null)
                return true;
            // All four groups are signalled before the wait begins, so they wind down in parallel;
            // the wait below only ends if the tasks observe their tokens and complete.
            CTS_SYS.Cancel();
            CTS_TransmitterTask.Cancel();
            CTS_CollectorTask.Cancel();
            CTS_GatewayTask.Cancel();

            // Blocks the calling thread with no timeout, logging and sleeping 100 ms per poll
            // until the continuation clears the flag.
            while (AnyThreadRunning)
            {
                MyLogger.Info("check task if all exit");
                System.Threading.Thread.Sleep(100);
            }
            MyLogger.Info("task all exit");
            return true;
        }
        /// <summary>
        /// Cancels only the system-tag group and returns at once; AnyThreadRunning stays true until
        /// the other groups also end.
        /// </summary>
        public void StopSysTask()
        {
            MyLogger.Info("StopSysTask");
            CTS_SYS.Cancel();
        }

        /// <summary>
        /// Cancels every notifier task at once, since they share one token, and does not wait for
        /// them.
        /// </summary>
        public void StopTransmitterTask()
        {
            MyLogger.Info("StopTransmitterTask");
            CTS_TransmitterTask.Cancel();
        }
        /// <summary>
        /// Cancels both the per-device and the per-channel collectors without waiting.
        /// </summary>
        public void StopCollectorTask()
        {
            MyLogger.Info("StopCollectorTask");
            CTS_CollectorTask.Cancel();
        }

        /// <summary>
        /// Cancels the gateway server tasks without waiting for them to exit.
        /// </summary>
        public void StopGatewayTask()
        {
            MyLogger.Info("StopGatewayTask");
            CTS_GatewayTask.Cancel();
        }
        /// <summary>
        /// Maps a driver type to a freshly constructed driver; nothing is cached, so each call
        /// returns a new object even for the same type.
        /// </summary>
        public static RealDriverBase NewRealDriver(DriverType driverType)
        {
            // Starts as null so that an unmatched type falls through to the failure log and a null
            // return.
            RealDriverBase driver = null;
            switch (driverType)
            {
                case DriverType.DdeClient:
                    driver = new RealDriverDdeClient.RealDriverDdeClient();
                    break;
                case DriverType.OpcDaClient:
                    driver = new RealDriver.OpcDaClient.RealDriverOpcDaClient();
                    break;
                case DriverType.OpcUaClient:
                    driver = new RealDriver.OpcUaClient.RealDriverOpcUaClient();
                    break;
                case DriverType.ModbusTcp:
                    driver = new RealDriver.Modbus.RealDriverModbusTcp();
                    break;
                case DriverType.ModbusRtu:
                    driver = new RealDriver.Modbus.RealDriverModbusRtuBatch();
                    break;
                case DriverType.ModbusRtu_OverTcp:
                    driver = new RealDriver.Modbus.RealDriverModbusRtuOverTcpBatch();
                    break;
                case DriverType.ModbusAscii:
                    driver = new RealDriver.Modbus.RealDriverModbusAsciiBatch();
                    break;
                case DriverType.ModbusAscii_OverTcp:
                    driver = new RealDriver.Modbus.RealDriverModbusAsciiOverTcpBatch();
                    break;
                case DriverType.PLC_Siemens_S7NET:
                    driver = new RealDriver.PLCSiemens.RealDriverPLCSiemensS7NetBatch();
                    break;
                case DriverType.PLC_Siemens_S7NET200:
                    driver = new RealDriver.PLC.AB.RealDriverPLCSiemensS7Net200();
                    break;
                case DriverType.PLC_Siemens_S7NET200Smart:
                    driver = new RealDriver.PLC.AB.RealDriverPLCSiemensS7Net200Smart();
                    break;
                case DriverType.PLC_AB_CIP:
                    driver = new RealDriver.PLC.AB.RealDriverPLCAB();
                    break;
                case DriverType.PLC_Omron_FinsTcp:
                    driver = new RealDriver.PLCOmron.RealDriverPLCOmronFinsTcp();
                    break;
                case DriverType.PLC_Omron_FinsUdp:
                    driver = new RealDriver.PLCOmron.RealDriverPLCOmronFinsUdp();
                    break;

                case DriverType.PLC_Inovance_Net:
                    driver = new RealDriver.Inovance.RealDriverPLCInovanceNet();
                    break;
                case DriverType.PLC_Inovance_Serial:
                    driver = new RealDriver.Inovance.RealDriverPLCInovanceSerial();
                    break;
                case DriverType.PLC_Inovance_Serial_OverTcp:
                    driver = new RealDriver.Inovance.RealDriverPLCInovanceSerialOverTcp();
                    break;
                case DriverType.PLC_XinJE_Net:
                    driver = new RealDriver.XinJE.RealDriverPLCXinJENet();
                    break;
                case DriverType.PLC_XinJE_Serial:
                    driver = new RealDriver.XinJE.RealDriverPLCXinJESerial();
                    break;
                case DriverType.PLC_XinJE_Serial_OverTcp:
                    driver = new RealDriver.Inovance.RealDriverPLCXinJESerialOverTcp();
                    break;
                case DriverType.PLC_Delta_Net:
                    driver = new RealDriver.Delta.RealDriverPLCDeltaNet();
                    break;
                case DriverType.PLC_Delta_Serial:
                    driver = new RealDriver.Delta.RealDriverPLCDeltaSerial();
                    break;
                case DriverType.PLC_Delta_Serial_OverTcp:
                    driver = new RealDriver.Delta.RealDriverPLCDeltaSerialOverTcp();
                    break;
                case DriverType.PLC_GE_SRTP:
                    driver = new RealDriver.PLC.GE.RealDriverPLCGESRTP();
                    break;
                case DriverType.PLC_Beckhoff_Ads:
                    driver = new RealDriver.Beckhoff.RealDriverPLCBeckhoffAds();
                    break;
                case DriverType.PLC_Toyota_ToyoPuc:
                    driver = new RealDriver.Toyota.RealDriverPLCToyotaToyoPuc();
                    break;
                case DriverType.PLC_Omron_HostLink_Serial_OverTcp:
                    driver = new RealDriver.PLCOmron.RealDrivePLCOmronHostLinkOverTcp();
                    break;
                case DriverType.PLC_Omron_HostLink_Serial:
                    driver = new RealDriver.PLCOmron.RealDrivePLCOmronHostLink();
                    break;
                case DriverType.PLC_MegMeet_Net:
                    driver = new RealDriver.MegMeet.RealDriverPLCMegMeetNet();
                    break;
                case DriverType.PLC_MegMeet_Serial:
                    driver = new RealDriver.MegMeet.RealDriverPLCMegMeetSerial();
                    break;
                case DriverType.PLC_MegMeet_Serial_OverTcp:
                    driver = new RealDriver.MegMeet.RealDriverPLCMegMeetSerialOverTcp();
                    break;
                case DriverType.PLC_Invt_Net:
                    driver = new RealDriver.Invt.RealDriverPLCInvtNet();
                    break;
                case DriverType.PLC_Invt_Serial:
                    driver = new RealDriver.Invt.RealDriverPLCInvtSerial();
                    break;
                case DriverType.PLC_WeCon_Net:
                    driver = new RealDriver.WeCon.RealDriverPLCWeConNet();
                    break;
                case DriverType.PLC_WeCon_Serial:
                    driver = new RealDriver.WeCon.RealDriverPLCWeConSerial();
                    break;
                case DriverType.PLC_Vigor_Serial:
                    driver = new RealDriver.Vigor.RealDriverPLCVigorSerial();
                    break;
                case DriverType.PLC_Vigor_Serial_OverTcp:
                    driver = new RealDriver.Vigor.RealDriverPLCVigorSerialOverTcp();
                    break;
                case DriverType.PLC_Fuji_SPH_NET:
                    driver = new RealDriver.Fuji.RealDriverPLCFujiSPHNet();
                    break;
                case DriverType.PLC_Fuji_SPB_Serial:
                    driver = new RealDriver.Fuji.RealDriverPLCFujiSPBSerial();
                    break;
                case DriverType.PLC_Fuji_SPB_Serial_OverTcp:
                    driver = new RealDriver.Fuji.RealDriverPLCFujiSPBSerialOverTcp();
                    break;
                case DriverType.PLC_Fatek_Serial:
                    driver = new RealDriver.Fatek.RealDriverPLCFatekSerial();
                    break;
                case DriverType.PLC_Fatek_Serial_OverTcp:
                    driver = new RealDriver.Fatek.RealDriverPLCFatekSerialOverTcp();
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Tcp:
                    driver = new RealDriver.Yaskawa.RealDriverPLCYaskawaMemobusTcp();
                    break;
                case DriverType.PLC_Yaskawa_Memobus_Udp:
                    driver = new RealDriver.Yaskawa.RealDriverPLCYaskawaMemobusUdp();
                    break;
                case DriverType.PLC_Yokogawa_Link_Tcp:
                    driver = new RealDriver.Yokogawa.RealDriverPLCYokogawaLinkTcp();
                    break;
                case DriverType.PLC_Keyence_MC3E_Binary_Tcp:
                    driver = new RealDriver.Keyence.RealDriverPLCKyenceMC3EBinaryTcp();
                    break;
                case DriverType.PLC_Keyence_MC3E_Ascii_Tcp:
                    driver = new RealDriver.Keyence.RealDriverPLCKyenceMC3EAsciiTcp();
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial:
                    driver = new RealDriver.Keyence.RealDriverPLCKeyenceNanoAsciiSerial();
                    break;
                case DriverType.PLC_Keyence_Nano_Ascii_Serial_OverTcp:
                    driver = new RealDriver.Keyence.RealDriverPLCKeyenceNanoAsciiSerialOverTcp();
                    break;
                case DriverType.PLC_Panasonic_MC3E_Binary_Tcp:
                    driver = new RealDriver.Panasonic.RealDriverPLCPanasonicMC3EBinaryTcp();
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial:
                    driver = new RealDriver.Panasonic.RealDriverPLCPanasonicMewtocolSerial();
                    break;
                case DriverType.PLC_Panasonic_Mewtocol_Serial_OverTcp:
                    driver = new RealDriver.Panasonic.RealDriverPLCPanasonicMewtocolSerialOverTcp();
                    break;
                case DriverType.PLC_Melsec_MC_Binary_Tcp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecMCBinaryTcp();
                    break;
                case DriverType.PLC_Melsec_MC_Binary_Udp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecMCBinaryUdp();
                    break;
                case DriverType.PLC_Melsec_MC_Ascii_Tcp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecMCAsciiTcp();
                    break;
                case DriverType.PLC_Melsec_A1E_Binary_Tcp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecA1EBinaryTcp();
                    break;
                case DriverType.PLC_Melsec_A1E_Ascii_Tcp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecA1EAsciiTcp();
                    break;
                case DriverType.PLC_Melsec_A3C_Serial:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecA3CSerial();
                    break;
                case DriverType.PLC_Melsec_A3C_Serial_OverTcp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecA3CSerialOverTcp();
                    break;
                case DriverType.PLC_Melsec_FX_Serial:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecFXSerial();
                    break;
                case DriverType.PLC_Melsec_FX_Serial_OverTcp:
                    driver = new RealDriver.Melsec.RealDriverPLCMelsecFXSerialOverTcp();
                    break;
                // An unsupported type logs here and leaves driver null, which also triggers the
                // failure log below, so one bad type produces two error entries.
                default:
                    MyLogger.Error($"not support  ---- {driverType}");
                    break;
            }

            // Success is logged at debug level, failure at error level.
            if (driver != null)
            {
                MyLogger.Debug($"LOADING driver Success {driverType}");
            }
            else
            {
                MyLogger.Error($"LOADING driver Failed ----{driverType}");

            }

            // Callers get null for an unsupported type and must check before using the result.
            return driver;


        }

        /// <summary>
        /// Maps a server type to a new server object; only ModbusTcpServer yields an instance.
        /// </summary>
        public static RealServerBase NewRealServer(ServerType serverType)
        {
            RealServerBase server = null;
            switch (serverType)
            {
                case ServerType.ModbusTcpServer:
                    server = new RealServer.ModbusServer.RealServerModbusTcp();
                    break;
                case ServerType.MQTTClient:
                // MQTTClient shares the default branch, so it and any other value return null
                // without any log entry.
                default:

                    break;
            }
            return server;
        }
    }
}
