/*
 * Holds the same protocol fields as the serial class, with the same zero defaults and CDAB byte
 * order. It adds an IP and a port so the serial link can be reached through a TCP pass-through.
 * The port defaults to 502, like the other pass-through classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 欧姆龙HostLink（透传到TCP）设备参数
    /// </summary>
    public class MyDevicePLCOmronHostLinkOverTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("UnitNumber"), Description("PLC的单元号")]
        public byte UnitNumber { get; set; } = 0;
        [Category("设备参数"), DisplayName("SID"), Description("服务号")]
        public byte SID { get; set; } = 0;
        [Category("设备参数"), DisplayName("DA2"), Description("PLC的单元号地址")]
        public byte DA2 { get; set; } = 0;
        [Category("设备参数"), DisplayName("SA2"), Description("上位机的单元号地址")]
        public byte SA2 { get; set; } = 0;
    }
}
