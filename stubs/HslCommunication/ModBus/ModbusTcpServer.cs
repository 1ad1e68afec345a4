// Stand-in for HslCommunication: a Modbus TCP server (slave) with its data store and write watches.
using System.Net;
using System.Net.Sockets;
using HslCommunication.Core;
using HslCommunication.Core.Net;

namespace HslCommunication.ModBus
{
    /// <summary>Watches one 0-based address of a ModbusTcpServer for writes by a master.</summary>
    public class ModbusMonitorAddressBase
    {
        public ushort ServerAddress { get; set; }
        public virtual void SetValue(bool value) { }
        public virtual void SetValue(byte[] value) { }
    }

    /// <summary>
    /// Modbus slave: coils, discrete inputs, input and holding registers of 65536 each. Masters read and
    /// write them over TCP (MBAP, or RTU / ASCII frames when UseModbusRtuOverTcp); the application writes
    /// them with Write ("x=1;" coils, "x=2;" discrete inputs, "x=4;" input registers, "x=3;" or none
    /// holding registers). Requests to another station get exception 0B (TCP) or no answer (RTU/ASCII).
    /// </summary>
    public class ModbusTcpServer
    {
        readonly bool[] coils = new bool[65536], inputs = new bool[65536];
        readonly byte[] holding = new byte[131072], inputRegisters = new byte[131072];
        readonly List<ModbusMonitorAddressBase> watch0X = new(), watch4X = new();
        readonly List<Socket> sessions = new();
        readonly ByteTransform transform = new ByteTransform();
        Socket listener;

        public byte Station { get; set; } = 1;
        public bool AddressStartWithZero { get; set; } = true;
        public DataFormat DataFormat { get => transform.DataFormat; set => transform.DataFormat = value; }
        public bool IsStringReverse { get => transform.IsStringReverseByteWord; set => transform.IsStringReverseByteWord = value; }
        /// <summary>When false, every write by a master is refused with exception 01.</summary>
        public bool EnableWrite { get; set; } = true;
        /// <summary>
        /// Stored but never read in this stub: a mask write (function code 0x16) is refused with
        /// exception 01 whatever this is set to, while the HslCommunication server uses this flag
        /// to decide whether it accepts that function code.
        /// </summary>
        public bool EnableWriteMaskCode { get; set; }
        public bool EnableIPv6 { get; set; }
        /// <summary>
        /// Stored but never read in this stub: one data store serves Station alone, and requests to
        /// other stations are not served. In HslCommunication, setting this gives each station its
        /// own separate data.
        /// </summary>
        public bool StationDataIsolation { get; set; }
        public bool UseModbusRtuOverTcp { get; set; }
        /// <summary>A connection silent this long is closed.</summary>
        public TimeSpan ActiveTimeSpan { get; set; } = TimeSpan.FromHours(24);
        /// <summary>The port listened on (the bound one when started on 0).</summary>
        public int Port { get; private set; }

        public event Action<object, PipeSession, byte[]> OnDataReceived;
        public event Action<object, byte[]> OnDataSend;

        public void AddSubcription_0X(ModbusMonitorAddressBase monitor) { lock (watch0X) watch0X.Add(monitor); }
        public void AddSubcription_4X(ModbusMonitorAddressBase monitor) { lock (watch4X) watch4X.Add(monitor); }

        public void ServerStart(int port)
        {
            ServerClose();
            var s = EnableIPv6 ? new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp) { DualMode = true } : new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Bind(new IPEndPoint(EnableIPv6 ? IPAddress.IPv6Any : IPAddress.Any, port));
            s.Listen(16);
            Port = ((IPEndPoint)s.LocalEndPoint).Port;
            listener = s;
            new Thread(() => AcceptLoop(s)) { IsBackground = true, Name = "ModbusTcpServer" }.Start();
        }

        public void ServerClose()
        {
            listener?.Dispose();
            listener = null;
            lock (sessions) { foreach (var c in sessions) c.Dispose(); sessions.Clear(); }
        }

