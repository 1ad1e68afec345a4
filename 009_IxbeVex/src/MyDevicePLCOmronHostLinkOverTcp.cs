using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 欧姆龙HostLink（透传到TCP）设备参数
    /// </summary>
    public class MyDevicePLCOmronHostLinkOverTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("UnitNumber"), Description("PLC的单元号")]
        public byte UnitNumber { get; set; } = 0;
        [Category("设备参数"), DisplayName("SID"), Description("服务号")]
        public byte SID { get; set; } = 0;
        [Category("设备参数"), DisplayName("DA2"), Description("PLC的单元号地址")]
        public byte DA2 { get; set; } = 0;
        [Category("设备参数"), DisplayName("SA2"), Description("上位机的单元号地址")]
        public byte SA2 { get; set; } = 0;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("D100", "DM区", true, true, @"读位使用 D100.1"));
            examples.Add(new DeviceAddressExample("C100", "CIO区", true, true, @"读位使用 C100.1"));
            examples.Add(new DeviceAddressExample("W100", "工作区", true, true, @"读位使用 W100.1"));
            examples.Add(new DeviceAddressExample("H100", "保持区", true, true, @"读位使用 H100.1"));
            examples.Add(new DeviceAddressExample("A100", "辅助区", true, true, @"读位使用 A100.1"));
            examples.Add(new DeviceAddressExample("E0.100", "EM区", true, true, @"E0.0-EF.0，E后面跟bank号"));
            return examples.ToArray();
        }
    }
}
