/*
 * Holds the connection settings for a PLC reached over TCP as editable properties, all under one
 * property-grid category. It also offers a static helper that turns a stored type name back into
 * an OmronPlcType and falls back to CSCJ when the name cannot be parsed.
 */
using HslCommunication.Profinet.Omron;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 欧姆龙FINS TCP设备参数
    /// </summary>
    public class MyDevicePLCOmronFinsTcp : MyDevice
    {
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "127.0.0.1";
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 9600;
        [Category("设备参数"), DisplayName("DA2"), Description("PLC的单元号地址")]
        public byte DA2 { get; set; } = 1;
        [Category("设备参数"), DisplayName("DataFormat")]
        public HslCommunication.Core.DataFormat DataFormat { get; set; } = HslCommunication.Core.DataFormat.CDAB;
        [Category("设备参数"), DisplayName("PlcType")]
        public OmronPlcType PlcType { get; set; } = OmronPlcType.CSCJ;
        [Category("设备参数"), DisplayName("ReceiveUntilEmpty"), Description("是否一直接收到缓存为空")]
        public bool ReceiveUntilEmpty { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse"), Description("字符串是否按照字来反转")]
        public bool IsStringReverse { get; set; } = false;

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回CSCJ</returns>
        public static OmronPlcType GetPlcTypeFromString(string type)
        {
            try
            {
                // Name matching ignores case, so "cscj" and "CSCJ" both parse. A null, empty or
                // unknown name makes Enum.Parse throw; the exception message is logged and the
                // method falls through to CSCJ. A numeric string parses without error even when no
                // member has that value.
                var o = Enum.Parse(typeof(OmronPlcType), type, true);
                return (OmronPlcType)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            return OmronPlcType.CSCJ;
        }
    }
}
