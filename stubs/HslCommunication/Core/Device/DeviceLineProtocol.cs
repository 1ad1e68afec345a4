// Stand-in for HslCommunication: base of the vendor classes, speaking the stand-in device's line protocol.
using System.Text;
using HslCommunication.Core.Pipe;

namespace HslCommunication.Core.Device
{
    /// <summary>
    /// Carries reads and writes to the stand-in device (stubs/DeviceStandIn) over CommunicationPipe,
    /// one '\n'-terminated ASCII line each way (one datagram each on UDP):
    ///   R &lt;address&gt; &lt;byte count&gt; -> OK &lt;hex&gt;     W &lt;address&gt; &lt;hex&gt; -> OK
    ///   B &lt;prefix&gt; -> OK &lt;name&gt; &lt;name&gt; ...           any error -> ERR &lt;text&gt;
    /// Word reads ask 2 bytes per word; bits are one byte each (0 or 1). No vendor wire format is reproduced.
    /// A vendor class derives from it, keeps its settings as plain properties and sets CommunicationPipe
    /// (or gets it from a constructor taking ip and port).
    /// </summary>
    public class DeviceLineProtocol : DeviceCommunication
    {
        public DeviceLineProtocol() { }
        public DeviceLineProtocol(string ipAddress, int port) { CommunicationPipe = new PipeTcpNet(ipAddress, port); }

        /// <summary>Sends one command line and returns the text after "OK" (trimmed), or a failure with the device's ERR text.</summary>
        public OperateResult<string> Command(string line)
        {
            var answer = Exchange(Encoding.UTF8.GetBytes(line + "\n"), pipe => pipe.ReceiveUntil((byte)'\n'));
            if (!answer.IsSuccess) return OperateResult.Fail<string>(answer);
            var text = Encoding.UTF8.GetString(answer.Content).TrimEnd('\r', '\n');
            if (text == "OK" || text.StartsWith("OK ")) return OperateResult.Ok(text.Length > 2 ? text.Substring(3).Trim() : "");
            return new OperateResult<string>(text.StartsWith("ERR ") ? text.Substring(4) : "Bad answer: " + text);
        }

        public OperateResult<byte[]> ReadBytes(string address, int count)
        {
            var r = Command($"R {address} {count}");
            if (!r.IsSuccess) return OperateResult.Fail<byte[]>(r);
            try { return OperateResult.Ok(Convert.FromHexString(r.Content)); }
            catch (FormatException) { return new OperateResult<byte[]>("Bad hex: " + r.Content); }
        }

        /// <summary>Names stored on the device that begin with <paramref name="prefix"/>.</summary>
        public OperateResult<string[]> Browse(string prefix)
        {
            var r = Command($"B {prefix}".TrimEnd());
            return r.IsSuccess ? OperateResult.Ok(r.Content.Split(' ', StringSplitOptions.RemoveEmptyEntries)) : OperateResult.Fail<string[]>(r);
        }

        public override OperateResult<byte[]> Read(string address, ushort length) => ReadBytes(address, length * 2);
        public override OperateResult Write(string address, byte[] value) => Command($"W {address} {Convert.ToHexString(value)}");

        public override OperateResult<bool[]> ReadBool(string address, ushort length)
        {
            var r = ReadBytes(address, length);
            return r.IsSuccess ? OperateResult.Ok(r.Content.Select(b => b != 0).ToArray()) : OperateResult.Fail<bool[]>(r);
        }

        public override OperateResult Write(string address, bool[] value) => Write(address, value.Select(b => (byte)(b ? 1 : 0)).ToArray());
    }
}
