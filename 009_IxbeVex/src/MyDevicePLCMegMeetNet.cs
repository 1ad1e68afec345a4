using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 麦格米特PLC以太网设备参数
    /// </summary>
    public class MyDevicePLCMegMeetNet : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("AddressStartWithZero"), Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址8进制，X0-X377"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址8进制，Y0-Y377"));
            examples.Add(new DeviceAddressExample("M0", "辅助继电器", true, false, @"M0-M7999"));
            examples.Add(new DeviceAddressExample("SM0", "特殊继电器", true, false, @"SM0-SM511"));
            examples.Add(new DeviceAddressExample("S0", "状态继电器", true, false, @"S0-S1023"));
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D7999"));
            examples.Add(new DeviceAddressExample("SD0", "特殊寄存器", false, true, @"SD0-SD511"));
            examples.Add(new DeviceAddressExample("s=2;D0", "", false, true, @"以上所有地址支持额外指定站号"));
            return examples.ToArray();
        }
    }
}
