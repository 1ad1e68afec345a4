/*
 * Holds just a station number, a byte defaulting to 1, for a serial PLC device.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 松下Mewtocol串口设备参数
    /// </summary>
    public class MyDevicePLCPanasonicMewtocolSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
    }
}
