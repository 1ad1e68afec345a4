/*
 * Holds Ethernet settings for the S200Smart model: address, port and model. Unlike the S7 and
 * S7-200 classes, it has no rack, slot or TSAP fields.
 */
using HslCommunication.Profinet.Siemens;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 西门子S7-200 SMART以太网设备参数
    /// </summary>
    public class MyDevicePLCSiemensS7Net200Smart : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 102;
        [Category("设备参数"), DisplayName("PlcType")]
        public SiemensPLCS PlcType { get; set; } = SiemensPLCS.S200Smart;
    }
}
