/*
 * Wraps one Modbus monitor address and turns base-class write callbacks and before/after
 * comparisons into events. Register writes arrive as raw bytes through OnWrite_4X, coil writes
 * arrive as a Boolean through OnWrite_0X, and the SetChangeValue overloads raise the change events
 * only when the two values differ.
 */
using System;

namespace IxbeVex
{
    public class MonitorWriteAddress : HslCommunication.ModBus.ModbusMonitorAddressBase
    {
        /// <summary>
        /// 监控的起始地址
        /// </summary>
        public ushort Address { set; get; }

        public MyServerTag myServerTag { set; get; }

        public event Action<MonitorWriteAddress, byte[]> OnWrite_4X;

        public event Action<MonitorWriteAddress, Boolean> OnWrite_0X;

        public event Action<MonitorWriteAddress, Int16,Int16> OnChange_4X;

        public event Action<MonitorWriteAddress, Boolean, Boolean> OnChange_0X;

        public override void SetValue(byte[] value)
        {
            // The raw bytes are passed on unchanged, so decoding is left to the subscribers; with
            // no subscriber the write is dropped.
            if (OnWrite_4X != null)
            {
                OnWrite_4X(this,value);
            }
        }


        /// <summary>
        /// 触发布尔量监控变化的地方
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(Boolean value)
        {
            if (OnWrite_0X != null)
            {
                OnWrite_0X(this,value);
            }
        }


        public void SetChangeValue(Int16 before,Int16 after)
        {
            // Equal values, such as 5 and 5, raise nothing; 5 and 7 raise OnChange_4X(this, 5, 7).
            if(before != after)
            {
                if (OnChange_4X != null)
                {
                    OnChange_4X(this,before,after);
                }
            }
        }

        public void SetChangeValue(Boolean before, Boolean after)
        {
            if (before != after)
            {
                if (OnChange_0X != null)
                {
                    OnChange_0X(this, before, after);
                }
            }
        }
    }
}
