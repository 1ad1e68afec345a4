using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱A1E协议（ASCII）以太网设备参数
    /// </summary>
    public class MyDevicePLCMelsecA1EAsciiTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址16进制"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址16进制"));
            examples.Add(new DeviceAddressExample("M0", "内部继电器", true, false, @""));
            examples.Add(new DeviceAddressExample("S0", "步进继电器", true, false, @""));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @""));
            examples.Add(new DeviceAddressExample("W0", "链接寄存器", false, true, @"地址16进制"));
            examples.Add(new DeviceAddressExample("R0", "文件寄存器", false, true, @""));
            return examples.ToArray();
        }
    }
}
