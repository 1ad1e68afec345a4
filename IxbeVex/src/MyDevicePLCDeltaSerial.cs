/*
 * Holds serial settings for a PLC of a DeltaSeries type, only station and series, with the same
 * name-to-series lookup as the Ethernet variant.
 */
using HslCommunication.Profinet.Delta;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace IxbeVex
{
    /// <summary>
    /// 台达PLC串口设备参数
    /// </summary>
    public class MyDevicePLCDeltaSerial : MyDevice
    {
        [Category("设备参数"), DisplayName("站号")]
        public byte Station { get; set; } = 0x01;
        [Category("设备参数"), DisplayName("PlcType")]
        public DeltaSeries PlcType { get; set; } = DeltaSeries.Dvp;

        /// <summary>
        /// 根据类型字符串返回相应的类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns>返回相应类型，如果没找到则返回Dvp</returns>
        public static DeltaSeries GetPlcTypeFromString(string type)
        {
            try
            {
                // Case-insensitive parse; any exception, such as for null or an unknown name, is
                // logged and Dvp is returned instead.
                var o = Enum.Parse(typeof(DeltaSeries), type, true);
                return (DeltaSeries)o;
            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message);
            }
            return DeltaSeries.Dvp;
        }
    }
}
