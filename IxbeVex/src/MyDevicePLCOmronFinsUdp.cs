/*
 * Holds the connection and frame-header settings for a PLC reached over UDP. Unlike the TCP
 * variant, it exposes the source and destination node numbers, the gateway count and the service
 * number. It has no type-name parser and no receive-until-empty option.
 */
using HslCommunication.Profinet.Omron;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 欧姆龙FINS UDP设备参数
    /// </summary>
    public class MyDevicePLCOmronFinsUdp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 9600;
        /// <summary>
        /// SA1, GCT, DA1 and SID are single bytes, so each accepts only 0 to 255.
        /// </summary>
        [Category("设备参数"), DisplayName("SA1"), Description("上位机的节点地址")]
        public byte SA1 { get; set; } = 1;
        [Category("设备参数"), DisplayName("GCT"), Description("网关计数")]
        public byte GCT { get; set; } = 2;
        [Category("设备参数"), DisplayName("DA1"), Description("PLC的节点地址")]
        public byte DA1 { get; set; } = 0;
        [Category("设备参数"), DisplayName("SID"), Description("服务号")]
        public byte SID { get; set; } = 0;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("PlcType")]
        public OmronPlcType PlcType { get; set; } = OmronPlcType.CSCJ;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;
    }
}
