/*
 * Holds connection settings for an ADS device: IP and port, defaulting to the loopback address and
 * 48898, plus flags for getting the AMS net id automatically and caching tag handles, both off by
 * default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 倍福ADS设备参数
    /// </summary>
    public class MyDevicePLCBeckhoffAds : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 48898;
        [Category("设备参数"), DisplayName("UseAutoAmsNetID"), Description("是否自动获取AMS网络号")]
        public bool UseAutoAmsNetID { get; set; } = false;
        [Category("设备参数"), DisplayName("UseTagCache"), Description("是否缓存变量句柄")]
        public bool UseTagCache { get; set; } = false;
    }
}
