using HslCommunication.Profinet.Siemens;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 西门子S7协议以太网设备参数
    /// </summary>
    public class MyDevicePLCSiemensS7Net : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 102;
        [Category("设备参数"), DisplayName("PlcType")]
        public SiemensPLCS PlcType { get; set; } = SiemensPLCS.S1200;
        [Category("设备参数"), DisplayName("机架号")]
        public byte Rack { get; set; } = 0;
        [Category("设备参数"), DisplayName("槽号")]
        public byte Slot { get; set; } = 0;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("I0.0", "输入", true, false, @"读位使用 I0.0，读字使用 I0"));
            examples.Add(new DeviceAddressExample("Q0.0", "输出", true, false, @"读位使用 Q0.0，读字使用 Q0"));
            examples.Add(new DeviceAddressExample("M100", "中间寄存器", true, true, @"读位使用 M100.1，读字使用 M100"));
            examples.Add(new DeviceAddressExample("DB1.100", "数据块", true, true, @"读位使用 DB1.100.1，读字使用 DB1.100"));
            examples.Add(new DeviceAddressExample("T0", "定时器", false, true, @"读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", false, true, @"读字就是当前值"));
            return examples.ToArray();
        }

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回S1200</returns>
        public static SiemensPLCS GetPlcTypeFromString(string type)
        {
            try
            {
                var o = Enum.Parse(typeof(SiemensPLCS), type, true);
                return (SiemensPLCS)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            return SiemensPLCS.S1200;
        }
    }
}
