// Stand-in for HslCommunication: the pipe base (type of CommunicationPipe) and its TCP, UDP and serial pipes.
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;

namespace HslCommunication.Core.Pipe
{
    /// <summary>A byte channel with a receive timeout; received bytes are buffered so frames can be read in parts.</summary>
    public abstract class PipeBase
    {
        readonly List<byte> pending = new List<byte>();
        public int ReceiveTimeOut { get; set; } = 5000;
        /// <summary>Milliseconds to wait between sending a request and reading its answer.</summary>
        public int SleepTime { get; set; }
        public bool IsPersistentConnection { get; set; } = true;
        public abstract bool IsOpen { get; }
        public abstract OperateResult Open();
        public virtual void Close() => pending.Clear();
        protected abstract void WriteAll(byte[] data);
        /// <summary>Reads what is there within timeout ms; 0 means the peer closed.</summary>
        protected abstract int ReadSome(byte[] buffer, int timeout);

        public OperateResult Send(byte[] data)
        {
            try { pending.Clear(); WriteAll(data); if (SleepTime > 0) Thread.Sleep(SleepTime); return OperateResult.Ok(); }
            catch (Exception ex) { return new OperateResult(ex.Message); }
        }

        /// <summary>Exactly count bytes, or a failure on timeout.</summary>
        public OperateResult<byte[]> Receive(int count) => ReceiveWhile(() => pending.Count >= count ? count : -1);

        /// <summary>Bytes up to and including the terminator.</summary>
        public OperateResult<byte[]> ReceiveUntil(byte terminator) => ReceiveWhile(() => { int i = pending.IndexOf(terminator); return i < 0 ? -1 : i + 1; });

        OperateResult<byte[]> ReceiveWhile(Func<int> ready)
        {
            var watch = Stopwatch.StartNew();
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int n = ready();
                    if (n >= 0)
                    {
                        var result = pending.GetRange(0, n).ToArray();
                        pending.RemoveRange(0, n);
                        return OperateResult.Ok(result);
                    }
                    int left = ReceiveTimeOut - (int)watch.ElapsedMilliseconds;
                    if (left <= 0) return new OperateResult<byte[]>("Receive timeout");
                    int got = ReadSome(buffer, left);
                    if (got <= 0) return new OperateResult<byte[]>("Connection closed by peer");
                    pending.AddRange(buffer.Take(got));
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is TimeoutException || ex is IOException || ex is ObjectDisposedException || ex is InvalidOperationException)
            {
                return new OperateResult<byte[]>(ex is SocketException se && se.SocketErrorCode == SocketError.TimedOut ? "Receive timeout" : ex.Message);
            }
        }
    }

    public class PipeTcpNet : PipeBase
    {
        Socket socket;
        public PipeTcpNet(string ipAddress, int port) { IpAddress = ipAddress; Port = port; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public int ConnectTimeOut { get; set; } = 10000;
        /// <summary>Keep-alive time in ms; -1 leaves keep-alive off.</summary>
        public int SocketKeepAliveTime { get; set; } = -1;
        public override bool IsOpen => socket?.Connected == true;

        public override OperateResult Open()
        {
            Close();
            var s = new Socket(SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            try
            {
                using var cts = new CancellationTokenSource(ConnectTimeOut);
                s.ConnectAsync(IpAddress, Port, cts.Token).AsTask().GetAwaiter().GetResult();
                if (SocketKeepAliveTime > 0)
                {
                    s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                    s.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Math.Max(1, SocketKeepAliveTime / 1000));
                }
                socket = s;
                return OperateResult.Ok();
            }
            catch (Exception ex)
            {
                s.Dispose();
                return new OperateResult(ex is OperationCanceledException ? $"Connect {IpAddress}:{Port} timeout" : ex.Message);
            }
        }

        public override void Close() { base.Close(); socket?.Dispose(); socket = null; }
        protected override void WriteAll(byte[] data) => socket.Send(data);
        protected override int ReadSome(byte[] buffer, int timeout) { socket.ReceiveTimeout = timeout; return socket.Receive(buffer); }
        public override string ToString() => $"PipeTcpNet[{IpAddress}:{Port}]";
    }

    /// <summary>UDP: each send is one datagram, each datagram received is appended to the buffer.</summary>
    public class PipeUdpNet : PipeBase
    {
        Socket socket;
        public PipeUdpNet(string ipAddress, int port) { IpAddress = ipAddress; Port = port; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
        public override bool IsOpen => socket != null;

        public override OperateResult Open()
        {
            Close();
            try
            {
                socket = new Socket(SocketType.Dgram, ProtocolType.Udp);
                socket.Connect(new IPEndPoint(IPAddress.Parse(IpAddress), Port));
                return OperateResult.Ok();
            }
            catch (Exception ex) { Close(); return new OperateResult(ex.Message); }
        }

        public override void Close() { base.Close(); socket?.Dispose(); socket = null; }
        protected override void WriteAll(byte[] data) => socket.Send(data);
        protected override int ReadSome(byte[] buffer, int timeout) { socket.ReceiveTimeout = timeout; return socket.Receive(buffer); }
        public override string ToString() => $"PipeUdpNet[{IpAddress}:{Port}]";
    }

    public class PipeSerialPort : PipeBase
    {
        readonly SerialPort port = new SerialPort();
        bool dtrEnable, rtsEnable;
        /// <summary>Answers the setting it was given: asking an open pseudo-terminal for DTR/RTS throws.</summary>
        public bool DtrEnable { get => dtrEnable; set => port.DtrEnable = dtrEnable = value; }
        public bool RtsEnable { get => rtsEnable; set => port.RtsEnable = rtsEnable = value; }
        public override bool IsOpen => port.IsOpen;

        /// <summary>Settings as "COM5-9600-8-N-1" or "/dev/pts/3-9600-8-N-1": port name, baud rate, data bits, parity (N/O/E/M/S), stop bits.</summary>
        public void SerialPortInni(string portSetting)
        {
            var parts = portSetting.Split('-');
            int n = parts.Length;
            if (n < 5) { port.PortName = portSetting; return; }
            port.PortName = string.Join("-", parts.Take(n - 4));
            port.BaudRate = int.Parse(parts[n - 4]);
            port.DataBits = int.Parse(parts[n - 3]);
            port.Parity = parts[n - 2].ToUpperInvariant() switch { "O" => Parity.Odd, "E" => Parity.Even, "M" => Parity.Mark, "S" => Parity.Space, _ => Parity.None };
            port.StopBits = parts[n - 1] switch { "2" => StopBits.Two, "1.5" => StopBits.OnePointFive, _ => StopBits.One };
        }

        public override OperateResult Open()
        {
            try { if (!port.IsOpen) port.Open(); port.DiscardInBuffer(); return OperateResult.Ok(); }
            catch (Exception ex) { return new OperateResult(ex.Message); }
        }

        public override void Close() { base.Close(); try { port.Close(); } catch (IOException) { } }
        protected override void WriteAll(byte[] data) { port.DiscardInBuffer(); port.Write(data, 0, data.Length); }
        protected override int ReadSome(byte[] buffer, int timeout) { port.ReadTimeout = timeout; return port.Read(buffer, 0, buffer.Length); }
        public override string ToString() => $"PipeSerialPort[{port.PortName}]";
    }
}
