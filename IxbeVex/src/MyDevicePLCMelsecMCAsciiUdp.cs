/*
 * Holds MC protocol ASCII settings over UDP: IP and port, defaulting to the loopback address and
 * 502, and flags for writing bits into word registers and reversing strings by word, both off by
 * default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱MC协议（ASCII）UDP设备参数
    /// </summary>
    public class MyDevicePLCMelsecMCAsciiUdp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("EnableWriteBitToWordRegister"), Description("是否允许对字寄存器写入位")]
        public bool EnableWriteBitToWordRegister { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
    }
}
