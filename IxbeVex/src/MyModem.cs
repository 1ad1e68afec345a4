/*
 * GSM modem notifier that sends SMS and places calls through a serial port. OpenCom creates the
 * GsmModem on first use from Com and Baudrate, opens it, stores its IMSI and subscribes the event
 * handlers. CloseCom closes the port and removes those handlers, keeping the instance for a later
 * reopen. do_SendMessage and do_Call need an open port, record SendTime and ErrorMessage on the
 * message, return success as a bool and pad each operation to a minimum duration, blocking the
 * calling thread.
 */
using System.ComponentModel;
using System.Diagnostics;
using DotNet.GsmModem;

namespace IxbeVex
{
    public class MyModem : MyNotify
    {
        [Browsable(false)]
        public MyModem Instance { get; set; }
        [Browsable(false)]
        public GsmModem GsmModemInstanse { get; set; }
        [DisplayName("串口号")]
        [Category("通知参数")]
        public string Com { get; set; } = "Com1";
        [DisplayName("波特率")]
        [Category("通知参数")]
        public int Baudrate { get; set; } = 115200;

        public MyModem()
        {
            Comment = "短信/电话";
            Instance = this;
            NotifyType = NotifyType.Modem;
            Name = NotifyType.ToString();
        }
        ~MyModem()
        {
        }
        #region 子对象定义



        #endregion
        #region 描述状态及属性定义

        #endregion

        #region 方法实现
        /// <summary>
        /// Returns true without subscribing again when the port is already open, so the handlers
        /// are attached once per open.
        /// </summary>
        public bool OpenCom()
        {
            try
            {
                if (GsmModemInstanse == null)
                {
                    GsmModemInstanse = new GsmModem(Com, Baudrate);
                }
                if (!GsmModemInstanse.IsOpen)
                {
                    GsmModemInstanse.Open();
                    // The value comes from GetIMSI and is stored on the modem's IMSI property
                    // after a short pause.
                    string imei = GsmModemInstanse.GetIMSI();
                    Thread.Sleep(100);
                    GsmModemInstanse.IMSI = imei;
                    // Handlers are added only on the transition to open and removed in CloseCom,
                    // which keeps each one subscribed once.
                    GsmModemInstanse.SerialPortDataTransfer += SerialPortDataTransfer;
                    GsmModemInstanse.GsmModemSysStart += GsmModemSysStart;
                    GsmModemInstanse.MsgReceived += ReceivedNewShortMessage;
                    MyLogger.Info("打开串口成功 " + Com + "," + Baudrate.ToString());
                    return true;
                }
                return true;
            }
            catch (IOException ex)
            {
                // I/O failures are logged and reported as false rather than thrown.
                MyLogger.Error(ex.Message ?? "");
                return false;
            }
            catch (Exception ex)
            {
                // Other failures also log the inner exception's message when there is one.
                MyLogger.Error(ex.Message ?? "");
                // 记录额外的异常信息
                if (ex.InnerException != null)
                {
                    MyLogger.Error("Inner Exception: " + ex.InnerException.Message);
                }
                return false;
            }
        }
        /// <summary>
        /// Does nothing when the modem was never created or is already closed.
        /// </summary>
        public void CloseCom()
        {
            try
            {
                string returnStr = string.Empty;
                if (GsmModemInstanse == null)
                {
                    return;
                }
                if (!GsmModemInstanse.IsOpen)
                    return;
                GsmModemInstanse.Close();
                // Because the handlers are removed on close, a reopen through OpenCom subscribes
                // them again without doubling them.
                GsmModemInstanse.SerialPortDataTransfer -= SerialPortDataTransfer;
                GsmModemInstanse.GsmModemSysStart -= GsmModemSysStart;
                GsmModemInstanse.MsgReceived -= ReceivedNewShortMessage;

                MyLogger.Warn("close Com " + Com);
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }

        }
        private void SerialPortDataTransfer(object sender, SerialPortDataTransferEventArgs e)
        {
        }
        private void GsmModemSysStart(object sender, EventArgs e)
        {
        }
        private void ReceivedNewShortMessage(object sender, EventArgs e, string portName)
        {
        }
        /// <summary>
        /// If OpenCom never ran, GsmModemInstanse is null and the IsOpen check throws, which the
        /// catch turns into false with that exception's message.
        /// </summary>
        public bool do_SendMessage(MyMsgMsg item)
        {
            item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Stopwatch stopwatch=null;
            try
            {
                if (!GsmModemInstanse.IsOpen)
                {
                    MyLogger.Error(Com + " 串口未打开");
                    item.ErrorMessage= Com + " 串口未打开";
                    return false;
                }

                stopwatch = new Stopwatch();
                stopwatch.Start();
                GsmModemInstanse.SendMsg(item.Dst, item.Content);
                stopwatch.Stop();
                MyLogger.Error($"send ElapsedMilliseconds {stopwatch.ElapsedMilliseconds} ms");
                // Each send is padded to at least 500 ms: a send taking 120 ms sleeps another 380
                // ms, while one taking 700 ms does not sleep.
                var r = 500 - (int)stopwatch.ElapsedMilliseconds;
                if (r > 0) Thread.Sleep(r);
                return true;
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message??"");
                item.ErrorMessage = ex.Message;
                return false;
            }
            finally {
                // Stops the timer on the exception path; it stays null when the port check
                // returned early.
                stopwatch?.Stop();
            }

        }

        /// <summary>
        /// Follows the same flow as do_SendMessage, but passes Content to Call as its second
        /// argument and uses a longer minimum duration.
        /// </summary>
        public bool do_Call(MyMsgMsg item)
        {
            item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Stopwatch stopwatch = null;
            try
            {
                if (!GsmModemInstanse.IsOpen)
                {
                    MyLogger.Error(Com + " 串口未打开");
                    item.ErrorMessage = Com + " 串口未打开";
                    return false;
                }

                stopwatch = new Stopwatch();
                stopwatch.Start();
                GsmModemInstanse.Call(item.Dst,item.Content);
                stopwatch.Stop();
                // Calls are padded to 5000 ms: a call returning after 1200 ms sleeps another 3800
                // ms.
                var r =  5000 -(int)stopwatch.ElapsedMilliseconds;
                if (r > 0) Thread.Sleep(r);
                return true;
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message ?? "");
                item.ErrorMessage = ex.Message;
                return false;
            }
            finally
            {
                stopwatch?.Stop();
            }

        }

        #endregion

        #region 事件
        /// <summary>
        /// 企业微信返回值枚举
        /// </summary>
        public enum ENUM_STATUS_WECHAT
        {
            UNKNOWN = 0,
            CHECK_AUTH = 1,//校验授权
            CHECK_AUTH_FAILED = 2,//校验授权失败 
            READY = 3,//准备好
            SEND_KFMSG = 4,//发送消息
            GET_TOKEN = 5,//获取token
            STOP = 6,//停止
        }
 
        #endregion


    }
}
