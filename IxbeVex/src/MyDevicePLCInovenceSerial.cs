/*
 * Describes an Inovance PLC reached over a serial line as a MyDevice, so it has a station number
 * but no IP or port. Its properties carry Category and DisplayName attributes that group them
 * under 设备参数 in a property editor. GetDeviceAddressExamples returns a new array on each call, with
 * AM400-800 and H3U/H5U address samples. GetPlcTypeFromString maps a series name to InovanceSeries
 * and falls back to AM when parsing throws.
 */
using HslCommunication.Profinet.Inovance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public  class MyDevicePLCInovenceSerial : MyDevice
    {
      

        /// <summary>
        /// Station number that applies to any address without an "s=" prefix; the default is 1.
        /// </summary>
        [Category("设备参数"), DisplayName("Station")]
        public byte Station { get; set; } = 0x01;
        /// <summary>
        /// Byte order for values spanning several registers; CDAB by default.
        /// </summary>
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        /// <summary>
        /// Left without an initializer, so it holds the InovanceSeries member whose value is 0
        /// until set.
        /// </summary>
        [Category("设备参数"), DisplayName("PlcType")]
        public InovanceSeries PlcType { get; set; }
        [Category("设备参数"), DisplayName("AddressStartWithZero"), Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; } = false;
        /// <summary>
        /// False by default; the description says it controls reversing strings word by word.
        /// </summary>
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
        /// <summary>
        /// Each call builds a new list, so the returned array is never shared between callers.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            // The two title rows are the only ones passing a sixth argument of true, and their
            // description and range text are empty.
            examples.Add(new DeviceAddressExample("AM400-800地址", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("Q0.0", "输出", true, false, @"	Q0.0-Q8191.7 或是 Q0-Q65535"));
            examples.Add(new DeviceAddressExample("IX0.0", "输入", true, false, @"IX0.0-IX8191.7 或是 I0-I65535"));
            examples.Add(new DeviceAddressExample("MX0.0", "M寄存器", true, false, @"MX0.0-MX1000.10"));
            examples.Add(new DeviceAddressExample("MW0", "M寄存器", false, true, @"MW0-MW65535"));
            examples.Add(new DeviceAddressExample("SM0", "", false, true, @"AM600系列还支持 SM0-SM65535"));
            examples.Add(new DeviceAddressExample("SD0", "", false, true, @"AM600系列还支持 SDW0-SDW65535"));
            // The "s=2;" prefix overrides the Station property for this address only.
            examples.Add(new DeviceAddressExample("s=2;SD0", "", false, true, @"以上所有地址支持额外指定站号"));


            // Title of the second group; some names (SM0, SD0) repeat with ranges specific to this
            // series.
            examples.Add(new DeviceAddressExample("H3U及H5U", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("M0", "中间继电器", true, false, @"M0-M7679，M8000-M8511"));
            examples.Add(new DeviceAddressExample("SM0", "中间继电器", true, false, @"SM0-SM1023"));
            examples.Add(new DeviceAddressExample("S0", "中间继电器", true, false, @"S0-S4095"));
            // Passes true,true because the text says a bool read gives the coil and a word read
            // gives the current value.
            examples.Add(new DeviceAddressExample("T0", "定时器", true, true, @"T0-T511，读bool就是线圈，读字就是当前值"));
            examples.Add(new DeviceAddressExample("C0", "计数器", true, true, @"C0-C255，读bool就是线圈，读字就是当前值"));
            // The range text gives two notations for the same inputs: X377 in octal is 255, and
            // X37.7 is byte 37 (octal), bit 7.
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
                // Parsing ignores case; a numeric string such as "3" also parses and is cast even
                // if no member has that value.
                var o = Enum.Parse(typeof(InovanceSeries), type, true);
                return (InovanceSeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            // Returned only when parsing failed, so callers get AM instead of an exception.
            return InovanceSeries.AM;
        }
    }
}
