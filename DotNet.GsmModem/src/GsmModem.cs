/*
 * Drives a GSM modem over a serial port with AT commands. It opens and sets up the port, sends
 * PDU-mode text messages, places voice calls that speak text, reads and deletes stored messages,
 * and queries identity and signal data. Most commands go through SendAT, which unhooks the
 * DataReceived handler, writes the command and reads lines until one contains OK or ERROR, then
 * rehooks the handler so unsolicited lines reach SerialPortDataReceived. That handler reopens the
 * port after a restart or a +CMS error, and it queues the storage index from each +CMTI notice for
 * ReadNewMsg to read later. Received messages can be parked as XML files in folder pools and read
 * back one file at a time, while AnalyzeAllLongMsg groups and joins long-message parts in memory.
 * Most public commands lock syncObj so that one exchange at a time uses the port, and Call and
 * SendMsg refuse to run until Open has opened it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Diagnostics;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace DotNet.GsmModem
{
    public class GsmModem
    {
        /// <summary>
        /// 判断字符串是否是纯ASCII
        /// </summary>
        /// <param name="input">input</param>
        /// <returns>bool</returns>
        private static bool IsAscii(string input)
        {
            foreach (char c in input)
            {
                // 127 is the top of ASCII. An empty string counts as ASCII because no character
                // fails the test.
                if (c > 127)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Speaks msg on the current call through the AT+QWTTS command, then waits for a later
        /// +QWTTS line from the modem. Returns true once the command is accepted, even when that
        /// wait times out. Returns false for empty input, for a command the modem rejects, or for
        /// any other read error.
        /// </summary>
        public bool PlayTTS(string msg)
        {
            if (string.IsNullOrEmpty(msg))
            {
                return false;
            }
            string Result = string.Empty;
            // Both branches below overwrite this value. It is a count of seconds, multiplied by
            // 1000 before it becomes ReadTimeout.
            int delay = 16000;
            if(IsAscii(msg))
            {
                // ASCII text is sent as it is, capped at 150 characters, in the command form whose
                // third parameter is 2.
                var strMsg=  msg.Substring(0, Math.Min(150, msg.Length));
                // The wait allows one second per three characters plus three. A 60-character
                // message gives 60/3+3 = 23 seconds, so ReadTimeout becomes 23000 ms.
                delay = (strMsg.Length / 3) + 3;
               Result = "AT+QWTTS=1,1,2,\"" + strMsg + "\"";
            }
            else
            {
                // Other text is capped at 230 characters and sent as UTF-16 big-endian bytes, each
                // written as two hex digits. Every character therefore becomes four hex digits, so
                // two characters yield eight.
                var strMsg = msg.Substring(0, Math.Min(230, msg.Length));
                delay = (strMsg.Length / 3) + 3;
                byte[] data = Encoding.BigEndianUnicode.GetBytes(strMsg);
                string result = "";
                foreach (byte b in data)
                {
                    result += String.Format("{0:X2}", b);
                }
                Result = "AT+QWTTS=1,1,1,\"" + result + "\"";
            }
         
            // The OK only starts the wait. Playback counts as finished when the text +QWTTS is
            // next read from the port.
            if (SendAT(Result).Contains("OK"))
            {
                try
                {
                    // The handler is unhooked so it cannot consume the +QWTTS line before ReadTo
                    // sees it. The finally block rehooks it and restores the 16-second timeout
                    // that the constructor set.
                    _com.DataReceived -= new SerialDataReceivedEventHandler(SerialPortDataReceived);
                    this._com.ReadTimeout = delay * 1000;
                    Console.WriteLine(string.Format("超时时间设置为{0} ms", this._com.ReadTimeout));
                    _com.ReadTo("+QWTTS");//播放太久超时
                    return true;
                }
                catch(TimeoutException te)
                {
                    Console.WriteLine("播放超时 " + te.Message);
                    // A timeout still counts as played, so Call goes on to hang up just as it does
                    // after a normal finish.
                    return true;
                }
                catch(Exception ex)
                {
                    Console.WriteLine($"{ex.Message}");
                    return false;
                }
                finally
                {
                    _com.DataReceived += new SerialDataReceivedEventHandler(SerialPortDataReceived);
                    this._com.ReadTimeout = 16000;
                    Console.WriteLine(string.Format("超时时间设置为{0}",this._com.ReadTimeout));
                }
                
            }

            return false;
         
        }

        /// <summary>
        /// Returns the third comma field of the first reply line that contains phone, has at least
        /// six fields and has "0" as its second field. Returns "-1" when no line matches. In the
        /// standard +CLCC layout the second field is the call direction (0 for an outgoing call)
        /// and the third is the call state. Call treats 0 as answered, keeps polling on 1, 2 and 3,
        /// and records 3 as ringing. Example: +CLCC: 1,0,3,0,0,"12345",129 splits into seven fields
        /// and yields "3".
        /// </summary>
        public  string IsAccepted(string resonse, string phone)
        {
            try
            {
                // "no carrier" in any letter case means the call ended or never connected. The
                // throw makes Call hang up and report the failure.
                if (resonse.ToLower().Contains("no carrier"))
                {
                    throw new Exception("一直不接电话");
                }
                foreach (var item in resonse.Split('\r'))
                {
                    if (item.Contains(phone))
                    {
                        var arr = item.Split(',');
                        if (arr.Length >= 6)
                        {
                            var stat = arr[1];
                            var direction = arr[2];
                            if (stat == "0")
                            {
                                return direction;
                            }
                        }
                    }
                }
                return "-1";
            }
            catch (Exception)
            {
                throw;
            }

        }

        /// <summary>
        /// Dials phone as a voice call, polls the call list until the callee answers, plays msg
        /// with PlayTTS, then hangs up. Throws when the port is closed, dialing is refused,
        /// playback fails, or no answer comes within the polling window.
        /// </summary>
        public void Call(string phone, string msg)
        {
            lock (syncObj)
            {
                if (!IsOpen)
                {
                    throw new Exception(string.Format("“{0}”未连接！", this.ComPort));
                }
                // In standard ATD syntax, the trailing semicolon asks for a voice call.
                string AT_B = "ATD" + phone + ";";
                string AT_E = "AT+CLCC";
                string AT_F = "ATH";
                string result = string.Empty;
                try
                {
                    result = this.SendAT(AT_B);
                    if (!result.ToUpper().Contains("OK"))
                    {
                        throw new Exception("拨号失败");
                    }
                    var stopWatch = new Stopwatch();
                    stopWatch.Start();
                    bool memoRing = false;
                    // The loop runs while the whole elapsed seconds are at most 30, so it stops
                    // only after 31 seconds. At 30999 ms, 30 <= 30 keeps polling; at 31000 ms the
                    // loop exits. A continue jumps straight to this test.
                    do
                    {
                        // Polls every half second. Each poll is a full AT+CLCC exchange, so the
                        // real spacing is longer.
                        Thread.Sleep(500);
                        result = this.SendAT(AT_E);
                        var isAccepted = IsAccepted(result, phone);
                        if (isAccepted=="0")
                        {
                            var isPlyaed = PlayTTS(msg);
                            if (isPlyaed)
                            {
                                // One-second pause after playback before ATH hangs up.
                                Thread.Sleep(1000);
                                SendAT(AT_F);
                                return;
                            }
                            else
                            {
                                throw new Exception("播放文字异常");
                            }
                            
                        }
                        else if(isAccepted=="1" || isAccepted=="2")
                        {
                            continue;
                        }
                        else if (isAccepted == "3")
                        {
                            // Kept only to choose the timeout message: ringing was seen, or the
                            // call was never reached.
                            memoRing = true;///已经振铃
                            continue;
                        }
                        else if (isAccepted == "-1")
                        {
                            continue;
                        }
                        
                    } while (stopWatch.ElapsedMilliseconds / 1000 <= 30);

                    if (memoRing)
                    {
                        throw new Exception("30秒超时，已振铃");
                    }
                    else
                    {
                        throw new Exception("30秒超时，未振铃(可能信号问题)");
                     }
                }

                catch (Exception)
                {
                    // Every failure in the try, including the timeout exceptions thrown just
                    // above, hangs up before the original exception is rethrown. If ATH itself
                    // fails, its exception replaces the original.
                    this.SendAT(AT_F);
                    throw;
                }
            }
        }

        /// <summary>
        /// MsgReceived passes on the raw serial event arguments and the port name. The new
        /// message's storage index is not included and has to be taken through ReadNewMsg.
        /// </summary>
        public delegate void MsgRecievedEventHandler(object sender, SerialDataReceivedEventArgs e, string portName);
        public delegate void SerialPortDataTransferEventHandler(object sender, SerialPortDataTransferEventArgs e);
        public delegate void GsmModemSysStartEventHandler(object sender, EventArgs e);
        public event MsgRecievedEventHandler MsgReceived;
        /// <summary>
        /// Raised with a trace text for each step of SendAT and of the receive handler, including
        /// dashed separator lines between exchanges.
        /// </summary>
        public event SerialPortDataTransferEventHandler SerialPortDataTransfer;
        /// <summary>
        /// Raised when the receive handler sees a SYSSTART line, just before the port is reopened.
        /// </summary>
        public event GsmModemSysStartEventHandler GsmModemSysStart;

        /// <summary>
        /// Taken by most public commands so that one AT exchange at a time uses the port. The lock
        /// is reentrant, so a locked method may call another, as Open does with GetIMSI.
        /// </summary>
        private object syncObj = new object();
        /// <summary>
        /// Port wrapper created in the constructor. Its DataReceived subscription is removed and
        /// restored around each exchange, so the code that sends a command reads the reply instead
        /// of SerialPortDataReceived.
        /// </summary>
        private  ICom _com;
        private PDUEncoder pe = new PDUEncoder();
        /// <summary>
        /// These defaults are replaced by the constructor arguments, whose own defaults differ:
        /// auto-delete defaults to true there.
        /// </summary>
        private bool _isAutoDelMsg = false;
        private bool _isAutoCombineLongMsg = true;
        /// <summary>
        /// Minutes that a long-message part may wait. Multiplied by 60, it is also the widest gap
        /// in seconds allowed between the parts of one group.
        /// </summary>
        private int _longMsgTimeOutMinutes = 2;
        private bool _isAddPrefixOfMsgContent = true;
        private GsmModemType _GsmModelType;
        /// <summary>
        /// Storage indexes from +CMTI notices. The serial event thread adds them and ReadNewMsg
        /// removes them. The queue is locked on itself because the event thread does not take
        /// syncObj.
        /// </summary>
        private Queue<int> _newMsgIndexQueue = new Queue<int>();
        private string _phoneNumber = string.Empty;
        /// <summary>
        /// Set only by SetMsgCenterNo. When it is empty, GetMsgCenterNo asks the modem, and SendMsg
        /// passes the value to the encoder unchanged.
        /// </summary>
        private string _msgCenter = string.Empty;
        private string _iMSI;
        private string _iMEI;
        private string _cCID;
        /// <summary>
        /// Groups of long-message parts still waiting for their other parts. DismantleLongMsgItems
        /// creates the list on first use, and it is kept across calls to AnalyzeAllLongMsg. Parts
        /// whose XML files were already deleted survive only here.
        /// </summary>
        private List<List<MsgModel>> TCollectionsOfLongMsgItems = null;

        /// <summary>
        /// Configures the port without opening it: 8 data bits, one stop bit, no parity, 16-second
        /// read and write timeouts, and the receive handler hooked once. Open must be called before
        /// any command.
        /// </summary>
        public GsmModem(string comPort, int baudRate, bool isAutoDelMsg = true, bool isAutoCombineLongMsg = true,bool isAddPrefixOfMsgContent=false, int longMsgTimeOutMinutes=2)
        {
            this._isAutoCombineLongMsg = isAutoCombineLongMsg;
            this._isAddPrefixOfMsgContent = isAddPrefixOfMsgContent;
            this._longMsgTimeOutMinutes = longMsgTimeOutMinutes;
            this._isAutoDelMsg = isAutoDelMsg;
            
            try
            {
                this._com = new MyCom();

                this._com.PortName = comPort;
                this._com.BaudRate = baudRate;
                this._com.DataBits = 8;
                this._com.StopBits = StopBits.One;
                this._com.Parity = Parity.None;
                this._com.ReadTimeout = 16000; //操作超时时间
                this._com.WriteTimeout = 16000;
                this._com.RtsEnable = false; // 不强制 RTS/DTR：没有这两条线的串口（如伪终端）置位时打开失败
                this._com.DtrEnable = false;
                this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Closes the port when the object is collected. Close errors are printed rather than
        /// thrown, because an exception escaping a finalizer would end the process.
        /// </summary>
        ~GsmModem()
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// IMSI号
        /// </summary>
        public string IMSI
        {
            get { return this._iMSI; }
            set { this._iMSI = value; }
        }

        /// <summary>
        /// IMEI号
        /// </summary>
        public string IMEI
        {
            get { return this._iMEI; }
            set { this._iMEI = value; }
        }

        public string CCID
        {
            get { return this._cCID; }
            set { this._cCID = value; }
        }

        /// <summary>
        /// 是否自动合并长短信
        /// </summary>
        public bool IsAutoCombineLongMsg
        {
            get { return _isAutoCombineLongMsg; }
        }

        /// <summary>
        /// 长短信接收超时时间（单位：分钟）
        /// </summary>
        public int LongMsgTimeOutMinutes
        {
            get { return _longMsgTimeOutMinutes; }
        }

        /// <summary>
        /// 短信内容中是否加入“【发送人】”前缀
        /// </summary>
        public bool IsAddPrefixOfMsgContent
        {
            get { return _isAddPrefixOfMsgContent; }
        }

        /// <summary>
        /// 获取GSM Modem短信收发器连接的串口号
        /// </summary>
        public string ComPort
        {
            get { return this._com.PortName; }
        }

        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate
        {
            get { return this._com.BaudRate; }
            // Changing the rate is refused while the port is open. A new rate takes effect on the
            // next Open.
            set
            {
                if (this._com.IsOpen)
                {
                    throw new Exception("串口已连接，修改波特率无效！");
                }
                this._com.BaudRate = value;
            }
        }

        /// <summary>
        /// 短信猫所对应的手机号
        /// </summary>
        public string PhoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        /// <summary>
        /// 串口状态——是否是打开
        /// </summary>
        public bool IsOpen
        {
            get { return this._com.IsOpen; }
        }

        /// <summary>
        /// GSM MODEM 类型(生产商/型号）
        /// </summary>
        public GsmModemType GsmModelType
        {
            get { return this._GsmModelType; }
        }

        /// <summary>
        /// 是否自动删除短信
        /// </summary>
        public bool IsAutoDelMsg
        {
            get { return _isAutoDelMsg; }
        }

        /// <summary>
        /// Handlers run synchronously on the calling thread. For MsgReceived that is the serial
        /// event thread, while the port's handler is still running.
        /// </summary>
        protected virtual void OnMsgReceived(SerialDataReceivedEventArgs e, string portName)
        {
            if (MsgReceived != null)
            {
                MsgReceived(this, e, portName);
            }
        }

        protected virtual void OnSerialPortDataTransfer(SerialPortDataTransferEventArgs e)
        {
            if (SerialPortDataTransfer != null)
            {
                SerialPortDataTransfer(this, e);
            }
        }

        protected virtual void OnGsmModemSysStart(EventArgs e)
        {
            if (GsmModemSysStart != null)
            {
                GsmModemSysStart(this, e);
            }
        }

        /// <summary>
        /// 发送AT指令
        /// </summary>
        /// <param name="atCom"></param>
        /// <returns></returns>
        private string SendAT(string atCom)
        {
             SerialPortDataTransferEventArgs sertrane = null;

            // Listeners see each exchange framed by a dashed separator line, followed by the
            // command text.
            sertrane = new SerialPortDataTransferEventArgs(string.Format("------------------------------------------------------------------------------------{0}", Environment.NewLine));
            OnSerialPortDataTransfer(sertrane);
            sertrane = new SerialPortDataTransferEventArgs(string.Format("串口发送AT指令：{0}{1}", Environment.NewLine, atCom));
            OnSerialPortDataTransfer(sertrane);

            string result = string.Empty;

            //禁用事件 订阅数据
            this._com.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
            // Unread bytes, such as a late reply to an earlier command, are dropped so they are
            // not taken as this command's reply. The handler was unhooked just before this, so it
            // cannot take the reply either.
            this._com.DiscardInBuffer();

            try
            {
                // Commands end with a carriage return. A failed write rehooks the handler here,
                // because the finally below covers only the read.
                this._com.Write(atCom + "\r");
            }
            catch (Exception ex)
            {
                this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                throw new Exception(string.Format("向串口发送AT指令时出错！发送的AT指令：{0}", atCom), ex);
            } 

            try
            {
                string recStr = string.Empty;
              // The test checks only the latest line, so reading stops at the first line
              // containing OK or ERROR. Every line up to that one, as ReadLine returns it, forms
              // the reply. If no such line ever comes, the read timeout ends the wait and is
              // wrapped below with the text read so far.
              while (!recStr.Trim().ToUpper().Contains("OK") && !recStr.Trim().ToUpper().Contains("ERROR"))
                 {
                    Thread.Sleep(1);
                    recStr = this._com.ReadLine();
                    result = result + recStr;
                  }

                // A reply that begins with the command text, an echo, has that text cut off.
                if (result.IndexOf(atCom) == 0)
                {
                    result = result.Substring(atCom.Length);
                }

                return result;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("发送AT指令后读取串口返回的数据出错！发送的AT指令：{0}串口返回的数据：{1}", atCom, result), ex);
            }
            finally
            {
                // Rehooks the handler after a successful read and after a failed read alike.
                this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
            }
        }

        /// <summary>
        /// 处理收到的串口数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SerialPortDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
           
            SerialPortDataTransferEventArgs sertrane = null;

       
            string splitString = string.Format("------------------------------------------------------------------------------------{0}", Environment.NewLine);
            sertrane = new SerialPortDataTransferEventArgs(splitString);
            OnSerialPortDataTransfer(sertrane);
            sertrane = new SerialPortDataTransferEventArgs(string.Format("串口收到数据的事件触发。下一步按行读取串口数据。"));
            OnSerialPortDataTransfer(sertrane);

            do { // 一次事件可能到了多行（如 "\r\n+CMTI: ...\r\n"），逐行处理到缓冲读空
            string result = string.Empty;
            try
            {
                // Each line is trimmed and stripped of CR and LF before any test. A read error,
                // such as a timeout on a line that never completes, is reported to listeners and
                // leaves result empty, so nothing below matches.
                result = this._com.ReadLine().Trim().Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                sertrane = new SerialPortDataTransferEventArgs(string.Format("_com.ReadLine();result=\"{0}\"", result));
                OnSerialPortDataTransfer(sertrane);

                //短信收发器硬件重启
                if (result.ToUpper().Contains("SYSSTART"))
                {
                    sertrane = new SerialPortDataTransferEventArgs(string.Format("检测到短信收发器硬件重启。"));
                    OnSerialPortDataTransfer(sertrane);
                    EventArgs gsmSysStartInfo = new EventArgs();
                    OnGsmModemSysStart(gsmSysStartInfo);

                    // Open waits for syncObj, closes and reopens the port, and resends the setup
                    // commands, so the modem's settings are restored after its restart.
                    this.Open();
                }
                //AT指令错误
                else if (!string.IsNullOrEmpty(result) && result.Length >= 10 && result.Substring(0, 10).ToUpper() == "+CMS ERROR")
                {
                    sertrane = new SerialPortDataTransferEventArgs(string.Format("捕获到短信猫错误：{0}；下一步延时100毫秒后再重新连接串口。", result));
                    OnSerialPortDataTransfer(sertrane);
                    Thread.Sleep(100);
                    // A +CMS ERROR line, a message-service error, is handled the same way after a
                    // 100 ms pause.
                    this.Open();
                }
                else
                {
                    //判断数据是否符合收到短信的格式，如果不符合继续读取串口数据。西门子数据（M20）有余数据
                    while (!string.IsNullOrEmpty(result) && result.Substring(0,1)=="+" && (result.Length<8 || result.IndexOf(',') < 0 || result.IndexOf(',')==result.Length-1))
                    {
                        // Lines that start with "+" and are shorter than 8 characters, have no
                        // comma or end in a comma are treated as cut off. The next line is
                        // appended after 100 ms until the text looks whole. Example: "+CMTI:
                        // "SM"," followed by "3" becomes "+CMTI: "SM",3".
                        sertrane = new SerialPortDataTransferEventArgs(string.Format("数据不符合收到短信，继续读取数据；下一步延时100毫秒后继续按行读取串口数据。", result));
                        OnSerialPortDataTransfer(sertrane);
                        Thread.Sleep(100);
                        string tempResult = this._com.ReadLine().Trim().Replace("\r\n", "").Replace("\r", "").Replace("\n", "");
                        sertrane = new SerialPortDataTransferEventArgs(string.Format("_com.ReadLine();result=\"{0}\"", tempResult));
                        OnSerialPortDataTransfer(sertrane);
                        result += tempResult;
                        sertrane = new SerialPortDataTransferEventArgs(string.Format("读取到的字符串拼接;result=\"{0}\"", result));
                        OnSerialPortDataTransfer(sertrane);
                    }
                }

            }
            catch (Exception ex)
            {
                sertrane = new SerialPortDataTransferEventArgs(string.Format("串口收到数据事件触发后，读取串口数据出错。错误信息：{0}", ex.Message));
                OnSerialPortDataTransfer(sertrane);
            }

            //返回的信息以"+CMTI:“开头时表示接收到消息
            if (result.Length > 8 && result.Substring(0, 6) == "+CMTI:")
            {
                sertrane = new SerialPortDataTransferEventArgs(string.Format("数据符合收到短信，result=\"{0}\"", result));
                OnSerialPortDataTransfer(sertrane);
                lock (_newMsgIndexQueue)
                {
                    // The index is the text after the first comma, so "+CMTI: "SM",3" gives 3. It
                    // is queued before MsgReceived fires, so a handler that calls ReadNewMsg will
                    // find it.
                    _newMsgIndexQueue.Enqueue(Convert.ToInt32(result.Split(',')[1]));
                }
                sertrane = new SerialPortDataTransferEventArgs(string.Format("短信序号已保存，序号=\"{0}\"。下一步触发收到新短信事件。", Convert.ToInt32(result.Split(',')[1])));
                OnSerialPortDataTransfer(sertrane);
                this.OnMsgReceived(e, this._com.PortName);
            }
            } while (this._com.IsOpen && this._com.BytesToRead > 0);

            sertrane = new SerialPortDataTransferEventArgs(splitString);
            OnSerialPortDataTransfer(sertrane);
        }

        /// <summary>
        /// 判断长短信是否接收完整
        /// </summary>
        /// <returns></returns>
        private bool IsLongMsgReceivedCompleted(List<MsgModel> TLongMsgItems)
        {
            lock (syncObj)
            {
                bool IsLongMsgReceivedCompleted = false;
                // A group is finished when it holds at least as many parts as its first part's
                // TotalMsgCount; extra or duplicate parts also pass. It is also finished when any
                // part was sent _longMsgTimeOutMinutes or more ago, which releases it with parts
                // missing. Example: TotalMsgCount 3, two parts held, timeout 2: finished once
                // either part's SendTime is two minutes old. A null or empty group is never
                // finished.
                if (TLongMsgItems != null && TLongMsgItems.Count > 0)
                {
                    if (TLongMsgItems[0].TotalMsgCount == TLongMsgItems.Count)
                    {
                        IsLongMsgReceivedCompleted = true;
                    }
                    else if (TLongMsgItems[0].TotalMsgCount < TLongMsgItems.Count)
                    {
                        IsLongMsgReceivedCompleted = true;
                    }
                    else
                    {
                        foreach (MsgModel tempModel in TLongMsgItems)
                        {
                            if (DateTime.Compare(tempModel.SendTime.AddMinutes(_longMsgTimeOutMinutes), DateTime.Now) <= 0)
                            {
                                IsLongMsgReceivedCompleted = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    IsLongMsgReceivedCompleted = false;
                }

                return IsLongMsgReceivedCompleted;
            }
        }

        /// <summary>
        /// 将乱序的短信拆分成有序的多组长短信
        /// </summary>
        /// <param name="TMsg"></param>
        private void DismantleLongMsgItems(List<MsgModel> TMsg)
        {
            lock (syncObj)
            {
                if (TMsg != null && TMsg.Count > 0)
                {
                    if (TCollectionsOfLongMsgItems == null)
                    {
                        TCollectionsOfLongMsgItems = new List<List<MsgModel>>();
                    }

                    List<MsgModel> TLongMsgItems = null;
                    // Each new part joins the first group whose first part has the same
                    // TotalMsgCount, LongMsgFlag and PhoneNumber and whose parts span no more than
                    // the timeout. Otherwise the part starts a new group. Only the spread already
                    // inside the group is checked; the new part's own SendTime is not compared.
                    for (int i = 0; i < TMsg.Count; i++)
                    {
                        if (TCollectionsOfLongMsgItems.Count > 0)
                        {
                            int NewMsgIsAdded = -1;

                            //为每一条新短信匹配“长短信队列”
                            for (int j = 0; j < TCollectionsOfLongMsgItems.Count; j++)
                            {
                                double maximumTimeSpan = 0;

                                //获取此“长短信队列”内短信的最大时间跨度（以便从大量的“长短信队列”中尽快匹配正确的“长短信队列”）
                                if (TCollectionsOfLongMsgItems[j] != null && TCollectionsOfLongMsgItems[j].Count > 0)
                                {
                                    // Comparing every pair of parts in group j gives its widest
                                    // SendTime gap in seconds. Parts sent at 0, 40 and 90 seconds
                                    // give 90, which passes a two-minute limit of 120.
                                    for (int TempIndex1 = 0; TempIndex1 < TCollectionsOfLongMsgItems[j].Count; TempIndex1++)
                                    {
                                        foreach (MsgModel tempModel in TCollectionsOfLongMsgItems[j])
                                        {
                                            TimeSpan ts = TCollectionsOfLongMsgItems[j][TempIndex1].SendTime - tempModel.SendTime;

                                            if (Math.Abs(ts.TotalSeconds) > maximumTimeSpan)
                                            {
                                                maximumTimeSpan = Math.Abs(ts.TotalSeconds);
                                            }
                                        }
                                    }
                                }

                                //如果“长短信队列”内短信的最大时间跨度<=设置的最大等待时间，且短信总数和识别序号匹配
                                if (TCollectionsOfLongMsgItems[j] != null && TCollectionsOfLongMsgItems[j].Count > 0
                                    && TCollectionsOfLongMsgItems[j][0].TotalMsgCount == TMsg[i].TotalMsgCount
                                    && TCollectionsOfLongMsgItems[j][0].LongMsgFlag == TMsg[i].LongMsgFlag
                                    && maximumTimeSpan <= _longMsgTimeOutMinutes * 60
                                    && TCollectionsOfLongMsgItems[j][0].PhoneNumber == TMsg[i].PhoneNumber)
                                {
                                    /*
                                     *可能存在问题：
                                     *用于标识长短信的长度只有8bit（范围从0~255），相同标识的长短信在较长时间内重复出现虽然是小概率事件，
                                     *但仍可能出现两条或多条短信标识混淆的情况。
                                     *解决方案：
                                     *设置短信的最长等待时间（默认为2分钟），超过这个时间则放弃等待，按超时处理
                                     */
                                    NewMsgIsAdded = j;
                                    break;
                                }
                            }

                            // -1 means no group matched.
                            if (NewMsgIsAdded > -1)
                            {
                                TCollectionsOfLongMsgItems[NewMsgIsAdded].Add(TMsg[i]);
                            }
                            else
                            {
                                TLongMsgItems = new List<MsgModel>();
                                TLongMsgItems.Add(TMsg[i]);
                                TCollectionsOfLongMsgItems.Add(TLongMsgItems);
                            }
                        }
                        else
                        {
                            // This is the first part seen, or every earlier group was removed, so
                            // a new group starts.
                            TLongMsgItems = new List<MsgModel>();
                            TLongMsgItems.Add(TMsg[i]);
                            TCollectionsOfLongMsgItems.Add(TLongMsgItems);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// 将拆分好的有序的组短信合成一条完整的短信（包括多组）
        /// </summary>
        /// <param name="TMsg"></param>
        /// <returns></returns>
        private MsgModel CombineLongMsg(List<MsgModel> TMsg)
        {
            // Sorts the group in place by part number and joins the contents in that order. The
            // metadata comes from the lowest-numbered part, and the result is marked as a
            // single-part message: index 0, flag 0, part 1 of 1. A missing part is simply absent
            // from the text, and a duplicate appears twice.
            TMsg.Sort(delegate(MsgModel x, MsgModel y) { return x.Current.CompareTo(y.Current); });
            MsgModel TResultMsg = new MsgModel();
            TResultMsg.Index = 0;
            TResultMsg.LongMsgFlag = 0;
            TResultMsg.Current = 1;
            TResultMsg.TotalMsgCount = 1;
            TResultMsg.MsgContent = string.Empty;
            TResultMsg.PhoneNumber = TMsg[0].PhoneNumber;
            TResultMsg.SendTime = TMsg[0].SendTime;
            TResultMsg.ServiceCenterAddress = TMsg[0].ServiceCenterAddress;
            TResultMsg.IMSI = TMsg[0].IMSI;
            for (int i = 0; i < TMsg.Count; i++)
            {
                TResultMsg.MsgContent = TResultMsg.MsgContent + TMsg[i].MsgContent;
            }
            return TResultMsg;
        }

        /// <summary>
        /// Adds the new parts to the pending groups, joins each finished group into one message and
        /// drops those groups, keeping unfinished ones for later calls. A group that already
        /// reaches its TotalMsgCount, such as a single-part message, is finished in the same call.
        /// Returns null rather than an empty list when no group finished.
        /// </summary>
        public List<MsgModel> AnalyzeAllLongMsg(List<MsgModel> TNewMsg)
        {
            lock (syncObj)
            {
                DismantleLongMsgItems(TNewMsg);

                List<MsgModel> membermodelist = new List<MsgModel>();
                if (TCollectionsOfLongMsgItems != null && TCollectionsOfLongMsgItems.Count > 0)
                {
                    List<List<MsgModel>> tempMsgList = new List<List<MsgModel>>();
                    bool isAnalyzing = false;
                    for (int i = 0; i < TCollectionsOfLongMsgItems.Count; i++)
                    {
                        if (IsLongMsgReceivedCompleted(TCollectionsOfLongMsgItems[i]))
                        {
                            membermodelist.Add(CombineLongMsg(TCollectionsOfLongMsgItems[i]));
                            tempMsgList.Add(TCollectionsOfLongMsgItems[i]);
                            isAnalyzing = true;
                        }
                    }

                    if (isAnalyzing)
                    {
                        List<List<MsgModel>> TCollectionsOfLongMsgItemsNew = new List<List<MsgModel>>();
                        if (tempMsgList != null && tempMsgList.Count > 0)
                        {
                            foreach (List<MsgModel> msgEveryList in TCollectionsOfLongMsgItems)
                            {
                                // Contains compares list references, so only the groups just
                                // joined are dropped.
                                if (!tempMsgList.Contains(msgEveryList))
                                {
                                    TCollectionsOfLongMsgItemsNew.Add(msgEveryList);
                                }
                            }
                        }
                        TCollectionsOfLongMsgItems = TCollectionsOfLongMsgItemsNew;
                    }
                }

                if (membermodelist == null || membermodelist.Count < 1)
                {
                    return null;
                }

                return membermodelist;
            }
        }

        /// <summary>
        /// 执行空中充值单条AT指令
        /// </summary>
        /// <param name="atCom"></param>
        /// <returns></returns> 
        public bool ExcuteAirRechargeATSingle(string atCom, string succeedString)
        {
            // succeedString is matched against the upper-cased reply, so it must be given in upper
            // case to match. The method returns true or throws, and never returns false.
            lock (syncObj)
            {
                string result = string.Empty;
                try
                {
                    result = this.SendAT(atCom);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("执行空中充值单条AT指令出错！发送的AT指令：{0}", atCom), ex);
                }

                if (!string.IsNullOrEmpty(result) && result.Trim().ToUpper().Contains(succeedString))
                {
                    return true;
                }
                else
                {
                   throw new Exception(string.Format("执行空中充值单条AT指令出错失败！发送的AT指令：{0}串口返回的数据：{1}", atCom, result));
                }
            }
        }

        /// <summary>
        /// 执行空中充值双条指令
        /// </summary>
        /// <param name="atCom1">第1条指令</param>
        /// <param name="atCom2">第2条指令</param>
        /// <returns></returns>
        public bool ExcuteAirRechargeATDouble(string atCom1, string atCom2,string succeedString)
        {
            lock (syncObj)
            {
                // The first command is written directly and must be answered by the ">" prompt.
                // The second goes through SendAT and ends with Ctrl-Z (character 26), the same
                // two-step input that SendMsg uses with AT+CMGS.
                atCom1 += "\r";
                atCom2 += (char)26;
                string result = string.Empty;
                try
                {
                    //禁用事件 订阅数据
                    this._com.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                    this._com.DiscardInBuffer();
                    this._com.Write(atCom1);
                    // ReadTo blocks until ">" arrives or the read timeout passes. The handler is
                    // rehooked just before SendAT, which then unhooks and rehooks it again itself.
                    this._com.ReadTo(">");
                    this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                    result = this.SendAT(atCom2);
                }
                catch (Exception ex)
                {
                    this._com.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPortDataReceived); // 先移除再挂上，保证只挂一次
                    this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                    throw new Exception(string.Format("执行空中充值双条指令时，读到符号\">\"后输入字符出错！发送的AT指令：第1条({0})，第2条({1})；串口返回的数据：{2}。", atCom1,atCom2,result), ex);
                }

                if (!string.IsNullOrEmpty(result) && result.Trim().ToUpper().Contains(succeedString))
                {
                    return true;
                }
                else
                {
                    throw new Exception(string.Format("执行空中充值双条指令时，读到符号\">\"后输入字符出错！发送的AT指令：第1条({0})，第2条({1})；串口返回的数据：{2}", atCom1, atCom2, result));
                }
            }
        }

        /// <summary>
        /// Reopens the port from scratch, closing it first if it is open, and sets up the modem in
        /// the standard way: echo off, numeric error codes, PDU mode, SIM storage for reading,
        /// writing and receiving, and new-message notices that report the storage index as +CMTI.
        /// It then reads the IMSI and IMEI, whose failures propagate, and the CCID, whose failure
        /// is ignored.
        /// </summary>
        public void Open()
        {
            lock (syncObj)
            {
                if (this._com.IsOpen) this.Close();

                try
                {
                    this._com.Open();
                }
                catch (Exception ex)
                {
                    this.Close();
                    throw new Exception(string.Format("打开串口出错！(串口号：{0}，波特率：{1})",  this._com.PortName,  this._com.BaudRate), ex);
                }

                if (this._com.IsOpen)
                {
                    // These are written 50 ms apart and no reply is read. The replies arrive after
                    // the handler is rehooked, and SerialPortDataReceived logs them without
                    // acting, since they match none of its branches.
                    string[] atCom = { "ATE0\r", "AT+CMEE=1\r", "AT+CMGF=0\r", "AT+CPMS=\"SM\",\"SM\",\"SM\"\r", "AT+CNMI=2,1\r" };
                    int index = 0;
                    try
                    {
                        //禁用事件 订阅数据
                        this._com.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                        this._com.DiscardInBuffer();

                        for (int i = 0; i < atCom.Length; i++)
                        {
                            this._com.Write(atCom[i]);
                            System.Threading.Thread.Sleep(50);
                            // index counts the commands already written, so the error message can
                            // list those as sent and the rest as pending. A failure on the third
                            // write gives index 2.
                            index += 1;
                        }
                    }
                    catch(Exception ex)
                    {
                        this.Close();
                        string result1 = string.Empty;
                        for (int i = 0; i < index; i++)
                        {
                            result1 += atCom[i];
                        }
                        string result2 = string.Empty;
                        for (int i = index; i < atCom.Length; i++)
                        {
                            result2 += atCom[i];
                        }
                        throw new Exception(string.Format("初始化短信收发器出错！已成功发送的AT指令：{0}待发送的AT指令：{1}", result1, result2),ex);
                    }
                    finally
                    {
                        this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                    }

                    // Short pauses separate the identity queries. Each query goes through SendAT
                    // and takes syncObj again, which the reentrant lock allows.
                    System.Threading.Thread.Sleep(100);
                    this._iMSI = this.GetIMSI();
                    System.Threading.Thread.Sleep(100);
                    this._iMEI = this.GetIMEI();
                    System.Threading.Thread.Sleep(100);

                    try
                    {
                        this._cCID = this.GetCCID();
                        System.Threading.Thread.Sleep(100);
                    }
                    catch
                    { }
                }
            }
        }


        /// <summary>
        /// Closes the port only if it is open, so a second call does nothing. Close errors are
        /// wrapped.
        /// </summary>
        public void Close()
        {
            lock (syncObj)
            {
                try
                {
                    if (this._com.IsOpen)
                    {
                        this._com.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("关闭串口出错！", ex);
                }
            }
        }

        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <returns></returns>
        public string GetMachineCode()
        {

            lock (syncObj)
            {
                string result = string.Empty;

                string AT = "AT+CGMI";
                try
                {
                    result = this.SendAT(AT);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("获取机器码出错！发送的AT指令：{0}", AT), ex);
                }
                // The three characters that start four from the end must contain OK, and then the
                // last five characters are cut. Example: "\r\nMAKER\r\n\r\nOK\r\n" has 15
                // characters; Substring(11,3) is "OK\r", and the first 10 characters trim to
                // "MAKER".
                if (!string.IsNullOrEmpty(result) && result.Length > 5 && result.Substring(result.Length - 4, 3).Trim().ToUpper().Contains("OK"))
                {
                    result = result.Substring(0, result.Length - 5).Trim().Replace("\r", "").Replace("\n", "");

                }
                else
                {
                    throw new Exception(string.Format("获取机器码失败！发送的AT指令：{0}串口返回的数据：{1}", AT, result));
                }
                
                return result;
            }
        }

        /// <summary>
        /// 获取短信中心号码
        /// </summary>
        /// <returns></returns>
        public string GetMsgCenterNo()
        {
            lock (syncObj)
            {
                string result = string.Empty;

                string AT = "AT+CSCA?";
                // A number set through SetMsgCenterNo takes priority. Otherwise the modem is asked
                // on every call, and its answer is not stored.
                if ((_msgCenter == null) || (_msgCenter.Length == 0))
                {
                    try
                    {
                        result = this.SendAT(AT);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("获取短信中心号码出错！发送的AT指令：{0}串口返回的数据：{1}", AT, result), ex);
                    }
                    if (result.Substring(result.Length - 4, 3).Trim().ToUpper().Contains("OK"))
                    {
                        // The number is the text inside the first pair of quotes: +CSCA:
                        // "+123",145 gives +123.
                        result = result.Split('"')[1].Trim().Replace("\r", "").Replace("\n", "");
                        return result;
                    }
                    else
                    {
                        throw new Exception(string.Format("获取短信中心号码失败！发送的AT指令：{0}串口返回的数据：{1}", AT, result));
                    }
                }
                else
                {
                    return _msgCenter;
                }
            }
        }

        /// <summary>
        /// 获取GSM Modem短信收发器的信号质量：信号强度与误码率
        /// </summary>
        /// <returns></returns>
        public void GetSignalIntensity(out int signalIntensity,out int bitErrorRate)
        {
            lock (syncObj)
            {
                string result = string.Empty;

                string AT = "AT+CSQ";
                try
                {
                    result = this.SendAT(AT);
                    if (string.IsNullOrEmpty(result) || !result.Trim().ToUpper().Contains("OK"))
                    {
                        throw new Exception(string.Format("获取短信收发器信号质量失败！发送的AT指令：{0}串口返回的数据：{1}", AT, result));
                    }

                    // The value from Comm.GetValue is split on commas: the first field is the
                    // signal level and the second the bit error rate, so "21,99" gives 21 and 99.
                    // Any failure here, including the one thrown just above, is wrapped once more
                    // by the catch.
                    string[] strResult = Comm.GetValue(result, Regex.Escape("+CSQ:"), Regex.Escape("\r")).Split(',');
                    signalIntensity = Convert.ToInt32(strResult[0].Trim());
                    bitErrorRate = Convert.ToInt32(strResult[1].Trim());
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("获取短信收发器信号质量出错！发送的AT指令：{0}串口返回的数据：{1}", AT, result), ex);
                }
            }
        }

        /// <summary>
        /// 测试GSM MODEM 短信收发器是否在线正常工作
        /// </summary>
        /// <returns></returns>
        public bool GetActiveState()
        {
            lock (syncObj)
            {
                string AT = "AT";
                string result = string.Empty;
                try
                {
                    result = this.SendAT(AT);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("测试短信收发器是否在线时出错！发送的AT指令：{0}", AT), ex);
                }
                // SendAT returns only when a line contains OK or ERROR, so false here means the
                // modem answered ERROR. A silent modem throws through the timeout instead.
                if (result.Trim().ToUpper().Contains("OK"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 获取IMSI号
        /// </summary>
        /// <returns></returns>
        public string GetIMSI()
        {
            lock (syncObj)
            {
                string AT = "AT+CIMI";
                string result = string.Empty;
                try
                {
                    result = this.SendAT(AT);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("获取IMSI号失败！发送的AT指令：{0}", AT), ex);
                }
                if (result.Trim().ToUpper().Contains("OK"))
                {
                    // The number is the reply minus OK and line breaks. It is upper-cased but not
                    // trimmed, so any spaces from the reply are kept.
                    return result.ToUpper().Replace("OK", "").Replace("\r", "").Replace("\n", "");
                }
                else
                {
                    throw new Exception("获取IMSI号失败！");
                }
            }
        }

        /// <summary>
        /// 获取IMEI号
        /// </summary>
        /// <returns></returns>
        public string GetIMEI()
        {
            lock (syncObj)
            {
                string AT = "AT+CGSN";
                string result = string.Empty;
                try
                {
                    result = this.SendAT(AT);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("获取IMEI号失败！发送的AT指令：{0}", AT), ex);
                }
                if (result.Trim().ToUpper().Contains("OK"))
                {
                    return result.ToUpper().Replace("OK", "").Replace("\r", "").Replace("\n", "");
                }
                else
                {
                    throw new Exception("获取IMEI号失败！");
                }
            }
        }

        public string GetCCID()
        {
            lock (syncObj)
            {
                string AT = "AT+CCID";
                string result = string.Empty;
                try
                {
                    result = this.SendAT(AT);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("获取CCID号失败！发送的AT指令：{0}", AT), ex);
                }
                if (result.Trim().ToUpper().Contains("OK"))
                {
                    result = result.Trim().ToUpper().Replace("OK", "").Replace("\r", "").Replace("\n", "");
                    // When the value carries a "+CCID:" prefix and quotes, both are removed, so
                    // +CCID: "123" gives 123.
                    if (result.StartsWith("+CCID:"))
                    {
                        result = result.Replace("+CCID:", "").Trim();
                        result = result.Replace("\"", "");
                    }
                    return result;
                }
                else
                {
                    throw new Exception("获取CCID号失败！");
                }
            }
        }

        /// <summary>
        /// 设置短信中心号码
        /// </summary>
        /// <param name="msgCenterNo">短信中心号码</param>
        public void SetMsgCenterNo(string msgCenterNo)
        {
            // Only stored here. SendMsg uses it as the service center address, GetMsgCenterNo
            // returns it, and ReadMsgByIndex passes it to PDUDecode.
            _msgCenter = msgCenterNo;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public void SendMsg(string phone, string msg)
        {
            // Encodes msg for phone into one or more PDUs and sends each one with the two-step
            // AT+CMGS exchange. Parts go out in order, so a failure on one part throws after the
            // earlier parts were already sent. When the encoder returns null or an empty list,
            // nothing is sent and no error is raised.
            lock (syncObj)
            {
                if (!IsOpen)
                {
                    throw new Exception(string.Format("“{0}”未连接！", this.ComPort));
                }

                pe.ServiceCenterAddress = _msgCenter;
                string result = string.Empty;

                List<CodedMessage> pduList = pe.PDUEncode(phone, msg);
                if (pduList != null && pduList.Count > 0)
                {
                    for (int i = 0; i < pduList.Count; i++)
                    {
                        // In PDU mode AT+CMGS takes the part's length rather than a phone number.
                        // The modem answers with a ">" prompt before the PDU may be written.
                        string atCom1 = "AT+CMGS=" + pduList[i].Length.ToString() + "\r";
                        // Ctrl-Z (character 26) ends the PDU input, and SendAT then adds a
                        // carriage return.
                        string atCom2 = pduList[i].PduCode + (char)26;
                        try
                        {
                            //禁用事件 订阅数据
                            this._com.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                            this._com.DiscardInBuffer();


                            this._com.Write(atCom1);
                            this._com.ReadTo(">");
                            this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                            result = this.SendAT(atCom2);
                        }
                        catch (Exception ex)
                        {
                            this._com.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPortDataReceived); // 先移除再挂上：失败在 SendAT 之前时重新挂上，之后时也只挂一次
                            this._com.DataReceived += new SerialDataReceivedEventHandler(this.SerialPortDataReceived);
                            throw new Exception(string.Format("发送短信出错！发送的AT指令：第1条({0})，第2条({1})；串口返回的数据：{2}", atCom1, atCom2, result), ex);
                        }
                        // A part counts as sent only when a +CMGS line, which carries the message
                        // reference, comes back. OK alone is not enough.
                        if (!result.ToUpper().Contains("+CMGS"))
                        {
                            throw new Exception(string.Format("发送短信失败(第{0}/{1}条)！发送的AT指令：第1条：{2}，第2条：{3}串口返回的数据：{4}", (i + 1), pduList.Count, atCom1, atCom2, result));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 读取新接收到的短信
        /// </summary>
        /// <returns></returns>
        public MsgModel ReadNewMsg()
        {
            lock (syncObj)
            {
                // Returns null when no notice is queued. The index is removed before the read, so
                // a failed read is not tried again.
                bool hasIndex = false;
                int newIndex = 0;
                lock (_newMsgIndexQueue)
                {
                    if(_newMsgIndexQueue != null && _newMsgIndexQueue.Count > 0)
                    {
                        newIndex = _newMsgIndexQueue.Dequeue();
                        hasIndex = true;
                    }
                }
                if (hasIndex)
                {
                    return ReadMsgByIndex(newIndex);
                }

                return null;
            }
        }

        /// <summary>
        /// 按索引号读取短信
        /// </summary>
        /// <param name="index">索引号</param>
        /// <returns></returns>
        public MsgModel ReadMsgByIndex(int index)
        {
            lock (syncObj)
            {
                string result = string.Empty;
                string AT = "AT+CMGR=" + index.ToString();
                try
                {
                    result = this.SendAT(AT);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("按索引号读取短信出错！发送的AT指令：{0}串口返回的数据：{1}", AT, result), ex);
                }

                if (result.Trim().ToUpper().Contains("ERROR"))
                {
                    throw new Exception(string.Format("按索引号读取短信失败！发送的AT指令：{0}串口返回的数据：{1}", AT, result));
                }

                // The reply is split at carriage returns: temp[1] is the +CMGR header line and
                // temp[2] the PDU line. A shorter reply makes the indexing throw, which the catch
                // turns into a null result.
                string[] temp = result.Split('\r');
                MsgModel tMsg = null;
                try
                {
                    //判断第一个参数是不是短信中心号码
                    Regex regExpr = new Regex(@".*:.*:.*",RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // A header with at least two colons selects the decoder overload that also
                    // takes _msgCenter and the header. Otherwise only the PDU is decoded. "+CMGR:
                    // 0,,25" has one colon and takes the second path.
                    if (regExpr.Matches(temp[1]).Count > 0)
                    {
                        tMsg = pe.PDUDecode(index.ToString(), _msgCenter, temp[1].Replace("\n", ""), temp[2].Replace("\n", ""), _isAddPrefixOfMsgContent);
                    }
                    else
                    {
                        tMsg = pe.PDUDecode(index.ToString(), temp[2].Replace("\n", ""), _isAddPrefixOfMsgContent);
                    }
                }
                catch
                {
                    tMsg = null;
                }
                finally
                {
                    // A message that cannot be decoded is always deleted from the modem. A decoded
                    // one is deleted only when auto-delete is on. An error from the delete leaves
                    // this method instead of the result.
                    if (tMsg == null)
                    {
                        DeleteMsgByIndex(Convert.ToInt32(index));
                    }
                    else
                    {
                        if (IsAutoDelMsg)
                        {
                            DeleteMsgByIndex(index);
                        }
                    }
                }

                return tMsg;
            }
        }

        /// <summary>
        /// 按类型读取短信（文本模式）
        /// </summary>
        /// <param name="msgType">短信类别有四种
        ///     REC UNREAD（已经收到 还没有读取）
        ///     REC READ（已经收到 已经读取）
        ///     STO UNSENT（存储在ME/TA中） 未发送已经存储；
        ///     STO (存储在MT中) 发送已经存储</param>
        /// <returns></returns>
        public List<MsgModel> ReadAllMsgByTextMode(string msgType)
        {
            lock (syncObj)
            {
                // Open has set PDU mode and the reply goes through the PDU parser, so the type is
                // sent as its PDU-mode number: the four types above and "ALL" are 0 to 4. An
                // unknown type is sent as -1, which the modem refuses.
                string atCom = string.Format("AT+CMGL={0}", Array.IndexOf(new[] { "REC UNREAD", "REC READ", "STO UNSENT", "STO SENT", "ALL" }, msgType.Trim('"')));
                return ReadAllMsgByAtCom(atCom);
            }
        }

        /// <summary>
        /// 按类型读取短信（PDU模式）
        /// </summary>
        /// <param name="msgType">短信类型：0-REC UNREAD;1-REC READ;2-STO UNSENT;3-STO SENT;4-ALL</param>
        /// <returns></returns>
        public List<MsgModel> ReadAllMsgByPduMode(uint msgType)
        {
            lock (syncObj)
            {
                string atCom = string.Format("AT+CMGL={0}", msgType);
                return ReadAllMsgByAtCom(atCom);
            }
        }

        /// <summary>
        /// 按类型读取短信（文本模式/PDU模式）
        /// </summary>
        /// <param name="atCom"></param>
        /// <returns></returns>
        private List<MsgModel> ReadAllMsgByAtCom(string atCom)
        {
            string result = string.Empty;
            List<MsgModel> tMsgList = new List<MsgModel>();

            // SendAT already waits for OK or ERROR, and an ERROR reply throws, so the loop body
            // normally runs once.
            while (!result.Trim().ToUpper().Contains("OK") && !result.Trim().ToUpper().Contains("ERROR"))
            {
                    try
                    {
                        result = this.SendAT(atCom);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(string.Format("按类型读取短信出错！发送的AT指令：{0}串口返回的数据：{1}", atCom, result), ex);
                    }
                    if (result.Trim().ToUpper().Contains("ERROR"))
                    {
                        throw new Exception(string.Format("按类型读取短信出错！发送的AT指令：{0}串口返回的数据：{1}", atCom, result));
                    }

                    // For a reply such as "\r+CMGL: 3,1,,25\rPDU\r\rOK\r", splitting on "\r+CMGL:"
                    // yields an empty leading piece and " 3,1,,25\rPDU\r\rOK\r". Empty pieces are
                    // skipped below.
                    string[] arrTemp = Regex.Split(result, Regex.Escape("\r+CMGL:"), RegexOptions.IgnoreCase);
                    for (int i = 0; arrTemp != null && arrTemp.Length > 1 && i < arrTemp.Length; i++)
                    {
                        // A piece with no comma cannot start with an entry header. It is joined
                        // back onto the piece before it, which undoes a split on a "\r+CMGL:"
                        // sequence found inside an entry.
                        if (i + 1 < arrTemp.Length && arrTemp[i + 1].IndexOf(',') < 0 && !string.IsNullOrEmpty(arrTemp[i]))
                        {
                            arrTemp[i] = arrTemp[i] + arrTemp[i + 1];
                            arrTemp[i + 1] = null;
                        }
                    }

                    for (int j = 0; arrTemp != null && arrTemp.Length > 0 && j < arrTemp.Length; j++)
                    {
                        if (!string.IsNullOrEmpty(arrTemp[j]) && arrTemp[j] != "\rOK\r")
                        {
                            // Continuing the example, the entry becomes "\r+CMGL:3,1,,25\rPDU"
                            // once the trailing OK, line feeds and spaces are removed. Splitting
                            // at carriage returns puts the header in tempOut[1] and the PDU in
                            // tempOut[2], and the index flag is "3".
                            string[] tempOut = ("\r+CMGL: " + arrTemp[j].Replace("\r\rOK\r", "").Replace("\n", "").Replace(" ", "")).Split('\r');
                            string flag = string.Empty;
                            if (!tempOut[1].Trim().ToUpper().Contains("OK"))
                            {
                                flag = tempOut[1].Split(',')[0].Replace("+CMGL:", "").Trim();

                            }
                            if (!string.IsNullOrEmpty(flag) && !string.IsNullOrEmpty(tempOut[2]))
                            {
                                MsgModel tMsg = null;
                                try
                                {
                                    tMsg = pe.PDUDecode(flag, tempOut[2].Replace("\n", ""), _isAddPrefixOfMsgContent);
                                    
                                }
                                catch
                                {
                                    tMsg = null;
                                }
                                finally
                                {
                                    // Same rule as ReadMsgByIndex: entries that cannot be decoded
                                    // are deleted and not returned, and decoded ones are returned
                                    // and deleted only when auto-delete is on.
                                    if (tMsg == null)
                                    {
                                        DeleteMsgByIndex(Convert.ToInt32(flag));
                                    }
                                    else
                                    {
                                        tMsgList.Add(tMsg);
                                        if (IsAutoDelMsg)
                                        {
                                            DeleteMsgByIndex(Convert.ToInt32(flag));
                                        }
                                    }
                                }
                            }
                        }
                    }
            }

            return tMsgList;
        }


        /// <summary>
        /// Writes one message as a one-item XML list in the folder. hardDiskMsgPoolPath is joined
        /// by plain concatenation, so it needs a trailing separator. A null message, or one without
        /// a phone number, writes nothing and raises no error. The content's control characters are
        /// escaped first, and the message's IMSI is overwritten with this modem's.
        /// </summary>
        public void SaveMsgToXmlFile(string hardDiskMsgPoolPath, MsgModel msg)
        {
            try
            {
                if (msg != null && !string.IsNullOrEmpty(msg.PhoneNumber))
                {
                    BindingList<MsgModel> ListOfMsgModel = new BindingList<MsgModel>();
                    if (msg != null && !string.IsNullOrEmpty(msg.PhoneNumber))
                    {
                        msg.IMSI = IMSI;
                        msg.MsgContent = ReplaceLowOrderASCIICharacters(msg.MsgContent);
                        ListOfMsgModel.Add(msg);
                        // The name carries SendTime to the second plus a new GUID, so messages
                        // sent in the same second still get separate files.
                        string tempFileName = string.Format("Msg_{0:yyyyMMddHHmmss}_{1}.xml", msg.SendTime, System.Guid.NewGuid());

                        if (ListOfMsgModel != null && ListOfMsgModel.Count > 0
                            && ListOfMsgModel[0] != null
                            && !string.IsNullOrEmpty(ListOfMsgModel[0].PhoneNumber))
                        {
                            XmlHelper.Serialize<MsgModel>(hardDiskMsgPoolPath + tempFileName, ListOfMsgModel);
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                throw new Exception("将短信保存为Xml文档出错！", ex);
            }
        }

        /// <summary>
        /// Takes the first XML file listed for the folder, waits until it is free, deserializes it
        /// and returns its first message with control characters restored. The file is then deleted
        /// in the finally block whether or not reading succeeded, after any read-only attribute is
        /// cleared. Returns null when the folder holds no XML file.
        /// </summary>
        public MsgModel ReadMsgFromXmlFile(string hardDiskMsgPoolPath)
        {
            string tempFileFullName = string.Empty;
            try
            {
                List<string> tempFileNameList = FileOperate.GetFileNames(hardDiskMsgPoolPath, "xml");
                if (tempFileNameList != null && tempFileNameList.Count > 0)
                {
                    tempFileFullName = System.IO.Path.Combine(hardDiskMsgPoolPath, tempFileNameList[0]);
                   
                    // Polls every millisecond, with no upper limit, until FileOperate.IsFileInUse
                    // reports the file free.
                    while (FileOperate.IsFileInUse(tempFileFullName))
                    {
                        System.Threading.Thread.Sleep(1);
                    }

                    BindingList<MsgModel> ListOfMsgModel;
                    XmlHelper.DeSerialize<MsgModel>(tempFileFullName, out ListOfMsgModel);
                    MsgModel msg = ListOfMsgModel[0];
                    if (msg != null && !string.IsNullOrEmpty(msg.PhoneNumber))
                    {
                        msg.IMSI = IMSI;
                        msg.MsgContent = GetLowOrderASCIICharacters(msg.MsgContent);
                        return msg;
                    }
                    else
                    {
                        // A message without a phone number also gives null. The callers' read
                        // loops stop on null, even if other files remain.
                        return null;
                    }
                }
                else
                {
                    tempFileFullName = string.Empty;
                    return null;
                }
            }

            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (!string.IsNullOrEmpty(tempFileFullName))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(tempFileFullName);
                    if (fi.Attributes.ToString().ToLower().IndexOf("readonly") > -1)
                    {
                        fi.Attributes = System.IO.FileAttributes.Normal;
                    }
                    System.IO.File.Delete(tempFileFullName);
                    
                }
            }
        }

        /// <summary>
        /// Moves every message stored on the modem into the disk pools. With long-message joining
        /// on, parts flagged IsLongMsg go to the long pool and the rest to the normal pool; with it
        /// off, all go to the normal pool. Messages stay on the modem unless auto-delete is on or
        /// they fail to decode. When the port is closed, nothing happens.
        /// </summary>
        public void GetAllMsgFromGsmModem(string HardDiskMsgPoolPath, string HardDiskLongMsgPoolPath)
        {
            try
            {
                if (IsOpen)
                {
                    List<MsgModel> ListOfMsgModelInUnReadFromATCommand = ReadAllMsgByPduMode(Convert.ToUInt32(GsmModemMsgType.SM_All));
                    System.Threading.Thread.Sleep(100);

                    if (ListOfMsgModelInUnReadFromATCommand != null && ListOfMsgModelInUnReadFromATCommand.Count > 0)
                    {
                        foreach (MsgModel msg in ListOfMsgModelInUnReadFromATCommand)
                        {
                            if (msg != null && !string.IsNullOrEmpty(msg.PhoneNumber))
                            {
                                msg.IMSI = IMSI;
                                if (_isAutoCombineLongMsg)
                                {
                                    SaveMsgToXmlFile(msg.IsLongMsg ? HardDiskLongMsgPoolPath : HardDiskMsgPoolPath, msg);
                                }
                                else
                                {
                                    SaveMsgToXmlFile(HardDiskMsgPoolPath, msg);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("从短信收发器中批量读取所有短信出错！",ex);
            }
        }

        /// <summary>
        /// Empties the long pool file by file, then hands all the parts to AnalyzeAllLongMsg.
        /// Returns the joined messages, or null when no group is finished; unfinished parts stay in
        /// memory for the next call.
        /// </summary>
        public List<MsgModel> GetLongMsgFromHardDisk(string hardDiskLongMsgPoolPath)
        {
            lock (syncObj)
            {
                List<MsgModel> tempLongMsgModelList = new List<MsgModel>();
                bool hasLongMsgForProcess = true;

                try
                {
                    while (hasLongMsgForProcess)
                    {
                        MsgModel longMsg = ReadMsgFromXmlFile(hardDiskLongMsgPoolPath);

                        if (longMsg != null && !string.IsNullOrEmpty(longMsg.PhoneNumber))
                        {
                            longMsg.IMSI = IMSI;
                            tempLongMsgModelList.Add(longMsg);
                        }
                        else
                        {
                            hasLongMsgForProcess = false;
                        }
                    }

                    return AnalyzeAllLongMsg(tempLongMsgModelList);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Empties the normal pool file by file until ReadMsgFromXmlFile returns null. Returns an
        /// empty list, not null, when nothing was read.
        /// </summary>
        public List<MsgModel> GetMsgFromHardDisk(string hardDiskMsgPoolPath)
        {
            lock (syncObj)
            {
                List<MsgModel> tempMsgModelList = new List<MsgModel>();
                bool hasMsgForProcess = true;

                try
                {
                    while (hasMsgForProcess)
                    {
                        MsgModel longMsg = ReadMsgFromXmlFile(hardDiskMsgPoolPath);

                        if (longMsg != null && !string.IsNullOrEmpty(longMsg.PhoneNumber))
                        {
                            longMsg.IMSI = IMSI;
                            tempMsgModelList.Add(longMsg);
                        }
                        else
                        {
                            hasMsgForProcess = false;
                        }

                    }

                    return tempMsgModelList;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Rewrites control characters 0 to 8, 11, 12 and 14 to 31, and the space (32), as
        /// hexadecimal character references, leaving tab, line feed and carriage return alone.
        /// Character 1 becomes "&amp;#x1;" and a space becomes "&amp;#x20;".
        /// GetLowOrderASCIICharacters undoes exactly these ranges.
        /// </summary>
        public static string ReplaceLowOrderASCIICharacters(string input)
        {
            StringBuilder newStr = new StringBuilder();
            foreach (char ch in input)
            {
                int charVal = (int)ch;
                if (
                    (charVal >= 0 && charVal <= 8) ||
                    (charVal >= 11 && charVal <= 12) ||
                    (charVal >= 14 && charVal <= 32))
                {
                    newStr.AppendFormat("&#x{0:X};", charVal);
                }
                else
                {
                    newStr.Append(ch);
                }
            }

            return newStr.ToString();
        }

        /// <summary>
        /// Undoes ReplaceLowOrderASCIICharacters: each "&amp;#x" with a ";" inside the next six
        /// characters and a hex value in the escaped ranges is turned back into its character.
        /// References outside those ranges, such as "&amp;#x41;", and malformed ones are copied
        /// unchanged. Null or empty input returns an empty string.
        /// </summary>
        public static string GetLowOrderASCIICharacters(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            int preIndex = 0;
            int nextIndex = -1;

            int strLength = input.Length;
            // The shortest reference, "&#x1;", has five characters, so shorter input cannot hold
            // one.
            if (strLength <= 4)
            {
                return input;
            }

            StringBuilder newStr = new StringBuilder();
            // Trace for "a&#x20;b": the reference is found at 1, ';' is at 6, hex "20" is 32, so
            // the segment "a&#x20;" becomes "a b". preIndex moves to 7, and the remaining "b" is
            // appended after the loop.
            while ((nextIndex = input.IndexOf("&#x", preIndex)) >= 0)
            {
                bool isLowASCII = false;

                string hexStr = string.Empty;
                string lowASCII = string.Empty;
                // The window is 6 characters, the length of "&#x1F;", cut short at the end of the
                // input. With no ';' inside it, the window is copied unchanged and the scan moves
                // past it.
                int tempLen = strLength - nextIndex < 6 ? strLength - nextIndex : 6;
                int fIndex = input.IndexOf(";", nextIndex, tempLen);
                if (fIndex >= 0)
                {
                    hexStr = input.Substring(nextIndex, fIndex - nextIndex + 1);
                    short charHex;
                    if (short.TryParse(hexStr.Substring(3, fIndex - nextIndex - 3), System.Globalization.NumberStyles.AllowHexSpecifier,null, out charHex))
                    {
                        if (
                            (charHex >= 0 && charHex <= 8) ||
                            (charHex >= 11 && charHex <= 12) ||
                            (charHex >= 14 && charHex <= 32))
                        {
                            isLowASCII = true;
                            lowASCII = Convert.ToChar(charHex).ToString();
                        }
                    }

                    nextIndex = fIndex + 1;
                }
                else
                {
                    nextIndex = nextIndex + tempLen;
                }

                string tempTargetStr = input.Substring(preIndex, nextIndex - preIndex);
                if (isLowASCII)
                {
                    // Replace turns the reference into its character within the segment that runs
                    // from preIndex to the end of the reference.
                    newStr.Append(tempTargetStr.Replace(hexStr, lowASCII));
                }
                else
                {
                    newStr.Append(tempTargetStr);
                }

                preIndex = nextIndex;
            }

            newStr.Append(input.Substring(preIndex));
            return newStr.ToString();
        }

        /// <summary>
        /// 根据索引，删除信箱内的短信
        /// </summary>
        /// <param name="index"></param>
        public void DeleteMsgByIndex(int index)
        {
            lock (syncObj)
            {
                // Deletes the message at one storage index. Any reply without OK throws.
                string atCom = "AT+CMGD=" + index.ToString();
                string result = string.Empty;
                try
                {
                    result = this.SendAT(atCom);
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("按索引号删除短信出错！发送的AT指令：{0}串口返回的数据：{1}", atCom, result), ex);
                }
                if (result.Trim().ToUpper().Contains("OK"))
                {
                    return;
                }
                else
                {
                    throw new Exception(string.Format("按索引号删除短信失败！发送的AT指令：{0}串口返回的数据：{1}", atCom, result));
                }
            }
        }

        /// <summary>
        /// 删除信箱内所有短信
        /// </summary>
        /// <returns></returns>
        public bool DeleteAllMsg()
        {
            lock (syncObj)
            {
                // In standard AT+CMGD syntax the flag 4 deletes every message in the current
                // storage, and the index 1 is ignored. Send errors are not wrapped here, and a
                // reply without OK throws, so the method never returns false.
                string atCom = "AT+CMGD=1,4";
                string result = string.Empty;
                result = this.SendAT(atCom);
                if (result.Trim().ToUpper().Contains("OK"))
                {
                    return true;
                }
                else
                {
                        throw new Exception(string.Format("删除所有短信失败！发送的AT指令：{0}串口返回的数据：{1}", atCom, result));
                }
            }
        }
    }
}
