using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 松下PLC（MC 3E二进制）以太网设备参数
    /// </summary>
    public class MyDevicePLCPanasonicMC3EBinaryTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "外部输入继电器", true, false, @"X0-X109F"));
            examples.Add(new DeviceAddressExample("Y0", "外部输出继电器", true, false, @"Y0-Y109F"));
            examples.Add(new DeviceAddressExample("R0", "内部继电器", true, false, @"R0-R511F"));
            examples.Add(new DeviceAddressExample("L0", "链接继电器", true, false, @"L0-L127F"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器 DT", false, true, @"D0-D65532"));
            examples.Add(new DeviceAddressExample("LD0", "链接寄存器", false, true, @"LD0-LD255"));
            return examples.ToArray();
        }
    }
}
