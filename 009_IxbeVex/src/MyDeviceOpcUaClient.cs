using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// OPC UA客户端设备参数：服务器地址
    /// </summary>
    public class MyDeviceOpcUaClient : MyDevice
    {
        [Category("设备参数"), DisplayName("服务器地址"), Description("OPC UA服务器地址")]
        public string Uri { get; set; } = "opc.tcp://127.0.0.1:4840";

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("ns=2;s=Channel1.Device1.Tag1", "节点", true, true, @"字符串标识的节点"));
            examples.Add(new DeviceAddressExample("ns=2;i=1001", "节点", true, true, @"数字标识的节点"));
            return examples.ToArray();
        }
    }
}
