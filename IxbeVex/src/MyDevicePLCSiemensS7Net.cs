/*
 * Holds Ethernet settings for an S7-family PLC: address, port, PLC model, rack and slot. It also
 * offers a static helper that turns a stored model name into a SiemensPLCS value and falls back to
 * S1200.
 */
using HslCommunication.Profinet.Siemens;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 西门子S7协议以太网设备参数
    /// </summary>
    public class MyDevicePLCSiemensS7Net : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 102;
        /// <summary>
        /// The default, S1200, is the same value GetPlcTypeFromString returns when parsing fails,
        /// so a bad name yields the default model.
        /// </summary>
        [Category("设备参数"), DisplayName("PlcType")]
        public SiemensPLCS PlcType { get; set; } = SiemensPLCS.S1200;
        [Category("设备参数"), DisplayName("机架号")]
        public byte Rack { get; set; } = 0;
        [Category("设备参数"), DisplayName("槽号")]
        public byte Slot { get; set; } = 0;

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回S1200</returns>
        public static SiemensPLCS GetPlcTypeFromString(string type)
        {
            try
            {
                // Matching ignores case. A null, empty or unrecognised name throws; the message is
                // logged and S1200 is returned instead.
                var o = Enum.Parse(typeof(SiemensPLCS), type, true);
                return (SiemensPLCS)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            return SiemensPLCS.S1200;
        }
    }
}
