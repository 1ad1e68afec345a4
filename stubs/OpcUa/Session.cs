// Stand-in for the OPC UA SDK client session: one TCP connection to the stand-in device, one protocol line each way.
using System.Net.Sockets;
using System.Text;

namespace Opc.Ua.Client
{
    /// <summary>The device answered "ERR text": this address was refused, the connection stays usable.</summary>
    public class DeviceErrorException : Exception
    {
        public DeviceErrorException(string text) : base(text) { }
    }

    /// <summary>
    /// The stand-in device's line protocol: "R addr len" -> "OK hex", "W addr hex" -> "OK",
    /// "B prefix" -> "OK name name ...", errors "ERR text"; addresses hold no spaces. A lost
    /// connection or a silent device (5 s) throws IOException.
    /// Typed values (OPC UA, OPC DA): the value is stored big endian at "addr" and its .NET type name
    /// (Boolean, SByte, Byte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, String) as
    /// ASCII at "addr.type"; without a type entry the value is a Double. Strings (and DDE text) are
    /// UTF-8, read as 64 bytes with trailing zeros cut.
    /// </summary>
    public class Session : IDisposable
    {
        public const string TypeSuffix = ".type";
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        readonly StreamReader reader;

        Session(TcpClient tcp)
        {
            this.tcp = tcp;
            stream = tcp.GetStream();
            reader = new StreamReader(stream, new UTF8Encoding(false));
        }

        public static async Task<Session> Open(string host, int port)
        {
            var tcp = new TcpClient { ReceiveTimeout = 5000, SendTimeout = 5000 };
            try { await tcp.ConnectAsync(host, port); }
            catch { tcp.Dispose(); throw; }
            return new Session(tcp);
        }

        /// <summary>Sends one line and returns the text after "OK".</summary>
        public string Request(string line)
        {
            lock (tcp)
            {
                stream.Write(Encoding.UTF8.GetBytes(line + "\n"));
                string answer = reader.ReadLine() ?? throw new IOException("connection closed by the device");
                if (answer.StartsWith("ERR")) throw new DeviceErrorException(answer.Substring(3).Trim());
                if (!answer.StartsWith("OK")) throw new IOException("unexpected answer: " + answer);
                return answer.Substring(2).Trim();
            }
        }

        public byte[] Read(string address, int length)
        {
            byte[] data = Convert.FromHexString(Request($"R {address} {length}"));
            Array.Resize(ref data, length);
            return data;
        }

        public void Write(string address, byte[] data) => Request($"W {address} {Convert.ToHexString(data)}");

        /// <summary>The names under the prefix, without the type entries.</summary>
        public string[] Browse(string prefix) =>
            Request(("B " + prefix).TrimEnd()).Split(' ', StringSplitOptions.RemoveEmptyEntries).Where(n => !n.EndsWith(TypeSuffix)).ToArray();

        public string ReadText(string address) => Encoding.UTF8.GetString(Read(address, 64)).TrimEnd('\0');

        public void WriteText(string address, string text) => Write(address, Encoding.UTF8.GetBytes(text));

        public string ReadType(string address)
        {
            string type = Encoding.ASCII.GetString(Read(address + TypeSuffix, 16)).TrimEnd('\0');
            return type.Length == 0 ? "Double" : type;
        }

        public object ReadValue(string address)
        {
            string type = ReadType(address);
            if (type == "String") return ReadText(address);
            byte[] b = Read(address, type switch { "Boolean" or "SByte" or "Byte" => 1, "Int16" or "UInt16" => 2, "Int32" or "UInt32" or "Single" => 4, _ => 8 });
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            return type switch
            {
                "Boolean" => b[0] != 0, "SByte" => (sbyte)b[0], "Byte" => b[0],
                "Int16" => BitConverter.ToInt16(b), "UInt16" => BitConverter.ToUInt16(b),
                "Int32" => BitConverter.ToInt32(b), "UInt32" => BitConverter.ToUInt32(b),
                "Int64" => BitConverter.ToInt64(b), "UInt64" => BitConverter.ToUInt64(b),
                "Single" => BitConverter.ToSingle(b), "Double" => BitConverter.ToDouble(b),
                _ => throw new DeviceErrorException("unknown type " + type)
            };
        }

        /// <summary>Converts the value to the node's stored type and writes it.</summary>
        public void WriteValue(string address, object value)
        {
            string type = ReadType(address);
            if (type == "String") { WriteText(address, Convert.ToString(value)); return; }
            byte[] b = Convert.ChangeType(value, Type.GetType("System." + type) ?? throw new DeviceErrorException("unknown type " + type)) switch
            {
                bool x => new[] { (byte)(x ? 1 : 0) }, sbyte x => new[] { (byte)x }, byte x => new[] { x },
                short x => BitConverter.GetBytes(x), ushort x => BitConverter.GetBytes(x),
                int x => BitConverter.GetBytes(x), uint x => BitConverter.GetBytes(x),
                long x => BitConverter.GetBytes(x), ulong x => BitConverter.GetBytes(x),
                float x => BitConverter.GetBytes(x), double x => BitConverter.GetBytes(x),
                _ => throw new DeviceErrorException("unknown type " + type)
            };
            if (BitConverter.IsLittleEndian) Array.Reverse(b);
            Write(address, b);
        }

        public void Dispose() => tcp.Dispose();
    }
}
