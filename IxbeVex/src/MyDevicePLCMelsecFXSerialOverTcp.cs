/*
 * Holds settings for the FX programming-port protocol over TCP: IP and port (loopback, 502), the
 * newer protocol version, and passing through a GOT touch panel, both flags on by default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱FX编程口（透传到TCP）设备参数
    /// </summary>
    public class MyDevicePLCMelsecFXSerialOverTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("IsNewVersion"), Description("是否新版的编程口协议")]
        public bool IsNewVersion { get; set; } = true;
        [Category("设备参数"), DisplayName("UseGOT"), Description("是否经过GOT触摸屏透传")]
        public bool UseGOT { get; set; } = true;
    }
}
