/*
 * Holds only an IP and a port (default 6000) for an Ethernet PLC device. No station, model or byte
 * order is configurable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 丰田工机ToyoPuc以太网设备参数
    /// </summary>
    public class MyDevicePLCToyotaToyoPuc : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 6000;
    }
}
