/*
 * Holds the IP, port and slot for a PLC reached over the CIP protocol; the defaults are the
 * loopback address, port 9600 and slot 1.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 罗克韦尔AB PLC（CIP协议）设备参数
    /// </summary>
    public class MyDevicePLCABCIP : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 9600;
        [Category("设备参数"), DisplayName("槽号")]
        public int Slot { get; set; } = 1;
    }
}
