// Stand-in for HslCommunication: Modbus check codes, address parsing and the WeCon / Invt address mappings.
using System.Text;

namespace HslCommunication.ModBus
{
    /// <summary>A parsed Modbus address: "[s=station;][x=function;]offset[.bit]".</summary>
    internal class ModbusAddress
    {
        public int Station = -1;
        public int Function = -1;
        public ushort Offset;
        public int Bit = -1;

        /// <summary>Parses the address; the offset counts from 1 unless <paramref name="startWithZero"/>.</summary>
        public static OperateResult<ModbusAddress> Parse(string address, bool startWithZero)
        {
            var a = new ModbusAddress();
            var hasOffset = false;
            foreach (var part in (address ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var p = part.Trim();
                if (p.StartsWith("s=", StringComparison.OrdinalIgnoreCase) && byte.TryParse(p.Substring(2), out var s)) a.Station = s;
                else if (p.StartsWith("x=", StringComparison.OrdinalIgnoreCase) && byte.TryParse(p.Substring(2), out var x)) a.Function = x;
                else
                {
                    var dot = p.Split('.');
                    if (!int.TryParse(dot[0], out var offset) || dot.Length > 2 || (dot.Length == 2 && !(int.TryParse(dot[1], out a.Bit) && a.Bit is >= 0 and < 16)))
                        return new OperateResult<ModbusAddress>($"Address format error: {address}");
                    if (!startWithZero) offset--;
                    if (offset < 0 || offset > 65535) return new OperateResult<ModbusAddress>($"Address out of range: {address}");
                    a.Offset = (ushort)offset;
                    hasOffset = true;
                }
            }
            if (!hasOffset) return new OperateResult<ModbusAddress>($"Address format error: {address}");
            return OperateResult.Ok(a);
        }
    }

    internal static class ModbusInfo
    {
        public static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        /// <summary>The frame with its CRC appended, low byte first.</summary>
        public static byte[] AddCrc(byte[] frame)
        {
            var crc = Crc16(frame, frame.Length);
            return frame.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        public static bool CheckCrc(byte[] frame) => frame.Length >= 4 && Crc16(frame, frame.Length - 2) == (frame[^2] | frame[^1] << 8);

        public static byte Lrc(byte[] data, int length) => (byte)-data.Take(length).Sum(b => b);

        /// <summary>":" + hex of (frame + LRC) + CR LF.</summary>
        public static byte[] ToAscii(byte[] frame) => Encoding.ASCII.GetBytes(":" + Convert.ToHexString(frame.Append(Lrc(frame, frame.Length)).ToArray()) + "\r\n");

        /// <summary>Station + PDU of an ASCII line, checked against its LRC.</summary>
        public static OperateResult<byte[]> FromAscii(byte[] line)
        {
            var text = Encoding.ASCII.GetString(line).Trim();
            try
            {
                if (!text.StartsWith(":")) throw new FormatException();
                var b = Convert.FromHexString(text.Substring(1));
                if (b.Length < 3 || Lrc(b, b.Length - 1) != b[^1]) return new OperateResult<byte[]>("LRC check failed: " + text);
                return OperateResult.Ok(b[..^1]);
            }
            catch (FormatException) { return new OperateResult<byte[]>("Bad ASCII frame: " + text); }
        }

        public static string ExceptionText(byte code) => code switch
        {
            1 => "Modbus exception 01: illegal function",
            2 => "Modbus exception 02: illegal data address",
            3 => "Modbus exception 03: illegal data value",
            4 => "Modbus exception 04: slave device failure",
            0x0B => "Modbus exception 0B: gateway target device failed to respond",
            _ => $"Modbus exception {code:X2}",
        };
    }

    /// <summary>
    /// PLC address to Modbus address, registered with RegisteredAddressMapping: (address, function code) -> "x=..;offset".
    /// The tables are this stand-in's own: bit areas map to coils, word areas to holding registers (T and C are both),
    /// X/Y are octal, "D0.4" is bit 4 of D0. An address no table entry matches fails and is used as written.
    /// </summary>
    public static class ModbusMappingAddress
    {
        static readonly (string Prefix, bool IsBit, int Start, bool Octal)[] lx5v =
        {
            ("SM", true, 9000, false), ("SD", false, 9000, false), ("M", true, 0, false), ("S", true, 10000, false),
            ("T", true, 13000, false), ("C", true, 14000, false), ("X", true, 15000, true), ("Y", true, 16000, true),
            ("T", false, 13000, false), ("C", false, 14000, false), ("D", false, 0, false), ("R", false, 10000, false), ("Z", false, 16000, false),
        };

        static readonly (string Prefix, bool IsBit, int Start, bool Octal)[] ts =
        {
            ("M", true, 0, false), ("S", true, 32768, false), ("T", true, 36864, false), ("C", true, 37376, false),
            ("X", true, 38400, true), ("Y", true, 39424, true), ("T", false, 36864, false), ("C", false, 37376, false), ("D", false, 0, false), ("R", false, 32768, false),
            ("Z", false, 49152, false),
        };

        public static OperateResult<string> WeCon_Lx5v(string address, byte modbusCode) => Map(lx5v, address, modbusCode);
        public static OperateResult<string> Invt_Ts(string address, byte modbusCode) => Map(ts, address, modbusCode);

        static OperateResult<string> Map((string Prefix, bool IsBit, int Start, bool Octal)[] table, string address, byte modbusCode)
        {
            string station = "";
            int semi = address.LastIndexOf(';');
            if (semi >= 0) { station = address.Substring(0, semi + 1); address = address.Substring(semi + 1); }
            bool bitAccess = modbusCode is 1 or 2 or 5 or 15;
            foreach (var (prefix, isBit, start, octal) in table)
            {
                if (!address.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) continue;
                var parts = address.Substring(prefix.Length).Split('.');
                int number;
                try { number = octal ? Convert.ToInt32(parts[0], 8) : int.Parse(parts[0]); }
                catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException) { break; }
                if (parts.Length == 2) return OperateResult.Ok($"{station}x=3;{start + number}.{parts[1]}");
                if (isBit && bitAccess) return OperateResult.Ok($"{station}x={(modbusCode == 2 ? 2 : 1)};{start + number}");
                if (!isBit && !bitAccess) return OperateResult.Ok($"{station}x={(modbusCode == 4 ? 4 : 3)};{start + number}");
            }
            return new OperateResult<string>($"Address not mapped: {address}");
        }
    }
}
