/*
 * Describes a serial-line PLC device with a station number and a UseStation switch, both labelled
 * under 设备参数 for a property editor. GetDeviceAddressExamples returns a new array of fourteen
 * address samples, listing T0 and C0 twice: once as bit status and once as word current value.
 * GetPlcTypeFromString parses a name into XinJESeries and returns XL when parsing throws.
 */
using HslCommunication.Profinet.XINJE;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public class MyDevicePLCKeyenceNanoAsciiSerial : MyDevice
    {
        /// <summary>
        /// Station number; the default is 1.
        /// </summary>
        [Category("设备参数"), DisplayName("Station")]
        public byte Station { get; set; } = 0x01;
        /// <summary>
        /// False by default, so by its name the station number is not used unless enabled.
        /// </summary>
        [Category("设备参数"), DisplayName("UseStation")]
        public bool UseStation { get; set; } = false;

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            // The text marks X and Y as octal: X377 is 255 decimal, giving 256 points.
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址8进制，范围 X0 ~ X377"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址8进制，范围 Y0 ~ Y377"));
            examples.Add(new DeviceAddressExample("M0", "内部继电器", true, false, @"范围 M0 ~ M10239"));
            examples.Add(new DeviceAddressExample("SM0", "特殊继电器", true, false, @"范围 SM0 ~ SM511"));
            examples.Add(new DeviceAddressExample("S0", "状态继电器", true, false, @"范围 S0 ~ S4095"));
            // T0 here is the bit-only status row; the word row for the same name follows further
            // down.
            examples.Add(new DeviceAddressExample("T0", "定时器状态", true, false, @"范围 T0 ~ T511"));
            examples.Add(new DeviceAddressExample("C0", "计数器状态", true, false, @"范围 C0 ~ C511"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"范围 D0 ~ D7999"));
            examples.Add(new DeviceAddressExample("SD0", "特殊寄存器", false, true, @"范围 SD0 ~ SD511"));
            examples.Add(new DeviceAddressExample("Z0", "变址寄存器", false, true, @"范围 Z0 ~ Z15"));
            examples.Add(new DeviceAddressExample("T0", "定时器当前值", false, true, @"读写字，范围 T0 ~ T511"));
            // The text splits counters: C0-C199 hold a single word each, and C200-C306 hold a
            // double word each.
            examples.Add(new DeviceAddressExample("C0", "计数器当前值", false, true, @"读写字，字范围 C0 ~ C199 双字 C200 ~ C306"));
            examples.Add(new DeviceAddressExample("R0", "文件寄存器", false, true, @"R0 ~ R32767"));
            // "s=2;" requests station 2 for this address.
            examples.Add(new DeviceAddressExample("s=2;D0", "数据寄存器", false, true, @"可以额外指定站号访问"));
            return examples.ToArray();
        }
        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回XL</returns>
        public static XinJESeries GetPlcTypeFromString(string type)
        {
            try
            {
                // Case-insensitive parse into XinJESeries.
                var o = Enum.Parse(typeof(XinJESeries), type, true);
                return (XinJESeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            // Fallback value after a failed parse.
            return XinJESeries.XL;
        }
    }
}