        void AcceptLoop(Socket s)
        {
            while (true)
            {
                Socket client;
                try { client = s.Accept(); } catch (Exception) { return; }
                lock (sessions) sessions.Add(client);
                new Thread(() =>
                {
                    using (client)
                    {
                        client.ReceiveTimeout = (int)Math.Min(int.MaxValue, ActiveTimeSpan.TotalMilliseconds);
                        Serve(new NetworkStream(client), !UseModbusRtuOverTcp, new PipeSession(client));
                    }
                    lock (sessions) sessions.Remove(client);
                }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers Modbus requests on a stream until it ends: MBAP frames when <paramref name="mbap"/>,
        /// otherwise RTU frames, or ASCII lines when a frame starts with ':'. <paramref name="firstByte"/>
        /// is a byte already taken from the stream (-1 for none).
        /// </summary>
        public void Serve(Stream stream, bool mbap, PipeSession session = null, int firstByte = -1)
        {
            var reader = new FrameReader(stream, firstByte);
            try
            {
                while (true)
                {
                    byte[] frame, request;
                    Func<byte[], byte[]> pack;
                    if (mbap)
                    {
                        var head = reader.Read(6);
                        int length = head[4] << 8 | head[5];
                        if (length < 2 || length > 254) return;
                        frame = head.Concat(reader.Read(length)).ToArray();
                        request = frame[6..];
                        pack = answer => head[..4].Concat(new[] { (byte)(answer.Length >> 8), (byte)answer.Length }).Concat(answer).ToArray();
                    }
                    else if (reader.Peek() == ':')
                    {
                        frame = reader.ReadLine();
                        var ascii = ModbusInfo.FromAscii(frame);
                        if (!ascii.IsSuccess) continue;
                        request = ascii.Content;
                        pack = ModbusInfo.ToAscii;
                    }
                    else
                    {
                        var head = reader.Read(2);
                        int rest = head[1] is >= 1 and <= 6 ? 6 : head[1] is 15 or 16 ? -1 : 0;
                        if (rest < 0) { var part = reader.Read(5); head = head.Concat(part).ToArray(); rest = part[4] + 2; }
                        if (rest == 0) continue;
                        frame = head.Concat(reader.Read(rest)).ToArray();
                        if (!ModbusInfo.CheckCrc(frame)) continue;
                        request = frame[..^2];
                        pack = ModbusInfo.AddCrc;
                    }
                    OnDataReceived?.Invoke(this, session, frame);
                    byte[] reply;
                    if (request[0] == Station) reply = new[] { Station }.Concat(Process(request[1..])).ToArray();
                    else if (mbap) reply = new byte[] { request[0], (byte)(request[1] | 0x80), 0x0B };
                    else continue;
                    var bytes = pack(reply);
                    stream.Write(bytes);
                    OnDataSend?.Invoke(this, bytes);
                }
            }
            catch (Exception) { } // the connection ended or a handler failed: this session ends
        }

        /// <summary>Answers one request PDU with the response PDU (or an exception PDU).</summary>
        byte[] Process(byte[] pdu)
        {
            byte fc = pdu[0];
            byte[] Error(byte code) => new[] { (byte)(fc | 0x80), code };
            if (pdu.Length < 5 || fc is not (1 or 2 or 3 or 4 or 5 or 6 or 15 or 16)) return Error(1);
            int start = pdu[1] << 8 | pdu[2], value = pdu[3] << 8 | pdu[4];
            if (fc >= 5 && !EnableWrite) return Error(1);
            int count = fc is 5 or 6 ? 1 : value;
            int max = fc is 1 or 2 ? 2000 : fc == 15 ? 1968 : fc == 16 ? 123 : 125;
            if (count < 1 || count > max) return Error(3);
            if (start + count > 65536) return Error(2);
            if (fc is 15 or 16 && (pdu.Length < 6 || pdu[5] != (fc == 15 ? (count + 7) / 8 : count * 2) || pdu.Length < 6 + pdu[5])) return Error(3);
            if (fc == 5 && value != 0xFF00 && value != 0) return Error(3);

            var changedBits = new List<(int, bool)>();
            lock (coils)
            {
                switch (fc)
                {
                    case 1:
                    case 2:
                        var bits = fc == 1 ? coils : inputs;
                        var packed = new byte[(count + 7) / 8];
                        for (int i = 0; i < count; i++) if (bits[start + i]) packed[i / 8] |= (byte)(1 << (i % 8));
                        return new[] { fc, (byte)packed.Length }.Concat(packed).ToArray();
                    case 3:
                    case 4:
                        var area = fc == 3 ? holding : inputRegisters;
                        return new[] { fc, (byte)(count * 2) }.Concat(area.Skip(start * 2).Take(count * 2)).ToArray();
                    case 5:
                        coils[start] = value == 0xFF00;
                        changedBits.Add((start, coils[start]));
                        break;
                    case 15:
                        for (int i = 0; i < count; i++) changedBits.Add((start + i, coils[start + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0));
                        break;
                    default:
                        Array.Copy(pdu, fc == 6 ? 3 : 6, holding, start * 2, count * 2);
                        break;
                }
            }
            if (fc is 5 or 15)
            {
                foreach (var (address, on) in changedBits)
                    foreach (var m in Watchers(watch0X, address, 1)) Notify(() => m.SetValue(on));
            }
            else
            {
                var data = fc == 6 ? pdu[3..5] : pdu[6..(6 + count * 2)];
                foreach (var m in Watchers(watch4X, start, count)) Notify(() => m.SetValue(data[((m.ServerAddress - start) * 2)..]));
            }
            return pdu[..5];
        }

        /// <summary>A failing watcher must not stop the server.</summary>
        static void Notify(Action setValue) { try { setValue(); } catch (Exception) { } }

        static List<ModbusMonitorAddressBase> Watchers(List<ModbusMonitorAddressBase> list, int start, int count)
        {
            lock (list) return list.Where(m => m.ServerAddress >= start && m.ServerAddress < start + count).ToList();
        }

        OperateResult WriteArea(string address, bool bit, Func<ModbusAddress, OperateResult> write)
        {
            var a = ModbusAddress.Parse(address, AddressStartWithZero);
            if (!a.IsSuccess) return a;
            if (a.Content.Function >= 0 && !(bit ? a.Content.Function is 1 or 2 : a.Content.Function is 3 or 4)) return new OperateResult(StringResources.Language.NotSupportedFunction);
            lock (coils) return write(a.Content);
        }

        OperateResult WriteWords(string address, byte[] value) => WriteArea(address, false, a =>
        {
            if (a.Offset * 2 + value.Length > holding.Length) return new OperateResult("Address out of range");
            Array.Copy(value, 0, a.Function == 4 ? inputRegisters : holding, a.Offset * 2, value.Length);
            return OperateResult.Ok();
        });

        public OperateResult Write(string address, bool value) => WriteArea(address, true, a => { (a.Function == 2 ? inputs : coils)[a.Offset] = value; return OperateResult.Ok(); });
        public OperateResult Write(string address, short value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, ushort value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, int value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, uint value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, long value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, ulong value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, float value) => WriteWords(address, transform.TransByte(value));
        public OperateResult Write(string address, double value) => WriteWords(address, transform.TransByte(value));

        /// <summary>Reads whole frames from a stream, with one byte that may already have been taken.</summary>
        sealed class FrameReader
        {
            readonly Stream stream;
            int pushed;
            public FrameReader(Stream stream, int firstByte) { this.stream = stream; pushed = firstByte; }
            public int Peek() { if (pushed < 0) pushed = Next(); return pushed; }
            int Next() { int b = stream.ReadByte(); if (b < 0) throw new EndOfStreamException(); return b; }
            public byte[] Read(int n)
            {
                var b = new byte[n];
                int i = 0;
                if (n > 0 && pushed >= 0) { b[i++] = (byte)pushed; pushed = -1; }
                stream.ReadExactly(b, i, n - i);
                return b;
            }
            public byte[] ReadLine()
            {
                var line = new List<byte>();
                while (line.Count < 600) { var b = Read(1)[0]; line.Add(b); if (b == '\n') break; }
                return line.ToArray();
            }
        }
    }
}
