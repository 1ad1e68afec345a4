// Stand-in for HslCommunication: Modbus masters over TCP (MBAP), RTU and ASCII, on serial ports or TCP.
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;

namespace HslCommunication.ModBus
{
    /// <summary>
    /// Modbus master: function codes 1/2 (coils/discrete inputs), 3/4 (holding/input registers),
    /// 5/6 (single coil/register), 15/16 (multiple). Addresses "[s=station;][x=function;]offset[.bit]":
    /// words default to holding registers, bits to coils; "x=3;100.4" reads bit 4 of a register.
    /// Subclasses frame the PDU.
    /// </summary>
    public abstract class ModbusDeviceBase : DeviceCommunication
    {
        Func<string, byte, OperateResult<string>> addressMapping;
        public byte Station { get; set; } = 1;
        public bool AddressStartWithZero { get; set; } = true;
        /// <summary>A write to this station (0..247) is sent without waiting for an answer; -1 for none.</summary>
        public int BroadcastStation { get; set; } = -1;
        public DataFormat DataFormat { get => ByteTransform.DataFormat; set => ByteTransform.DataFormat = value; }
        public bool IsStringReverse { get => ByteTransform.IsStringReverseByteWord; set => ByteTransform.IsStringReverseByteWord = value; }

        public void RegisteredAddressMapping(Func<string, byte, OperateResult<string>> mapping) => addressMapping = mapping;

        /// <summary>Sends station + PDU and returns the answer's station + PDU (null content for a broadcast).</summary>
        protected abstract OperateResult<byte[]> Transact(byte[] request, bool broadcast);

        OperateResult<ModbusAddress> Parse(string address, byte function)
        {
            var mapped = addressMapping?.Invoke(address, function);
            return mapped?.IsSuccess == true ? ModbusAddress.Parse(mapped.Content, true) : ModbusAddress.Parse(address, AddressStartWithZero);
        }

        OperateResult<byte[]> Request(ModbusAddress a, params byte[] pdu)
        {
            byte station = a.Station >= 0 ? (byte)a.Station : Station;
            bool broadcast = station == BroadcastStation && pdu[0] is 5 or 6 or 15 or 16;
            var answer = Transact(new[] { station }.Concat(pdu).ToArray(), broadcast);
            if (!answer.IsSuccess || broadcast) return answer;
            var r = answer.Content;
            if (r.Length >= 3 && r[1] == (pdu[0] | 0x80)) return new OperateResult<byte[]>(ModbusInfo.ExceptionText(r[2])) { ErrorCode = r[2] };
            if (r.Length < 2 || r[1] != pdu[0]) return new OperateResult<byte[]>("Answer does not match the request");
            if (pdu[0] > 4) return OperateResult.Ok(Array.Empty<byte>());
            if (r.Length < 3 || r.Length != r[2] + 3) return new OperateResult<byte[]>("Answer length error");
            return OperateResult.Ok(r[3..]);
        }

        static byte[] Pdu(byte function, ushort offset, ushort value, byte[] data = null)
        {
            var pdu = new List<byte> { function, (byte)(offset >> 8), (byte)offset, (byte)(value >> 8), (byte)value };
            if (data != null) { pdu.Add((byte)data.Length); pdu.AddRange(data); }
            return pdu.ToArray();
        }

        /// <summary>Reads <paramref name="length"/> registers (x=4: input registers, otherwise holding).</summary>
        public override OperateResult<byte[]> Read(string address, ushort length)
        {
            var a = Parse(address, 3);
            if (!a.IsSuccess) return OperateResult.Fail<byte[]>(a);
            byte fc = a.Content.Function == 4 ? (byte)4 : (byte)3;
            var r = Request(a.Content, Pdu(fc, a.Content.Offset, length));
            if (r.IsSuccess && r.Content.Length != length * 2) return new OperateResult<byte[]>("Answer length error");
            return r;
        }

        /// <summary>Writes registers: one with FC6, more with FC16 (x=16 forces FC16).</summary>
        public override OperateResult Write(string address, byte[] value)
        {
            var a = Parse(address, 16);
            if (!a.IsSuccess) return a;
            if (value.Length == 0 || value.Length % 2 != 0) return new OperateResult("Register data must be whole words");
            if (a.Content.Function is 1 or 2 or 4) return new OperateResult(StringResources.Language.NotSupportedFunction);
            if (value.Length == 2 && a.Content.Function != 16)
                return Request(a.Content, Pdu(6, a.Content.Offset, (ushort)(value[0] << 8 | value[1])));
            return Request(a.Content, Pdu(16, a.Content.Offset, (ushort)(value.Length / 2), value));
        }

        /// <summary>Reads coils (x=2: discrete inputs); "x=3;100.4" or "100.4" reads bits of registers.</summary>
        public override OperateResult<bool[]> ReadBool(string address, ushort length)
        {
            var a = Parse(address, 1);
            if (!a.IsSuccess) return OperateResult.Fail<bool[]>(a);
            var m = a.Content;
            if (m.Bit >= 0 || m.Function is 3 or 4)
            {
                int bit = Math.Max(m.Bit, 0);
                var words = Request(m, Pdu(m.Function == 4 ? (byte)4 : (byte)3, m.Offset, (ushort)((bit + length + 15) / 16)));
                if (!words.IsSuccess) return OperateResult.Fail<bool[]>(words);
                var w = words.Content;
                return OperateResult.Ok(Enumerable.Range(bit, length).Select(i => (w[i / 16 * 2 + 1 - i % 16 / 8] & (1 << (i % 8))) != 0).ToArray());
            }
            var r = Request(m, Pdu(m.Function == 2 ? (byte)2 : (byte)1, m.Offset, length));
            if (!r.IsSuccess) return OperateResult.Fail<bool[]>(r);
            if (r.Content.Length < (length + 7) / 8) return new OperateResult<bool[]>("Answer length error");
            return OperateResult.Ok(Enumerable.Range(0, length).Select(i => (r.Content[i / 8] & (1 << (i % 8))) != 0).ToArray());
        }

