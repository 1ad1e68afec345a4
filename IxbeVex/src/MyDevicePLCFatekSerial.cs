/*
 * Holds the single station number, default 1, that this serial PLC device adds to MyDevice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 永宏PLC串口设备参数
    /// </summary>
    public class MyDevicePLCFatekSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
    }
}
