/*
 * Describes a serial-line PLC device whose series is parsed into XinJESeries. It has a station
 * number but no IP or port, and its station, byte order and string options are labelled under 设备参数
 * for a property editor. GetDeviceAddressExamples returns a new array of eleven address samples on
 * each call, and GetPlcTypeFromString maps a series name to XinJESeries, defaulting to XL when
 * parsing throws.
 */
using HslCommunication.Profinet.XINJE;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public class MyDevicePLCInvtSerial : MyDevice
    {
        /// <summary>
        /// Default station for addresses without an "s=" prefix.
        /// </summary>
        [Category("设备参数"), DisplayName("Station")]
        public byte Station { get; set; } = 0x01;
        /// <summary>
        /// Byte order used to assemble multi-register values; CDAB unless changed.
        /// </summary>
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("AddressStartWithZero"), Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; } = false;
        /// <summary>
        /// False by default; the description says it controls reversing strings word by word.
        /// </summary>
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
        /// <summary>
        /// Each call returns a newly built array.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("M0", "内部继电器", true, false, @"M0~M32767"));
            examples.Add(new DeviceAddressExample("S0", "步进继电器", true, false, @"S0~S4095"));
            // Per the range text these are octal addresses: X1777 equals 1023 decimal, giving 1024
            // points.
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"X0~X1777  地址8进制"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"X0~X1777  地址8进制"));
            // Passes true,true because the text says bit access reads on/off and word access reads
            // the current value.
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"T0~T399 位读写就是通断，字读写就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"C0~C255 位读写就是通断，字读写就是当前值"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0~D32767"));
            examples.Add(new DeviceAddressExample("R0", "数据寄存器", false, true, @"R0~R16383"));
            examples.Add(new DeviceAddressExample("Z0", "变址寄存器", false, true, @"Z0~Z15"));
            // The "s=2;" prefix overrides Station for this one address.
            examples.Add(new DeviceAddressExample("s=2;D0", "寄存器", false, true, @"支持额外指定站号信息"));
            // "D0.4" means bit 4 of register D0, so it is flagged bit-only (true,false) despite D
            // being a word area.
            examples.Add(new DeviceAddressExample("D0.4", "数据寄存器", true, false, @"支持直接访问寄存器的某个位"));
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
                // Case-insensitive parse of the series name.
                var o = Enum.Parse(typeof(XinJESeries), type, true);
                return (XinJESeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            // Returned whenever parsing failed.
            return XinJESeries.XL;
        }
    }
}
