/*
 * Holds two programming-port options for a serial FX device, the newer protocol version and
 * automatic baud rate switching, both on by default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱FX编程口串口设备参数
    /// </summary>
    public class MyDevicePLCMelsecFXSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("IsNewVersion"), Description("是否新版的编程口协议")]
        public bool IsNewVersion { get; set; } = true;
        [Category("设备参数"), DisplayName("AutoChangeBaudRate"), Description("是否自动切换波特率")]
        public bool AutoChangeBaudRate { get; set; } = true;
    }
}
