using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱MC协议（ASCII）TCP设备参数
    /// </summary>
    public class MyDevicePLCMelsecMCAsciiTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("EnableWriteBitToWordRegister"), Description("是否允许对字寄存器写入位")]
        public bool EnableWriteBitToWordRegister { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("M100", "内部继电器", true, true, @"读位就是线圈，读字就是连续16位"));
            examples.Add(new DeviceAddressExample("X100", "输入继电器", true, true, @"地址16进制"));
            examples.Add(new DeviceAddressExample("Y100", "输出继电器", true, true, @"地址16进制"));
            examples.Add(new DeviceAddressExample("B100", "链接继电器", true, true, @"地址16进制"));
            examples.Add(new DeviceAddressExample("D100", "数据寄存器", false, true, @"读位使用 D100.1"));
            examples.Add(new DeviceAddressExample("W100", "链接寄存器", false, true, @"地址16进制"));
            examples.Add(new DeviceAddressExample("R100", "文件寄存器", false, true, @""));
            examples.Add(new DeviceAddressExample("ZR100", "文件寄存器", false, true, @"地址16进制"));
            return examples.ToArray();
        }
    }
}
