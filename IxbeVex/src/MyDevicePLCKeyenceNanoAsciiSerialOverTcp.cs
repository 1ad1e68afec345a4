/*
 * Describes a PLC device that runs a serial protocol over TCP. It holds IP, port, station and
 * UseStation settings, all labelled under 设备参数 for a property editor. GetDeviceAddressExamples
 * returns a new array of fourteen address samples, with T0 and C0 each listed as a bit status row
 * and as a word current-value row. GetPlcTypeFromString parses a name into InovanceSeries and
 * returns AM when parsing throws.
 */
using HslCommunication.Profinet.Inovance;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace IxbeVex
{
    public class MyDevicePLCKeyenceNanoAsciiSerialOverTcp : MyDevice
    {
        /// <summary>
        /// Default address, to be set per installation.
        /// </summary>
        [Category("设备参数"), DisplayName("IP")]
        public string IP { get; set; } = "192.168.1.189";
        /// <summary>
        /// Defaults to 502, the standard Modbus TCP port.
        /// </summary>
        [Category("设备参数"), DisplayName("端口")]
        public int Port { get; set; } = 502;
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        /// <summary>
        /// False by default, so by its name the station number is not used unless enabled.
        /// </summary>
        [Category("设备参数"), DisplayName("UseStation")]
        public bool UseStation { get; set; } = false;

        /// <summary>
        /// A new list is built per call, so the array is not shared.
        /// </summary>
        public override DeviceAddressExample[] GetDeviceAddressExamples()
        {
            List<DeviceAddressExample> examples = new List<DeviceAddressExample>();
            // Octal addresses per the text: Y377 is 255 decimal, giving 256 outputs.
            examples.Add(new DeviceAddressExample("X0", "输入继电器", true, false, @"地址8进制，范围 X0 ~ X377"));
            examples.Add(new DeviceAddressExample("Y0", "输出继电器", true, false, @"地址8进制，范围 Y0 ~ Y377"));
            examples.Add(new DeviceAddressExample("M0", "内部继电器", true, false, @"范围 M0 ~ M10239"));
            examples.Add(new DeviceAddressExample("SM0", "特殊继电器", true, false, @"范围 SM0 ~ SM511"));
            examples.Add(new DeviceAddressExample("S0", "状态继电器", true, false, @"范围 S0 ~ S4095"));
            examples.Add(new DeviceAddressExample("T0", "定时器状态", true, false, @"范围 T0 ~ T511"));
            examples.Add(new DeviceAddressExample("C0", "计数器状态", true, false, @"范围 C0 ~ C511"));
            examples.Add(new DeviceAddressExample("D0", "数据寄存器", false, true, @"范围 D0 ~ D7999"));
            examples.Add(new DeviceAddressExample("SD0", "特殊寄存器", false, true, @"范围 SD0 ~ SD511"));
            examples.Add(new DeviceAddressExample("Z0", "变址寄存器", false, true, @"范围 Z0 ~ Z15"));
            // Word form of T0; the earlier T0 row is the bit-only status form.
            examples.Add(new DeviceAddressExample("T0", "定时器当前值", false, true, @"读写字，范围 T0 ~ T511"));
            // C0-C199 hold a single word each, while C200-C306 hold a double word each, as the
            // text states.
            examples.Add(new DeviceAddressExample("C0", "计数器当前值", false, true, @"读写字，字范围 C0 ~ C199 双字 C200 ~ C306"));
            examples.Add(new DeviceAddressExample("R0", "文件寄存器", false, true, @"R0 ~ R32767"));
            examples.Add(new DeviceAddressExample("s=2;D0", "数据寄存器", false, true, @"可以额外指定站号访问"));
            return examples.ToArray();
        }
        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回AM</returns>
        public static InovanceSeries GetPlcTypeFromString(string type)
        {
            try
            {
                // Parse ignores case; numeric strings also parse and are cast directly.
                var o = Enum.Parse(typeof(InovanceSeries), type, true);
                return (InovanceSeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            // Returned only after a failed parse.
            return InovanceSeries.AM;
        }
    }
}
