// stand-in for HslCommunication: the settings many vendor classes share (station, data format, string order).
using HslCommunication.Core;
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet
{
    /// <summary>A line-protocol device with a station number, a word order and a string byte order (plain settings).</summary>
    public class StationDevice : DeviceLineProtocol
    {
        public StationDevice() { }
        public StationDevice(string ipAddress, int port) : base(ipAddress, port) { }
        public byte Station { get; set; } = 1;
        public bool AddressStartWithZero { get; set; } = true;
        public DataFormat DataFormat { get => ByteTransform.DataFormat; set => ByteTransform.DataFormat = value; }
        public bool IsStringReverse { get => ByteTransform.IsStringReverseByteWord; set => ByteTransform.IsStringReverseByteWord = value; }
    }
}
