/*
 * Holds A3C serial settings: station 1, communication format 1, and flags for sum checking and
 * writing bits into word registers, both off by default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 三菱A3C协议串口设备参数
    /// </summary>
    public class MyDevicePLCMelsecA3CSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        /// <summary>
        /// Its description gives 1 to 4 as the range; the default is 1.
        /// </summary>
        [Category("设备参数"), DisplayName("格式"), Description("通信格式，1-4")]
        public int Format { get; set; } = 1;
        [Category("设备参数"), DisplayName("SumCheck"), Description("是否使用和校验")]
        public bool SumCheck { get; set; } = false;
        [Category("设备参数"), DisplayName("EnableWriteBitToWordRegister"), Description("是否允许对字寄存器写入位")]
        public bool EnableWriteBitToWordRegister { get; set; } = false;
    }
}
