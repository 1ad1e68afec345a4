/*
 * Describes a PLC device reached over TCP with a binary framing; its default port is 6000. Its IP,
 * port and two access options are labelled under 设备参数 for a property editor.
 * GetDeviceAddressExamples returns a new array of twelve address samples spanning word, bit and
 * mixed areas. It has no station property or series parser.
 */
using HslCommunication;
using HslCommunication.Profinet.Keyence;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public  class MyDevicePLCKeyenceMC3EBinaryTcp : MyDevice
    {
        /// <summary>
        /// Default address; edit it to match the PLC.
        /// </summary>
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "192.168.1.188";
        /// <summary>
        /// Default port 6000.
        /// </summary>
        [Category("设备参数"), DisplayName("Port")]
        public int Port { get; set; } = 6000;
        /// <summary>
        /// False by default; the name indicates whether bits may be written inside word registers.
        /// </summary>
        [Category("设备参数"), DisplayName("EnableWriteBitToWordRegister")]
        public bool EnableWriteBitToWordRegister { get; set; } = false;
        [Category("设备参数"), DisplayName("IsStringReverse")]
        public bool IsStringReverse { get; set; } = false;
        /// <summary>
        /// Each call builds and returns a new array.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            // The two booleans track the descriptions: 只能读字 rows pass false,true, the 只能读位 row
            // passes true,false, and mixed areas pass true,true.
            examples.Add(new DeviceAddressExample("D0 / DM0", "DM Area", true, true, @"支持两种写法，读取位使用 DM10.11"));
            examples.Add(new DeviceAddressExample("C0 / CIO0", "CIO Area", true, true, @"支持两种写法，读取位使用 C10.11"));
            examples.Add(new DeviceAddressExample("W0 / WR0", "Work Area", true, true, @"支持两种写法，读取位使用 W10.11"));
            examples.Add(new DeviceAddressExample("H0 / HR0", "Holding Bit Area", true, true, @"支持两种写法，读取位使用 H10.11"));
            examples.Add(new DeviceAddressExample("A0 / AR0", "Auxiliary Bit Area", true, true, @"支持两种写法，读取位使用 A10.11"));
            // The bank form E0.0-EF.0 uses a further number for bit access, as in EM1.0.0.
            examples.Add(new DeviceAddressExample("E0.0 / EM0.0", "EM Area", true, true, @"支持两种写法，范围 E0.0-EF.0，读取位使用 EM1.0.0"));
            examples.Add(new DeviceAddressExample("E100 / EM100", "EM Current Area", true, true, @"E0 ~ E32767 属于 EM current bank"));
            examples.Add(new DeviceAddressExample("TIM0", "Timer Area", true, true, @"读位就是完成标记，读字就是当前值"));
            examples.Add(new DeviceAddressExample("CNT0", "Counter Area", true, true, @"读位就是完成标记，读字就是当前值"));
            examples.Add(new DeviceAddressExample("IR0", "Index Register", false, true, @"只能读字"));
            examples.Add(new DeviceAddressExample("DR0", "Data Register", false, true, @"只能读字"));
            examples.Add(new DeviceAddressExample("CF1.2", "Condition Flags", true, false, @"只能读位"));
            return examples.ToArray();
        }
    }

}
