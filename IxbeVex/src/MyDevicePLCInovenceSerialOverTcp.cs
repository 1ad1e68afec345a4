/*
 * Describes an Inovance PLC whose serial protocol is carried over TCP. It therefore holds an IP
 * address and port alongside the serial-style station, byte order and string settings, each
 * labelled under 设备参数 for a property editor. GetDeviceAddressExamples returns a new array on each
 * call, with address samples grouped under AM400-800 and H3U/H5U title rows. GetPlcTypeFromString
 * parses a series name case-insensitively into InovanceSeries, logs any parse error and then
 * returns AM.
 */
using HslCommunication.Profinet.Inovance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public  class MyDevicePLCInovenceSerialOverTcp : MyDevice
    {
        /// <summary>
        /// Default address; it must be changed to match the gateway or PLC in use.
        /// </summary>
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "192.168.1.189";
        /// <summary>
        /// Defaults to 502, the standard Modbus TCP port.
        /// </summary>
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        /// <summary>
        /// Station used for addresses that carry no "s=" prefix.
        /// </summary>
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        /// <summary>
        /// Byte order applied to multi-register values; CDAB by default.
        /// </summary>
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        /// <summary>
        /// Has no initializer, so it begins as the InovanceSeries member numbered 0.
        /// </summary>
        [Category("设备参数"), DisplayName("PlcType")]
        public InovanceSeries PlcType { get; set; }
        [Category("设备参数"), DisplayName("AddressStartWithZero"), Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
        /// <summary>
        /// The list is built from scratch each time, so the returned array can be modified freely.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            // Group title row: its texts are empty and it is one of only two rows that pass true
            // as the last argument.
            examples.Add(new DeviceAddressExample("AM400-800地址", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("Q0.0", "输出", true, false, @"	Q0.0-Q8191.7 或是 Q0-Q65535"));
            examples.Add(new DeviceAddressExample("IX0.0", "输入", true, false, @"IX0.0-IX8191.7 或是 I0-I65535"));
            examples.Add(new DeviceAddressExample("MX0.0", "M寄存器", true, false, @"MX0.0-MX1000.10"));
            examples.Add(new DeviceAddressExample("MW0", "M寄存器", false, true, @"MW0-MW65535"));
            examples.Add(new DeviceAddressExample("SM0", "", false, true, @"AM600系列还支持 SM0-SM65535"));
            examples.Add(new DeviceAddressExample("SD0", "", false, true, @"AM600系列还支持 SDW0-SDW65535"));
            // The "s=2;" prefix chooses station 2 for this one address, overriding Station.
            examples.Add(new DeviceAddressExample("s=2;SD0", "", false, true, @"以上所有地址支持额外指定站号"));


            // Second title row; the entries below reuse names such as SM0 and SD0 with this
            // series' own ranges.
            examples.Add(new DeviceAddressExample("H3U及H5U", "", false, false, @"", true));
            examples.Add(new DeviceAddressExample("M0", "中间继电器", true, false, @"M0-M7679，M8000-M8511"));
            examples.Add(new DeviceAddressExample("SM0", "中间继电器", true, false, @"SM0-SM1023"));
            examples.Add(new DeviceAddressExample("S0", "中间继电器", true, false, @"S0-S4095"));
            // Marked true,true because the text says a bool read gives the coil and a word read
            // gives the current value.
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
                // Case-insensitive parse, so "Am" and "AM" give the same member.
                var o = Enum.Parse(typeof(InovanceSeries), type, true);
                return (InovanceSeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            // Fallback value after a failed parse.
            return InovanceSeries.AM;
        }
    }
}
