// Stand-in for HslCommunication: the device base class with the typed reads and writes.
using HslCommunication.Core.Pipe;

namespace HslCommunication.Core.Device
{
    /// <summary>
    /// A device reached through CommunicationPipe. Subclasses supply one raw read and one raw write
    /// (lengths count 16-bit words) and, where the device has bits of its own, the bit read and write;
    /// every typed read and write is built on them with ByteTransform.
    /// </summary>
    public class DeviceCommunication
    {
        protected readonly object SyncRoot = new object();
        public ByteTransform ByteTransform { get; set; } = new ByteTransform();
        public PipeBase CommunicationPipe { get; set; }

        public OperateResult ConnectServer() => OpenPipe();
        public OperateResult ConnectClose() { lock (SyncRoot) CommunicationPipe?.Close(); return OperateResult.Ok(); }
        public OperateResult Open() => OpenPipe();
        public OperateResult Close() => ConnectClose();

        OperateResult OpenPipe()
        {
            if (CommunicationPipe == null) return new OperateResult("CommunicationPipe is not set");
            lock (SyncRoot) return CommunicationPipe.Open();
        }

        /// <summary>Sends a request and reads its answer with <paramref name="receive"/>; opens the pipe when needed and closes it after a failure so the next request starts clean.</summary>
        protected OperateResult<byte[]> Exchange(byte[] request, Func<PipeBase, OperateResult<byte[]>> receive)
        {
            var pipe = CommunicationPipe;
            if (pipe == null) return new OperateResult<byte[]>("CommunicationPipe is not set");
            lock (SyncRoot)
            {
                if (!pipe.IsOpen)
                {
                    var open = pipe.Open();
                    if (!open.IsSuccess) return OperateResult.Fail<byte[]>(open);
                }
                var sent = pipe.Send(request);
                var result = sent.IsSuccess ? receive(pipe) : OperateResult.Fail<byte[]>(sent);
                if (!result.IsSuccess || !pipe.IsPersistentConnection) pipe.Close();
                return result;
            }
        }

        public virtual OperateResult<byte[]> Read(string address, ushort length) => new OperateResult<byte[]>(StringResources.Language.NotSupportedFunction);
        public virtual OperateResult Write(string address, byte[] value) => new OperateResult(StringResources.Language.NotSupportedFunction);
        public virtual OperateResult<bool[]> ReadBool(string address, ushort length) => new OperateResult<bool[]>(StringResources.Language.NotSupportedFunction);
        public virtual OperateResult Write(string address, bool[] value) => new OperateResult(StringResources.Language.NotSupportedFunction);
        public virtual OperateResult Write(string address, bool value) => Write(address, new[] { value });

        public OperateResult<bool> ReadBool(string address) => Map(ReadBool(address, 1), b => b[0]);
        public OperateResult<short> ReadInt16(string address) => Map(Read(address, 1), b => ByteTransform.TransInt16(b, 0));
        public OperateResult<ushort> ReadUInt16(string address) => Map(Read(address, 1), b => ByteTransform.TransUInt16(b, 0));
        public OperateResult<int> ReadInt32(string address) => Map(Read(address, 2), b => ByteTransform.TransInt32(b, 0));
        public OperateResult<uint> ReadUInt32(string address) => Map(Read(address, 2), b => ByteTransform.TransUInt32(b, 0));
        public OperateResult<long> ReadInt64(string address) => Map(Read(address, 4), b => ByteTransform.TransInt64(b, 0));
        public OperateResult<ulong> ReadUInt64(string address) => Map(Read(address, 4), b => ByteTransform.TransUInt64(b, 0));
        public OperateResult<float> ReadFloat(string address) => Map(Read(address, 2), b => ByteTransform.TransSingle(b, 0));
        public OperateResult<double> ReadDouble(string address) => Map(Read(address, 4), b => ByteTransform.TransDouble(b, 0));
        /// <summary>Text of <paramref name="length"/> words.</summary>
        public OperateResult<string> ReadString(string address, ushort length) => Map(Read(address, length), b => ByteTransform.TransString(b));

        public OperateResult Write(string address, short value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, ushort value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, int value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, uint value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, long value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, ulong value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, float value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, double value) => Write(address, ByteTransform.TransByte(value));
        public OperateResult Write(string address, string value) => Write(address, ByteTransform.TransByte(value));

        static OperateResult<T> Map<TIn, T>(OperateResult<TIn> r, Func<TIn, T> f)
        {
            if (!r.IsSuccess) return OperateResult.Fail<T>(r);
            try { return OperateResult.Ok(f(r.Content)); }
            catch (Exception ex) { return new OperateResult<T>("Short answer: " + ex.Message); }
        }

        public override string ToString() => $"{GetType().Name}[{CommunicationPipe}]";
    }
}
