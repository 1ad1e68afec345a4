using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 富士SPH以太网设备参数
    /// </summary>
    public class MyDevicePLCFujiSPHNet : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("M1.100", "标准存储区", true, true, @"M1.0-M1.xxxx，M3、M10同理，读位使用 M1.100.1"));
            examples.Add(new DeviceAddressExample("I0", "输入", false, true, @"读位使用 I0.1"));
            examples.Add(new DeviceAddressExample("Q0", "输出", false, true, @"读位使用 Q0.1"));
            return examples.ToArray();
        }
    }
}
