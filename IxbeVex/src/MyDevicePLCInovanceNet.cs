/*
 * Describes a networked Inovance PLC as a MyDevice. The public properties hold the connection and
 * data-layout settings, and their Category and DisplayName attributes group and label them under
 * 设备参数 in a property editor. GetDeviceAddressExamples builds a new array of address samples on
 * each call, in two groups: AM400-800 and H3U/H5U. The static GetPlcTypeFromString turns a series
 * name into an InovanceSeries value and returns AM when parsing throws.
 */
using HslCommunication;
using HslCommunication.Profinet.Inovance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public  class MyDevicePLCInovanceNet : MyDevice
    {

        /// <summary>
        /// Default target address; the user is expected to edit it per device.
        /// </summary>
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "192.168.1.189";
        /// <summary>
        /// 502 is the standard Modbus TCP port, used here as the default.
        /// </summary>
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        /// <summary>
        /// Station number used when an address carries no "s=" prefix of its own.
        /// </summary>
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;

        /// <summary>
        /// Byte order used when multi-register values are assembled; CDAB is the default.
        /// </summary>
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;

        /// <summary>
        /// No initializer, so it starts at whichever InovanceSeries member has value 0.
        /// </summary>
        [Category("设备参数"), DisplayName("PlcType")]
        public InovanceSeries PlcType { get; set; }
        /// <summary>
        /// False by default, so address numbering is not taken as starting from zero.
        /// </summary>
        [Category("设备参数"), DisplayName("AddressStartWithZero"), Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
        /// <summary>
        /// The list is rebuilt on every call, so callers may change the returned array without
        /// affecting later calls.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            // Only the two group-title rows pass a sixth argument of true, and they leave the
            // description and range text empty.
            examples.Add(new DeviceAddressExample("AM400-800地址", "", false, false, @"", true));
            // The third and fourth booleans follow the range text: bit-style areas such as Q, IX
            // and MX pass true,false, while word areas such as MW pass false,true.
            examples.Add(new DeviceAddressExample("Q0.0", "输出", true, false, @"	Q0.0-Q8191.7 或是 Q0-Q65535"));
            examples.Add(new DeviceAddressExample("IX0.0", "输入", true, false, @"IX0.0-IX8191.7 或是 I0-I65535"));
            examples.Add(new DeviceAddressExample("MX0.0", "M寄存器", true, false, @"MX0.0-MX1000.10"));
            examples.Add(new DeviceAddressExample("MW0", "M寄存器", false, true, @"MW0-MW65535"));
            examples.Add(new DeviceAddressExample("SM0", "", false, true, @"AM600系列还支持 SM0-SM65535"));
            examples.Add(new DeviceAddressExample("SD0", "", false, true, @"AM600系列还支持 SDW0-SDW65535"));
            // Shows the per-address station prefix: "s=2;" selects station 2 for this address
            // instead of the Station property.
            examples.Add(new DeviceAddressExample("s=2;SD0", "", false, true, @"以上所有地址支持额外指定站号"));


            // Second group title; SM0, SD0 and "s=2;SD0" appear again below because the same names
            // carry different ranges in this series.
            examples.Add(new DeviceAddressExample("H3U及H5U", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("M0", "中间继电器", true, false, @"M0-M7679，M8000-M8511"));
            examples.Add(new DeviceAddressExample("SM0", "中间继电器", true, false, @"SM0-SM1023"));
            examples.Add(new DeviceAddressExample("S0", "中间继电器", true, false, @"S0-S4095"));
            // Timers and counters pass true,true because the text describes reading a bool as the
            // coil and reading a word as the current value.
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"T0-T511，读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"C0-C255，读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("X0", "输入", true, false, @"X0-X377 或者X0.0-X37.7"));
            examples.Add(new DeviceAddressExample("Y0", "输出", true, false, @"Y0-Y377 或者Y0.0-Y37.7"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"D0-D8511"));
            examples.Add(new DeviceAddressExample("SD0", "特殊寄存器", false, true, @"SD0-SD1023"));
            examples.Add(new DeviceAddressExample("R0", "文件寄存器", false, true, @"R0-R32767"));
            examples.Add(new DeviceAddressExample("s=2;SD0", "", false, true, @"以上所有地址支持额外指定站号"));
            return examples.ToArray();
        }
        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回AM</returns>
        public static InovanceSeries GetPlcTypeFromString(string type)
        {
            try
            {
                // The final true makes the match case-insensitive, so "am" parses the same as
                // "AM".
                var o = Enum.Parse(typeof(InovanceSeries), type, true);
                return (InovanceSeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            // Fallback after a failed parse, so an unrecognised name such as "xyz" yields AM
            // rather than an exception.
            return InovanceSeries.AM;
        }
    }

}
