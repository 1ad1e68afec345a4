using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 丰炜PLC串口设备参数
    /// </summary>
    public class MyDevicePLCVigorSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址8进制，X0-X477"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址8进制，Y0-Y477"));
            examples.Add(new DeviceAddressExample("M0", "辅助继电器", true, false, @"M0-M9255"));
            examples.Add(new DeviceAddressExample("S0", "步进继电器", true, false, @"S0-S1023"));
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D9999"));
            examples.Add(new DeviceAddressExample("SD0", "特殊寄存器", false, true, @"SD0-SD511"));
            return examples.ToArray();
        }
    }
}
