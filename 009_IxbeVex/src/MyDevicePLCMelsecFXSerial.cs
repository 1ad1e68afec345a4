using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱FX编程口串口设备参数
    /// </summary>
    public class MyDevicePLCMelsecFXSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("IsNewVersion"), Description("是否新版的编程口协议")]
        public bool IsNewVersion { get; set; } = true;
        [Category("设备参数"), DisplayName("AutoChangeBaudRate"), Description("是否自动切换波特率")]
        public bool AutoChangeBaudRate { get; set; } = true;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址8进制，X0-X377"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址8进制，Y0-Y377"));
            examples.Add(new DeviceAddressExample("M0", "辅助继电器", true, false, @"M0-M7679，M8000-M8511"));
            examples.Add(new DeviceAddressExample("S0", "状态继电器", true, false, @"S0-S4095"));
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D7999，D8000-D8511"));
            return examples.ToArray();
        }
    }
}
