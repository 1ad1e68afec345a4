/*
 * Holds Ethernet PLC settings: address, port 502, station 1 and CDAB byte order. It also has two
 * flags, both false by default: one for zero-based address numbering and one for reversing string
 * characters within each word.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 维控PLC以太网设备参数
    /// </summary>
    public class MyDevicePLCWeConNet : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("AddressStartWithZero"), Description("地址是否从0开始编号")]
        public bool AddressStartWithZero { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
    }
}
