using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱A3C协议（透传到TCP）设备参数
    /// </summary>
    public class MyDevicePLCMelsecA3CSerialOverTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        [Category("设备参数"), DisplayName("格式"), Description("通信格式，1-4")]
        public int Format { get; set; } = 1;
        [Category("设备参数"), DisplayName("SumCheck"), Description("是否使用和校验")]
        public bool SumCheck { get; set; } = false;
        [Category("设备参数"), DisplayName("EnableWriteBitToWordRegister"), Description("是否允许对字寄存器写入位")]
        public bool EnableWriteBitToWordRegister { get; set; } = false;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址16进制"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址16进制"));
            examples.Add(new DeviceAddressExample("M0", "内部继电器", true, false, @""));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @""));
            examples.Add(new DeviceAddressExample("W0", "链接寄存器", false, true, @"地址16进制"));
            examples.Add(new DeviceAddressExample("s=2;D0", "", false, true, @"支持额外指定站号"));
            return examples.ToArray();
        }
    }
}
