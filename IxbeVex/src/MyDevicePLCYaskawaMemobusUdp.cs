/*
 * Describes a Memobus device over UDP. The auto-properties hold the IP address, port, byte order
 * and two CPU numbers, and their attributes group and label them for a property grid.
 * GetDeviceAddressExamples returns a fixed table of address samples for the user. The settings are
 * stored independently and nothing here validates them.
 */
using HslCommunication.Core;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// Derives from MyDevice and overrides only the address-example method. Its only state is the
    /// five initialized auto-properties.
    /// </summary>
    public class MyDevicePLCYaskawaMemobusUdp : MyDevice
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
        public int Port { get; set; } = 9999;


        /// <summary>
        /// 数据高低位转换
        /// </summary>
        [Category("设备参数"), DisplayName("DataFormat")]
        public DataFormat DataFormat { get; set; } = DataFormat.CDAB;

        /// <summary>
        /// A byte that defaults to 1, so its range is 0 to 255. It is not compared with CpuTo
        /// anywhere in this class.
        /// </summary>
        [Category("设备参数"), DisplayName("CpuFrom")]
        public byte CpuFrom { get; set; } = 1;

        /// <summary>
        /// A byte that defaults to 2. No code here checks it against CpuFrom or any other value.
        /// </summary>
        [Category("设备参数"), DisplayName("CpuTo")]
        public byte CpuTo { get; set; } = 2;


        /// <summary>
        /// Returns a new array with new rows on every call, so changing one result leaves later
        /// ones untouched.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            // No row has Header set, and every row has exactly one of bool_read or bool_write
            // true. The bare "100" is listed twice, as a bool_read coil and as a bool_write
            // holding register. Other areas are chosen by "x=" or "mfc=" prefixes or by a leading
            // letter, and the ".0" samples read single bits inside a word.
            return new DeviceAddressExample[]
            {
                new DeviceAddressExample("100", "[Bool] 线圈", bool_read:true, bool_write:false, "读写线圈的地址"),
                new DeviceAddressExample("x=2;100", "[Bool] 输入继电器", bool_read:true, bool_write:false, "读去输入继电器的地址"),
                new DeviceAddressExample("100", "[Word] 保持寄存器", bool_read:false, bool_write:true, "读写保持寄存器"),
                new DeviceAddressExample("x=4;100", "[Word] 输入寄存器", bool_read:false, bool_write:true, "读取输入寄存器"),
                new DeviceAddressExample("x=9;100", "[Word] 扩展保持寄存器", bool_read:false, bool_write:true, "写入操作时，内部直接使用 0B 功能码写入"),

                new DeviceAddressExample("mfc=67;x=61;0", "[Bool] 位数据", bool_read:true, bool_write:false, "也可以额外指定mfc的主功能码"),
                new DeviceAddressExample("M100", "[Word] 保持寄存器", bool_read:false, bool_write:true, "使用43主功能码实现，支持超大地址"),
                new DeviceAddressExample("G100", "[Word] 数据寄存器", bool_read:false, bool_write:true, "使用43主功能码实现，支持超大地址"),
                new DeviceAddressExample("I100", "[Word] 输入寄存器", bool_read:false, bool_write:true, "使用43主功能码实现，支持超大地址"),
                new DeviceAddressExample("O100", "[Word] 输出寄存器", bool_read:false, bool_write:true, "使用43主功能码实现，支持超大地址"),
                new DeviceAddressExample("S100", "[Word] 系统寄存器", bool_read:false, bool_write:true, "使用43主功能码实现，支持超大地址"),
                new DeviceAddressExample("M100.0", "[Word] 保持寄存器", bool_read:true, bool_write:false, "对字进行位读写操作，地址也可以写成MB1000"),
                new DeviceAddressExample("S100.0", "[Word] 系统寄存器", bool_read:true, bool_write:false, "对字进行位读写操作，地址也可以写成SB1000"),
                new DeviceAddressExample("G100.0", "[Word] 数据寄存器", bool_read:true, bool_write:false, "对字进行位读写操作，地址也可以写成GB1000"),
            };
        }
    }
}
