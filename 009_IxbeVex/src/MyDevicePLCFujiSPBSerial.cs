using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 富士SPB串口设备参数
    /// </summary>
    public class MyDevicePLCFujiSPBSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"X0-X1FF，地址16进制"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"Y0-Y1FF，地址16进制"));
            examples.Add(new DeviceAddressExample("M0", "辅助继电器", true, false, @"M0-M1FF"));
            examples.Add(new DeviceAddressExample("L0", "链接继电器", true, false, @"L0-L1FF"));
            examples.Add(new DeviceAddressExample("T0", "定时器", false, true, @"读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", false, true, @"读字就是当前值"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D9999"));
            examples.Add(new DeviceAddressExample("W0", "链接寄存器", false, true, @"W0-W9999"));
            return examples.ToArray();
        }
    }
}
