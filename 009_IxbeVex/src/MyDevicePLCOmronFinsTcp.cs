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

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("D100", "DM区", true, true, @"读位使用 D100.1"));
            examples.Add(new DeviceAddressExample("C100", "CIO区", true, true, @"读位使用 C100.1"));
            examples.Add(new DeviceAddressExample("W100", "工作区", true, true, @"读位使用 W100.1"));
            examples.Add(new DeviceAddressExample("H100", "保持区", true, true, @"读位使用 H100.1"));
            examples.Add(new DeviceAddressExample("A100", "辅助区", true, true, @"读位使用 A100.1"));
            examples.Add(new DeviceAddressExample("E0.100", "EM区", true, true, @"E0.0-EF.0，E后面跟bank号"));
            return examples.ToArray();
        }

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回CSCJ</returns>
        public static OmronPlcType GetPlcTypeFromString(string type)
        {
            try
            {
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
