/*
 * Describes a networked Yokogawa link device. The auto-properties hold the IP address, port and
 * CPU number, and their attributes group and label them for a property grid.
 * GetDeviceAddressExamples returns a fixed table of address prefixes with their descriptions for
 * the user. Nothing here validates or connects.
 */
using HslCommunication.Core;
using System;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// Derives from MyDevice and overrides only the address-example method. Port defaults to 12289
    /// and CpuNumber to 1, and being a byte, CpuNumber is limited to 0 to 255.
    /// </summary>
    public class MyDevicePLCYokogawaLinkTcp : MyDevice
    {
        /// <summary>
        /// IP 地址
        /// </summary>
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "192.168.1.188";

        /// <summary>
        /// 端口号
        /// </summary>
        [Category("设备参数"), DisplayName("Port")]
        public int Port { get; set; } = 12289;

        /// <summary>
        /// 连接的CPU站编号
        /// </summary>
        [Category("设备参数"), DisplayName("CpuNumber")]
        public byte CpuNumber { get; set; } = 1;

        /// <summary>
        /// Builds a new array on each call, so callers may edit the result freely.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            // This single group has no Header row. Relay, timer and counter prefixes carry
            // bool_read, and registers and current values carry bool_write. Most remarks are
            // empty. The final "Special:" sample packs cpu, unit and slot into the address before
            // the number, and its remark says cpu may be left out.
            return new DeviceAddressExample[]
            {
                new DeviceAddressExample("X0", "Input relay 输入继电器", bool_read:true,bool_write:false,"十进制地址"),
                new DeviceAddressExample("Y0", "Output relay 输出继电器", bool_read:true,bool_write:false,""),
                new DeviceAddressExample("M0", "Special relay 特殊继电器", bool_read:true,bool_write:false,""),
                new DeviceAddressExample("I0", "Internal relay 内部继电器", bool_read:true,bool_write:false,""),
                new DeviceAddressExample("E0", "Shared relay 共享继电器", bool_read:true,bool_write:false,""),
                new DeviceAddressExample("T0", "Timer relay 定时器", bool_read:true,bool_write:false,"定时器线圈"),
                new DeviceAddressExample("C0", "Counter relay 计数器", bool_read:true,bool_write:false,"计数器线圈"),
                new DeviceAddressExample("L0", "Link relay 链接继电器",bool_read:true,bool_write:false,""),
                new DeviceAddressExample("D0", "Data register 数据寄存器", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("B0", "File register 文件寄存器", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("F0", "Cache register 缓冲寄存器", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("R0", "Shared register 共享寄存器", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("V0", "Index register 索引寄存器", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("Z0", "Special register 特殊寄存器",bool_read:false,bool_write:true,""),
                new DeviceAddressExample("W0", "Link register 链接寄存器", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("CN0", "Counter current value 计数器当前值", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("TN0", "Timer current value 定时器当前值", bool_read:false,bool_write:true,""),
                new DeviceAddressExample("Special:cpu=1;unit=0;slot=1;100", "特殊模块数据", bool_read:false,bool_write:true,"cpu是可选的，仅支持企业用户调用"),
            };
        }
    }
}
