/*
 * Holds the IP and port, defaulting to the loopback address and 502, for a device using the A1E
 * protocol in ASCII form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱A1E协议（ASCII）以太网设备参数
    /// </summary>
    public class MyDevicePLCMelsecA1EAsciiTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
    }
}
