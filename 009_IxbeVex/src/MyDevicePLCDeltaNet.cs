using HslCommunication.Profinet.Delta;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 台达PLC以太网设备参数
    /// </summary>
    public class MyDevicePLCDeltaNet : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        [Category("设备参数"), DisplayName("PlcType")]
        public DeltaSeries PlcType { get; set; } = DeltaSeries.Dvp;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("DVP系列", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址8进制，X0-X377"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址8进制，Y0-Y377"));
            examples.Add(new DeviceAddressExample("M0", "辅助继电器", true, false, @"M0-M4095"));
            examples.Add(new DeviceAddressExample("S0", "步进继电器", true, false, @"S0-S1023"));
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D9999"));
            examples.Add(new DeviceAddressExample("AS系列", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("X0.0", "输入继电器", true, false, @"X0.0-X63.15"));
            examples.Add(new DeviceAddressExample("Y0.0", "输出继电器", true, false, @"Y0.0-Y63.15"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D29999"));
            return examples.ToArray();
        }

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回Dvp</returns>
        public static DeltaSeries GetPlcTypeFromString(string type)
        {
            try
            {
                var o = Enum.Parse(typeof(DeltaSeries), type, true);
                return (DeltaSeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            return DeltaSeries.Dvp;
        }
    }
}
