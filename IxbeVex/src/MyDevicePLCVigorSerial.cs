/*
 * Holds just a station number, a byte defaulting to 1, for a serial PLC device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 丰炜PLC串口设备参数
    /// </summary>
    public class MyDevicePLCVigorSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
    }
}
