// stand-in for HslCommunication: Allen-Bradley CIP class and its tag list, written from the callers in this tree.
using HslCommunication.Core.Device;

namespace HslCommunication.Profinet.AllenBradley
{
    /// <summary>A tag found on the controller.</summary>
    public class AbTagItem
    {
        public string Name { get; set; }
        /// <summary>The tag's type as text; the stand-in device keeps no types, so it is empty for browsed tags.</summary>
        public string TypeText { get; set; } = "";
        public string GetTypeText() => TypeText;
    }

    public class AllenBradleyNet : DeviceLineProtocol
    {
        public AllenBradleyNet() { }
        public AllenBradleyNet(string ipAddress, int port) : base(ipAddress, port) { }
        public int Slot { get; set; }

        /// <summary>Every tag the controller holds (the device's names).</summary>
        public OperateResult<AbTagItem[]> TagEnumerator()
        {
            var names = Browse("");
            if (!names.IsSuccess) return OperateResult.Fail<AbTagItem[]>(names);
            return OperateResult.Ok(names.Content.Select(n => new AbTagItem { Name = n }).ToArray());
        }
    }
}
