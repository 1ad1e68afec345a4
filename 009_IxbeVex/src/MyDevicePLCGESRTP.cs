using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// GE SRTP以太网设备参数
    /// </summary>
    public class MyDevicePLCGESRTP : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 18245;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("R1", "寄存器 %R", false, true, @"R1-R32640"));
            examples.Add(new DeviceAddressExample("AI1", "模拟量输入 %AI", false, true, @""));
            examples.Add(new DeviceAddressExample("AQ1", "模拟量输出 %AQ", false, true, @""));
            examples.Add(new DeviceAddressExample("I1", "输入 %I", true, false, @"读位"));
            examples.Add(new DeviceAddressExample("Q1", "输出 %Q", true, false, @"读位"));
            examples.Add(new DeviceAddressExample("M1", "内部 %M", true, false, @"读位"));
            return examples.ToArray();
        }
    }
}
