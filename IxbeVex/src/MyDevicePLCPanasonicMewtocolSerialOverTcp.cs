/*
 * Pairs the serial station number (default 1) with an IP and a port (default 502), so the same
 * serial protocol can be carried over a TCP pass-through.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 松下Mewtocol串口（透传到TCP）设备参数
    /// </summary>
    public class MyDevicePLCPanasonicMewtocolSerialOverTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
    }
}
