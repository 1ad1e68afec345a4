using HslCommunication.Profinet.Siemens;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 西门子S7-200以太网设备参数
    /// </summary>
    public class MyDevicePLCSiemensS7Net200 : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 102;
        [Category("设备参数"), DisplayName("本地TSAP")]
        public int LocalTSAP { get; set; } = 0x4D57;
        [Category("设备参数"), DisplayName("目标TSAP")]
        public int DestTSAP { get; set; } = 0x4D57;
        [Category("设备参数"), DisplayName("PlcType")]
        public SiemensPLCS PlcType { get; set; } = SiemensPLCS.S200;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("I0.0", "输入", true, false, @"读位使用 I0.0，读字使用 I0"));
            examples.Add(new DeviceAddressExample("Q0.0", "输出", true, false, @"读位使用 Q0.0，读字使用 Q0"));
            examples.Add(new DeviceAddressExample("M0.0", "中间寄存器", true, true, @"读位使用 M0.0，读字使用 M0"));
            examples.Add(new DeviceAddressExample("V100", "V存储区", true, true, @"读位使用 V100.1，读字使用 V100"));
            examples.Add(new DeviceAddressExample("AIW0", "模拟量输入", false, true, @"只能读字"));
            examples.Add(new DeviceAddressExample("AQW0", "模拟量输出", false, true, @"只能读字"));
            return examples.ToArray();
        }

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回S200</returns>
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
            return SiemensPLCS.S200;
        }
    }
}
