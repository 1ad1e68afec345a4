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

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("MAIN.Value", "变量名", true, true, @"直接使用PLC里的变量名"));
            examples.Add(new DeviceAddressExample("M100", "M区", true, true, @"按字节偏移访问"));
            examples.Add(new DeviceAddressExample("I100", "I区", true, true, @"按字节偏移访问"));
            examples.Add(new DeviceAddressExample("Q100", "Q区", true, true, @"按字节偏移访问"));
            return examples.ToArray();
        }
    }
}
