// 替身：供试用与测试的 GSM 短信猫（stand-in GSM modem for tries and tests），在串口上应答 AT 指令
using System.IO.Ports;
using System.Text;

namespace ModemStandIn
{
    public class Modem
    {
        public string IMSI = "460001234567890", IMEI = "861234567890123", CCID = "89860012345678901234", SmsCentre = "+8613800100500";
        /// <summary>收到的 SMS-SUBMIT PDU（十六进制），也追加到 SentFile</summary>
        public readonly List<string> Sent = new List<string>();
        public string SentFile;
        /// <summary>SIM 卡内的短信：序号 → (状态 0未读/1已读, SMS-DELIVER PDU)</summary>
        public readonly SortedDictionary<int, (int Stat, string Pdu)> Stored = new SortedDictionary<int, (int, string)>();
        /// <summary>播报过的 TTS 文本；被叫是否接听</summary>
        public readonly List<string> Spoken = new List<string>();
        public bool Answer = true;
        public bool CmgsPrompt = true;
        private SerialPort _port;
        private string _callee;
        private int _polls;
        private volatile bool _stopped;

        public void Run(string portName)
        {
            _port = new SerialPort(portName, 115200, Parity.None, 8, StopBits.One);
            _port.Open();
            StringBuilder line = new StringBuilder();
            int pduLength = -1;
            try
            {
                while (true)
                {
                    // Input is never echoed back, and ATE0 is only acknowledged, whereas a real
                    // modem echoes commands by default until it gets ATE0.
                    int c = _port.ReadByte();
                    if (pduLength >= 0 && (c == 26 || c == 27))
                    {
                        // Ctrl-Z 结束 PDU，ESC 取消；长度须等于 PDU 去掉短信中心部分的字节数
                        string pdu = line.ToString().Trim();
                        line.Clear();
                        int scaOctets = pdu.Length >= 2 ? Convert.ToInt32(pdu.Substring(0, 2), 16) : 0;
                        if (c == 27) Reply("");
                        else if (pdu.Length / 2 - scaOctets - 1 != pduLength) Reply("+CMS ERROR: 304", false);
                        else
                        {
                            lock (Sent) Sent.Add(pdu);
                            if (SentFile != null) File.AppendAllText(SentFile, pdu + Environment.NewLine);
                            Console.WriteLine("SMS PDU " + pdu);
                            Reply("+CMGS: " + Sent.Count);
                        }
                        pduLength = -1;
                    }
                    else if (c == '\r' || c == '\n')
                    {
                        if (pduLength >= 0 || line.Length == 0) continue;
                        string cmd = line.ToString().Trim();
                        line.Clear();
                        if (cmd.StartsWith("AT+CMGS=", StringComparison.OrdinalIgnoreCase) && CmgsPrompt)
                        {
                            pduLength = int.Parse(cmd.Substring(8));
                            Write("\r\n> ");
                        }
                        else Handle(cmd);
                    }
                    else line.Append((char)c);
                }
            }
            catch (Exception ex)
            {
                if (!_stopped) Console.WriteLine(ex.Message);
            }
        }

        public bool IsOpen => _port != null && _port.IsOpen;

        public void Stop()
        {
            _stopped = true;
            lock (this) _port?.Close();
        }

        /// <summary>收下一条短信（SMS-DELIVER PDU），存入空闲序号并发出 +CMTI 通知</summary>
        public int Deliver(string pdu)
        {
            int index;
            lock (Stored)
            {
                index = 1;
                while (Stored.ContainsKey(index)) index++;
                Stored[index] = (0, pdu);
            }
            Write("\r\n+CMTI: \"SM\"," + index + "\r\n");
            return index;
        }

