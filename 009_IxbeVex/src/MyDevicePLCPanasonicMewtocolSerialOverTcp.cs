using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 松下Mewtocol串口（透传到TCP）设备参数
    /// </summary>
    public class MyDevicePLCPanasonicMewtocolSerialOverTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "外部输入继电器", true, false, @"X0-X109F，读字使用 WX0"));
            examples.Add(new DeviceAddressExample("Y0", "外部输出继电器", true, false, @"Y0-Y109F，读字使用 WY0"));
            examples.Add(new DeviceAddressExample("R0", "内部继电器", true, false, @"R0-R511F，读字使用 WR0"));
            examples.Add(new DeviceAddressExample("L0", "链接继电器", true, false, @"L0-L127F，读字使用 WL0"));
            examples.Add(new DeviceAddressExample("T0", "定时器", true, false, @"读位就是触点"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, false, @"读位就是触点"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器 DT", false, true, @"D0-D99999"));
            examples.Add(new DeviceAddressExample("LD0", "链接寄存器", false, true, @"LD0-LD255"));
            examples.Add(new DeviceAddressExample("F0", "文件寄存器", false, true, @"F0-F32767"));
            return examples.ToArray();
        }
    }
}
