    /*
     * Scans serial ports for a responding device, and also defines types for SMS messages, modem
     * kinds and a serial-port abstraction. PortManager takes the port names from
     * SerialPort.GetPortNames and opens them one at a time. A three-second timer closes the open
     * port and moves on to the next name unless DataReceived keeps restarting the timer. When
     * every name has been tried, the list is rebuilt and the cycle starts again. MsgModel splits a
     * six-hex-digit head string into total, current and flag values for multipart messages.
     */
    namespace DotNet.GsmModem
    {
        using System.IO.Ports;
        using System.Timers;
        using System.Collections.Generic;
        using System;
        using System.Xml.Serialization;
        using System.Threading;
        public class PortManager
        {
            #region Properties
            /// <summary>
            /// ConnectToPort assigns a new filtered list through this setter instead of removing
            /// items from the existing one.
            /// </summary>
            private List<string> PortsNotAttempted
            {
                get { return _portsNotAttempted; }
                set { _portsNotAttempted = value; }
            }
            #endregion
            #region Private variables
            private List<string> _portsNotAttempted;
            private SerialPort _port = new SerialPort();
            /// <summary>
            /// Elapsed runs TimeOut on a thread-pool thread, so port switching after the first call
            /// happens off the caller's thread.
            /// </summary>
            private System.Timers.Timer _timeOut;
            #endregion
            #region Constructor
            public PortManager()
            {
                _timeOut = new System.Timers.Timer(3000);// 每隔3秒进行一次更换端口的尝试
                _timeOut.Elapsed += TimeOut;
                // The port name is replaced in ConnectToPort before Open is called. The 19200
                // baud, 8 data bits, no parity and one stop bit settings apply to every port
                // tried.
                _port = new SerialPort("InitialPortName", 19200, Parity.None, 8, StopBits.One);
                _port.DataReceived += DataReceived;
                string[] ports = SerialPort.GetPortNames();
                List<string> portList = new List<string>();
                for (int idx = 0; idx < ports.Length; idx++)
                {
                    portList.Add(ports[idx]);
                }
                _portsNotAttempted = portList;
            }
            #endregion
            #region Public members
            /// <summary>
            /// Takes the first untried name and opens it, then starts the timer. If opening fails,
            /// it closes the port and recurses to the next name. With names COM1 and COM2, a
            /// failure on COM1 recurses to COM2. If COM2 opens but sends nothing for 3 seconds,
            /// TimeOut closes it and this method finds the list empty.
            /// </summary>
            public void ConnectToPort()
            {
                if (PortsNotAttempted.Count > 0)
                {
                    string port = PortsNotAttempted[0];
                    #region Remove current port from untestedPorts
                    // Every entry equal to the chosen name is dropped, so duplicate names are
                    // removed together.
                    List<string> updatedUntestedPorts = new List<string>();
                    for (int idx = 0; idx < PortsNotAttempted.Count; idx++)
                    {
                        if (PortsNotAttempted[idx] != port)
                        {
                            updatedUntestedPorts.Add(PortsNotAttempted[idx]);
                        }
                    }
                    PortsNotAttempted = updatedUntestedPorts;
                    #endregion
                    try
                    {
                        _port.PortName = port;
                        _port.Open();
                        // Clearing both buffers means bytes left over from before the open are
                        // discarded.
                        _port.DiscardInBuffer();
                        _port.DiscardOutBuffer();
                        _timeOut.Start();
                    }
                    catch
                    {
                        if (_port != null) _port.Close();
                        // Each call shrinks the list, so the recursion depth is at most the number
                        // of remaining names. Once the list is empty, control falls to the refresh
                        // branch.
                        ConnectToPort();//如果此端口连接失败则尝试连接下一个端口
                    }
                }
                else
                {
                    #region Refresh untestedPorts and start over
                    List<string> portList = new List<string>();
                    string[] ports = SerialPort.GetPortNames();
                    for (int idx = 0; idx < ports.Length; idx++)
                    {
                        portList.Add(ports[idx]);
                    }
                    PortsNotAttempted = portList;
                    #endregion
                    // No port is open at this point. When the timer elapses, TimeOut calls this
                    // method again with the refreshed list. If no ports exist at all, that empty
                    // retry repeats every three seconds.
                    _timeOut.Start();
                }
            }
            #endregion
            #region Private members
            private void DataReceived(object sender, SerialDataReceivedEventArgs e)
            {
                // Stopping and starting restarts the three-second countdown. The port therefore
                // stays open as long as data keeps arriving within each interval.
                _timeOut.Stop();
                _timeOut.Start();
            }
            private void TimeOut(object sender, ElapsedEventArgs e)
            {
                _port.Close();
                ConnectToPort();
            }
            #endregion
        }
        public class SerialPortDataTransferEventArgs : EventArgs
        {
            /// <summary>
            /// The value is set once in the constructor and cannot be changed afterwards.
            /// </summary>
            public readonly string Text;
            public SerialPortDataTransferEventArgs(string text)
            {
                this.Text = text;
            }
        }
        [Serializable]
        public class MsgModel
        {
            public MsgModel() { }
            /// <summary>
            /// The default head "010100" gives TotalMsgCount 1, Current 1 and LongMsgFlag 0, so
            /// IsLongMsg is false and no prefix is added.
            /// </summary>
            public MsgModel(string serviceCenterAddress, string sendTime, string phoneNumber, string msgContent, string index, bool isAddPrefixOfMsgContent, string imsi)
                : this("010100", serviceCenterAddress, sendTime, phoneNumber, msgContent, index, isAddPrefixOfMsgContent, imsi) { }
            /// <summary>
            /// The head is read as three hex pairs: characters 0–1 are the total, 2–3 the current
            /// part and 4–5 the flag. For "030200" with the prefix option set, "text" becomes
            /// "[2/3]text". A head shorter than six characters makes Substring throw, and bad time
            /// or index strings make Parse or ToInt16 throw.
            /// </summary>
            public MsgModel(string head, string serviceCenterAddress, string sendTime, string phoneNumber,
                string msgContent, string index, bool isAddPrefixOfMsgContent, string imsi)
            {
                this.ServiceCenterAddress = serviceCenterAddress;
                this.SendTime = DateTime.Parse(sendTime);
                this.PhoneNumber = phoneNumber;
                this.Index = Convert.ToInt16(index);
                this.LongMsgFlag = Convert.ToInt16(head.Substring(4, 2), 16);
                this.Current = Convert.ToInt16(head.Substring(2, 2), 16);
                this.TotalMsgCount = Convert.ToInt16(head.Substring(0, 2), 16);
                this.IMSI = imsi;
                this.MsgContent = msgContent;
                if (isAddPrefixOfMsgContent && IsLongMsg)
                {
                    this.MsgContent = string.Format("[{0}/{1}]{2}", Current, TotalMsgCount, MsgContent);
                }
            }
            [System.ComponentModel.DisplayName("SendTime")]
            public DateTime SendTime { get; set; }
            [System.ComponentModel.DisplayName("ServiceCenterAddress")]
            public string ServiceCenterAddress { get; set; }
            [System.ComponentModel.DisplayName("PhoneNumber")]
            public string PhoneNumber { get; set; }
            [System.ComponentModel.DisplayName("MsgContent")]
            public string MsgContent { get; set; }
            [System.ComponentModel.DisplayName("IsLongMsg")]
            public bool IsLongMsg { get { return TotalMsgCount > 1; } }
            [System.ComponentModel.DisplayName("LongMsgFlag")]
            public short LongMsgFlag { get; set; }
            [System.ComponentModel.DisplayName("TotalMsgCount")]
            public short TotalMsgCount { get; set; }
            [System.ComponentModel.DisplayName("Index")]
            public short Index { get; set; }
            [System.ComponentModel.DisplayName("Current")]
            public short Current { get; set; }
            [System.ComponentModel.DisplayName("IMSI")]
            public string IMSI { get; set; }
            /// <summary>
            /// Neither constructor sets IMEI or CCID; they only get values through their setters.
            /// </summary>
            [System.ComponentModel.DisplayName("IMEI")]
            public string IMEI { get; set; }
            [System.ComponentModel.DisplayName("CCID")]
            public string CCID { get; set; }
        }
        public enum GsmModemType
        {
            SIEMENS,
            WAVECOM,
            CINTERION,
            OTHER
        }
        /// <summary>
        /// Covers serial-port settings, reads, writes and the DataReceived event, so any class that
        /// implements it can be used wherever this interface is expected.
        /// </summary>
        public interface ICom
        {
            int BaudRate { get; set; }
            int DataBits { get; set; }
            bool DtrEnable { get; set; }
            Handshake Handshake { get; set; }
            bool IsOpen { get; }
            Parity Parity { get; set; }
            string PortName { get; set; }
            int ReadTimeout { get; set; }
            int WriteTimeout { get; set; }
            bool RtsEnable { get; set; }
            int BytesToRead { get; }
            StopBits StopBits { get; set; }
            event SerialDataReceivedEventHandler DataReceived;
            void Open();
            void Close();
            void DiscardInBuffer();
            int ReadByte();
            int ReadChar();
            String ReadExisting();
            string ReadLine();
            string ReadTo(string value);
            void Write(string text);
            void WriteLine(string text);
            int Read(byte[] buffer, int offset, int count);
            int Read(byte[] data);
        }
    }