        private void Handle(string cmd)
        {
            string up = cmd.ToUpperInvariant();
            Console.WriteLine("AT> " + cmd);
            // The arguments of AT+CMEE, AT+CMGF, AT+CPMS and AT+CNMI are ignored and answered with
            // a bare OK, so AT+CMGF=1 never switches to text mode and AT+CPMS gives no +CPMS
            // storage counts, unlike a real modem.
            if (up == "AT" || up == "ATE0" || up.StartsWith("AT+CMEE=") || up.StartsWith("AT+CMGF=") || up.StartsWith("AT+CPMS=") || up.StartsWith("AT+CNMI=")) Reply("");
            else if (up == "AT+CIMI") Reply(IMSI);
            else if (up == "AT+CGSN") Reply(IMEI);
            else if (up == "AT+CCID") Reply("+CCID: \"" + CCID + "\"");
            else if (up == "AT+CGMI") Reply("StandIn");
            else if (up == "AT+CSCA?") Reply("+CSCA: \"" + SmsCentre + "\",145");
            else if (up == "AT+CSQ") Reply("+CSQ: 21,99");
            else if (up.StartsWith("AT+CMGR="))
            {
                lock (Stored)
                {
                    if (!Stored.TryGetValue(int.Parse(up.Substring(8)), out var m)) { Reply("+CMS ERROR: 321", false); return; }
                    Stored[int.Parse(up.Substring(8))] = (1, m.Pdu);
                    Reply(string.Format("+CMGR: {0},,{1}\r\n{2}", m.Stat, Tpdu(m.Pdu), m.Pdu));
                }
            }
            else if (up.StartsWith("AT+CMGL="))
            {
                int stat = int.Parse(up.Substring(8));
                StringBuilder sb = new StringBuilder();
                lock (Stored)
                {
                    foreach (var kv in Stored.Where(kv => stat == 4 || kv.Value.Stat == stat).ToList())
                    {
                        sb.AppendFormat("+CMGL: {0},{1},,{2}\r\n{3}\r\n", kv.Key, kv.Value.Stat, Tpdu(kv.Value.Pdu), kv.Value.Pdu);
                        Stored[kv.Key] = (1, kv.Value.Pdu);
                    }
                }
                Reply(sb.ToString().TrimEnd());
            }
            else if (up.StartsWith("AT+CMGD="))
            {
                string[] a = up.Substring(8).Split(',');
                bool ok;
                lock (Stored)
                {
                    ok = a.Length > 1 && a[1] == "4";
                    if (ok) Stored.Clear();
                    else ok = Stored.Remove(int.Parse(a[0]));
                }
                if (ok) Reply(""); else Reply("+CMS ERROR: 321", false);
            }
            else if (up.StartsWith("ATD") && up.EndsWith(";"))
            {
                _callee = cmd.Substring(3, cmd.Length - 4);
                // No call is placed: AT+CLCC reports the callee as alerting (3) on its first poll
                // and, when Answer is set, as active (0) from the second poll on, rather than
                // following a network.
                _polls = 0;
                Reply("");
            }
            else if (up == "AT+CLCC")
            {
                // 先振铃（3），接听后为通话中（0）
                Reply(_callee == null ? "" : string.Format("+CLCC: 1,0,{0},0,0,\"{1}\",129", Answer && ++_polls > 1 ? 0 : 3, _callee));
            }
            else if (up.StartsWith("AT+QWTTS=") && _callee != null)
            {
                string[] a = cmd.Split(new[] { ',' }, 4);
                string text = a[3].Trim('"');
                lock (Spoken) Spoken.Add(a[2] == "1" ? Encoding.BigEndianUnicode.GetString(Convert.FromHexString(text)) : text);
                Reply("");
                Task.Delay(300).ContinueWith(t => Write("\r\n+QWTTS: 0\r\n"));
            }
            else if (up == "ATH")
            {
                _callee = null;
                Reply("");
            }
            else Reply("", false);
        }

        // 存储的 PDU 的 TPDU 字节数（去掉短信中心部分）
        private static int Tpdu(string pdu) => pdu.Length / 2 - Convert.ToInt32(pdu.Substring(0, 2), 16) - 1;

        private void Reply(string info, bool ok = true)
        {
            Write((info.Length > 0 ? "\r\n" + info + "\r\n" : "") + (ok ? "\r\nOK\r\n" : info.Length > 0 ? "" : "\r\nERROR\r\n"));
        }

        private void Write(string text)
        {
            lock (this) if (_port.IsOpen) _port.Write(text);
        }
    }
}
