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

        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            examples.Add(new DeviceAddressExample("A1", "标签名", true, true, @"直接使用PLC里的标签名"));
            examples.Add(new DeviceAddressExample("Program:MainProgram.A1", "程序标签", true, true, @"程序内的局部标签"));
            examples.Add(new DeviceAddressExample("A1[0]", "数组元素", true, true, @"访问数组的某个元素"));
            examples.Add(new DeviceAddressExample("slot=2;A1", "标签名", true, true, @"支持额外指定槽号"));
            return examples.ToArray();
        }
    }
}