        /// <summary>Writes one coil with FC5.</summary>
        public override OperateResult Write(string address, bool value)
        {
            var a = Parse(address, 5);
            if (!a.IsSuccess) return a;
            if (a.Content.Bit >= 0 || a.Content.Function is 2 or 3 or 4) return new OperateResult(StringResources.Language.NotSupportedFunction);
            return Request(a.Content, Pdu(5, a.Content.Offset, value ? (ushort)0xFF00 : (ushort)0));
        }

        /// <summary>Writes coils with FC15.</summary>
        public override OperateResult Write(string address, bool[] value)
        {
            var a = Parse(address, 15);
            if (!a.IsSuccess) return a;
            if (a.Content.Bit >= 0 || a.Content.Function is 2 or 3 or 4) return new OperateResult(StringResources.Language.NotSupportedFunction);
            var data = new byte[(value.Length + 7) / 8];
            for (int i = 0; i < value.Length; i++) if (value[i]) data[i / 8] |= (byte)(1 << (i % 8));
            return Request(a.Content, Pdu(15, a.Content.Offset, (ushort)value.Length, data));
        }
    }

    /// <summary>Modbus TCP: MBAP header (transaction id, protocol 0, length, unit) + PDU.</summary>
    public class ModbusTcpNet : ModbusDeviceBase
    {
        int messageId;
        /// <summary>Refuse an answer whose transaction id differs from the request's.</summary>
        public bool IsCheckMessageId { get; set; } = true;

        protected override OperateResult<byte[]> Transact(byte[] request, bool broadcast)
        {
            var id = (ushort)Interlocked.Increment(ref messageId);
            var frame = new byte[] { (byte)(id >> 8), (byte)id, 0, 0, (byte)(request.Length >> 8), (byte)request.Length }.Concat(request).ToArray();
            var answer = Exchange(frame, pipe =>
            {
                if (broadcast) return OperateResult.Ok<byte[]>(null);
                var head = pipe.Receive(6);
                if (!head.IsSuccess) return head;
                int length = head.Content[4] << 8 | head.Content[5];
                if (length < 2 || length > 254) return new OperateResult<byte[]>("MBAP length error");
                var body = pipe.Receive(length);
                return body.IsSuccess ? OperateResult.Ok(head.Content.Concat(body.Content).ToArray()) : body;
            });
            if (!answer.IsSuccess || broadcast) return answer;
            if (IsCheckMessageId && (answer.Content[0] != frame[0] || answer.Content[1] != frame[1])) return new OperateResult<byte[]>("Message id does not match");
            return OperateResult.Ok(answer.Content[6..]);
        }
    }

    /// <summary>Modbus RTU: station + PDU + CRC16 (low byte first), on a serial port.</summary>
    public class ModbusRtu : ModbusDeviceBase
    {
        public bool Crc16CheckEnable { get; set; } = true;
        /// <summary>Refuse an answer from another station.</summary>
        public bool StationCheckMacth { get; set; } = true;
        /// <summary>Drop unread input before each request (the serial pipe always does).</summary>
        public bool IsClearCacheBeforeRead { get; set; } = true;

        protected override OperateResult<byte[]> Transact(byte[] request, bool broadcast)
        {
            var answer = Exchange(Frame(request), pipe => broadcast ? OperateResult.Ok<byte[]>(null) : ReceiveFrame(pipe));
            if (!answer.IsSuccess || broadcast) return answer;
            if (StationCheckMacth && answer.Content[0] != request[0]) return new OperateResult<byte[]>($"Station {answer.Content[0]} answered, {request[0]} was asked");
            return answer;
        }

        protected virtual byte[] Frame(byte[] request) => ModbusInfo.AddCrc(request);

        /// <summary>Reads one RTU answer, its length told by the function code; returns station + PDU.</summary>
        protected virtual OperateResult<byte[]> ReceiveFrame(PipeBase pipe)
        {
            var head = pipe.Receive(3);
            if (!head.IsSuccess) return head;
            byte fc = head.Content[1];
            int rest = (fc & 0x80) != 0 ? 2 : fc is >= 1 and <= 4 ? head.Content[2] + 2 : fc is 5 or 6 or 15 or 16 ? 5 : -1;
            if (rest < 0) return new OperateResult<byte[]>($"Unknown function code {fc} in answer");
            var tail = pipe.Receive(rest);
            if (!tail.IsSuccess) return tail;
            var frame = head.Content.Concat(tail.Content).ToArray();
            if (Crc16CheckEnable && !ModbusInfo.CheckCrc(frame)) return new OperateResult<byte[]>("CRC check failed");
            return OperateResult.Ok(frame[..^2]);
        }
    }

    /// <summary>Modbus RTU frames over a TCP connection.</summary>
    public class ModbusRtuOverTcp : ModbusRtu { }

    /// <summary>Modbus ASCII: ":" + hex(station + PDU + LRC) + CR LF, on a serial port.</summary>
    public class ModbusAscii : ModbusRtu
    {
        protected override byte[] Frame(byte[] request) => ModbusInfo.ToAscii(request);
        protected override OperateResult<byte[]> ReceiveFrame(PipeBase pipe)
        {
            var line = pipe.ReceiveUntil((byte)'\n');
            return line.IsSuccess ? ModbusInfo.FromAscii(line.Content) : line;
        }
    }

    /// <summary>Modbus ASCII frames over a TCP connection.</summary>
    public class ModbusAsciiOverTcp : ModbusAscii { }
}
