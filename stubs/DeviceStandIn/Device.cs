// Stand-in that plays the PLCs, OPC and DDE servers (for the HslCommunication stand-in and the OPC stand-ins).
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using HslCommunication.Core.Net;
using HslCommunication.ModBus;

namespace DeviceStandIn
{
    /// <summary>
    /// A device holding address -> bytes (unknown addresses read as zeros, writes are kept).
    /// TCP port: a connection whose first byte is 'R', 'W' or 'B' speaks the line protocol
    /// ("R addr n" -> "OK hex", "W addr hex" -> "OK", "B prefix" -> "OK names...", "ERR text"; '\n' ends a line);
    /// any other connection speaks Modbus to the Modbus data store: ASCII when it starts with ':',
    /// otherwise Modbus TCP (MBAP), or RTU frames when ModbusRtuOverTcp. UDP port: one line per datagram.
    /// ServeSerial answers Modbus RTU / ASCII on a serial port (e.g. one end of a socat pty pair).
    /// </summary>
    public class Device
    {
        readonly ConcurrentDictionary<string, byte[]> store = new(StringComparer.Ordinal);
        readonly List<IDisposable> open = new();
        public ModbusTcpServer Modbus { get; } = new ModbusTcpServer();
        public bool ModbusRtuOverTcp { get; set; }

        /// <summary>Starts listening (0 = any free port) and returns the bound ports.</summary>
        public (int Tcp, int Udp) Start(int tcpPort, int udpPort)
        {
            var tcp = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            tcp.Bind(new IPEndPoint(IPAddress.Loopback, tcpPort));
            tcp.Listen(16);
            var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            lock (open) { open.Add(tcp); open.Add(udp); }
            new Thread(() => AcceptLoop(tcp)) { IsBackground = true }.Start();
            new Thread(() => UdpLoop(udp)) { IsBackground = true }.Start();
            return (((IPEndPoint)tcp.LocalEndPoint).Port, ((IPEndPoint)udp.Client.LocalEndPoint).Port);
        }

        public void Stop()
        {
            lock (open) { foreach (var d in open) d.Dispose(); open.Clear(); }
        }

        /// <summary>Answers Modbus RTU / ASCII requests on a serial port ("/dev/pts/3-9600-8-N-1") until Stop.</summary>
        public void ServeSerial(string portSetting)
        {
            var port = new System.IO.Ports.SerialPort();
            var parts = portSetting.Split('-');
            port.PortName = parts.Length >= 5 ? string.Join("-", parts[..^4]) : portSetting;
            if (parts.Length >= 5) port.BaudRate = int.Parse(parts[^4]);
            port.Open();
            lock (open) open.Add(port);
            new Thread(() => Modbus.Serve(port.BaseStream, false)) { IsBackground = true }.Start();
        }

        /// <summary>One line-protocol request to its answer (without the line end).</summary>
        public string Handle(string line)
        {
            line = line.TrimEnd('\r', '\n');
            var rest = line.Length > 1 ? line.Substring(2) : "";
            int last = rest.LastIndexOf(' ');
            switch (line.Length > 0 ? line[0] : ' ')
            {
                case 'R' when last > 0 && int.TryParse(rest[(last + 1)..], out var length) && length >= 0 && length <= 65536:
                    var value = store.TryGetValue(rest[..last], out var stored) ? stored : Array.Empty<byte>();
                    var answer = new byte[length];
                    Array.Copy(value, answer, Math.Min(length, value.Length));
                    return "OK " + Convert.ToHexString(answer);
                case 'W' when last > 0:
                    try { store[rest[..last]] = Convert.FromHexString(rest[(last + 1)..]); return "OK"; }
                    catch (FormatException) { return "ERR bad hex"; }
                case 'B':
                    return ("OK " + string.Join(" ", store.Keys.Where(k => k.StartsWith(rest, StringComparison.Ordinal)).Order())).TrimEnd();
                default:
                    return "ERR bad request: " + line;
            }
        }

        void AcceptLoop(Socket listener)
        {
            while (true)
            {
                Socket client;
                try { client = listener.Accept(); } catch (Exception) { return; }
                lock (open) open.Add(client);
                new Thread(() => { using (client) Serve(client); }) { IsBackground = true }.Start();
            }
        }

        void Serve(Socket client)
        {
            var stream = new NetworkStream(client);
            try
            {
                int first = stream.ReadByte();
                if (first is 'R' or 'W' or 'B')
                {
                    var line = new List<byte> { (byte)first };
                    for (int b; (b = stream.ReadByte()) >= 0;)
                    {
                        if (b != '\n') { line.Add((byte)b); continue; }
                        stream.Write(Encoding.UTF8.GetBytes(Handle(Encoding.UTF8.GetString(line.ToArray())) + "\n"));
                        line.Clear();
                    }
                }
                else if (first >= 0) Modbus.Serve(stream, first != ':' && !ModbusRtuOverTcp, new PipeSession(client), first);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException) { }
        }

        void UdpLoop(UdpClient udp)
        {
            while (true)
            {
                try
                {
                    IPEndPoint from = null;
                    var data = udp.Receive(ref from);
                    var reply = Encoding.UTF8.GetBytes(Handle(Encoding.UTF8.GetString(data)) + "\n");
                    udp.Send(reply, reply.Length, from);
                }
                catch (SocketException ex) when (ex.SocketErrorCode == SocketError.ConnectionReset) { }
                catch (Exception) { return; }
            }
        }
    }
}
