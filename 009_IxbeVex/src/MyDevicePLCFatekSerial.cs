using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 永宏PLC串口设备参数
    /// </summary>
    public class MyDevicePLCFatekSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"X0-X9999"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"Y0-Y9999"));
            examples.Add(new DeviceAddressExample("M0", "内部继电器", true, false, @"M0-M9999"));
            examples.Add(new DeviceAddressExample("S0", "步进继电器", true, false, @"S0-S9999"));
            examples.Add(new DeviceAddressExample("T0", "定时器", true, false, @"读位就是线圈"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, false, @"读位就是线圈"));
            examples.Add(new DeviceAddressExample("RT0", "定时器当前值", false, true, @"只能读字"));
            examples.Add(new DeviceAddressExample("RC0", "计数器当前值", false, true, @"只能读字"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D9999"));
            examples.Add(new DeviceAddressExample("R0", "保持寄存器", false, true, @"R0-R9999"));
            return examples.ToArray();
        }
    }
}
