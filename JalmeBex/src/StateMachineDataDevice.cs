/*
 * Runs one acquisition device through a connection state machine, reading values through a
 * protocol driver into a raw device model and publishing them to a separate output copy that
 * readers query. task_work calls Init, which clones the device, picks the driver from the parent
 * driver's type and creates the lock, then calls Run about once a second until the token is
 * cancelled. Run moves between connect, connected, disconnect and disconnected states. In the
 * connected state RunWork dequeues missions, reads raw values, resets daily alarm counters, copies
 * raw to output under a write lock and evaluates alarms. GetValue reads only the output copy,
 * under a read lock.
 */
using HslCommunication.BasicFramework;
using HslCommunication.Enthernet;
using HslCommunication.Profinet.Melsec;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.UserSecrets;
using Newtonsoft.Json;
using Opc.Ua;
using IxbeVex;
using System;
using System.Diagnostics;
using System.Threading;

namespace JalmeBex
{
    /// <summary>
    /// Holds two copies of one device: the raw model that the driver and the alarm checks write,
    /// and the output copy that readers query; Status, Enable, RealDriver, ReaderLockSlim and the
    /// other shared state come from the base class.
    /// </summary>
    internal class StateMachineDataDevice : StateMachineDataBase
    {
        /// <summary>
        /// 原始输入数据，包含各类通讯协议的结果 
        /// </summary>
        private MyDevice m_device_rawdata;
        /// <summary>
        /// 输出数据，中间加了一层缓冲，防止UI读写
        /// </summary>
        public MyDevice m_device_out;

        /// <summary>
        /// Returns the raw device, not the output copy, so a caller may see values the driver is
        /// writing at that moment, without any lock.
        /// </summary>
        public MyDevice GetSelf() { return m_device_rawdata; }

        public override MyBox GetBox()
        {
            // Delegates to the raw device, so calling it before Init has set that field throws a
            // NullReferenceException.
            return m_device_rawdata.GetBox();
        }

        /// <summary>
        /// Must run before any other method here: it sets the raw device, builds the output clone,
        /// resolves the driver and creates the lock that GetValue and UpdateOutValue use. Returns
        /// false, after logging, when no driver exists for the driver type or any step throws.
        /// </summary>
        public bool Init(MyDevice device, CancellationToken token)
        {
            try
            {

                #region 状态机管理的数据
                m_token = token;
                m_device_rawdata = device;
                m_device_out = device.CloneWithNewParent();
                #endregion

                #region 实例化驱动对象 
                // The device's parent must be a channel whose parent is a driver; if either cast
                // gives null, the member access throws and Init returns false through the catch.
                MyDriver driver = (m_device_rawdata.MyParent as MyChannel).MyParent as MyDriver;
                RealDriver = MyDataSrc.NewRealDriver(driver.DriverType);
                if (RealDriver == null) return false;
                // BulkInit receives the raw device, so later reads land in m_device_rawdata and
                // never directly in the output copy.
                RealDriver.BulkInit(m_device_rawdata);
                #endregion


                // Created only after the driver is ready; when Init returns false this lock was
                // never created.
                ReaderLockSlim = new ReaderWriterLockSlim();
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取一个采集值，线程安全
        /// </summary>
        /// <param name="channelname"></param>
        /// <param name="devicename"></param>
        /// <param name="groupname"></param>
        /// <param name="tagname"></param>
        /// <returns></returns>
        public MyTag GetValue(string channelname, string devicename, string groupname, string tagname)
        {
            bool result = false;
            // The read lock lets several readers share access while blocking UpdateOutValue's
            // write lock, so a reader never sees a tag copied halfway. Only groupname and tagname
            // are used for the lookup.
            ReaderLockSlim.EnterReadLock();
            try
            {
                // Returns null when the group is not found; the tag returned is the live object
                // inside m_device_out, which later UpdateOutValue calls change in place.
                MyTag ret = m_device_out.GetGroup(groupname)?.GetTag(tagname);
                return ret;
            }
            catch (Exception ex)
            {
                MyLogger.Error("GetValue " + ex.Message);
                return null;
            }
            finally
            {
                ReaderLockSlim.ExitReadLock();
            }


        }

        public void ClearForNewDay()
        {
            // Compares the day of the month with LastDay, so a change such as 31 to 1 or 14 to 15
            // triggers one clear; the first call clears whenever LastDay differs from today.
            if (DateTime.Now.Day != LastDay)
            {
                MyLogger.Info("ClearForNewDay");
                // Resets counts and times on the raw tags only; the output copy receives the zeros
                // when RunWork calls UpdateOutValue right afterwards.
                foreach (MyGroup group in m_device_rawdata.GroupList.Values)
                {
                    if (group.TagList != null)
                    {
                        foreach (var tag in group.TagList.Values)
                        {
                            tag.AlarmHH.AlmTimes = 0;
                            tag.AlarmH.AlmTimes = 0;
                            tag.AlarmL.AlmTimes = 0;
                            tag.AlarmLL.AlmTimes = 0;
                            tag.AlarmEQ.AlmTimes = 0;

                            tag.AlarmHH.RstTimes = 0;
                            tag.AlarmH.RstTimes = 0;
                            tag.AlarmL.RstTimes = 0;
                            tag.AlarmLL.RstTimes = 0;
                            tag.AlarmEQ.RstTimes = 0;

                            tag.AlarmHH.AlmTime = "";
                            tag.AlarmH.AlmTime = "";
                            tag.AlarmL.AlmTime = "";
                            tag.AlarmLL.AlmTime = "";
                            tag.AlarmEQ.AlmTime = "";

                            tag.AlarmHH.RstTime = "";
                            tag.AlarmH.RstTime = "";
                            tag.AlarmL.RstTime = "";
                            tag.AlarmLL.RstTime = "";
                            tag.AlarmEQ.RstTime = "";
                        }
                    }
                }

                // Recording today's day makes every later call on the same day do nothing.
                LastDay = DateTime.Now.Day;
            }
        }

        public void CheckTagAlarm()
        {
            // Evaluates every alarm of every raw tag, queuing entries in ToPostList and handing
            // them to ToSend; an exception ends the pass for all remaining tags and is only
            // logged.
            if (m_device_rawdata == null) return;
            if (m_device_rawdata.GroupList == null) return;
            try
            {
                bool result = false;
                foreach (MyGroup group in m_device_rawdata.GroupList.Values)
                {
                    if (group.TagList != null)
                    {
                        foreach (var tag in group.TagList.Values)
                        {
                            // The data type picks which alarms apply: Bool gets only the equality
                            // alarm, String none, and every other type the four limit alarms plus
                            // the equality alarm.
                            switch (tag.DataType)
                            {
                                #region 1 绝对报警
                                case DataType.Bool:
                                    // For each alarm the order is IsAlarmed, then IsFirst, then
                                    // Send into ToPostList, and ToSend is called after every Send.
                                    tag.AlarmEQ.CheckAlarm_IsAlarmed();
                                    tag.AlarmEQ.CheckAlarm_IsFirst();
                                    tag.AlarmEQ.CheckAlarm_Send(ToPostList);
                                    ToSend(ToPostList);
                                    // Limit alarms are switched off on every pass for bool tags,
                                    // overriding any configured enable; UpdateOutValue carries
                                    // these flags to the output tag.
                                    tag.AlarmHH.Enable = false;
                                    tag.AlarmH.Enable = false;
                                    tag.AlarmL.Enable = false;
                                    tag.AlarmLL.Enable = false;
                                    break;
                                #endregion

                                #region 2 高低限报警
                                case DataType.SByte:
                                case DataType.Byte:
                                case DataType.Int16:
                                case DataType.UInt16:
                                case DataType.Int32:
                                case DataType.UInt32:
                                case DataType.Int64:
                                case DataType.UInt64:
                                case DataType.Float32:
                                case DataType.Double64:
                                // Any data type not listed, apart from String, falls into this
                                // branch and gets limit alarms plus the equality alarm.
                                default:
                                    // All four limit alarms finish IsAlarmed before any IsFirst,
                                    // and all IsFirst before any Send, so the steps run level by
                                    // level rather than alarm by alarm.
                                    tag.AlarmHH.CheckAlarm_IsAlarmed();
                                    tag.AlarmH.CheckAlarm_IsAlarmed();
                                    tag.AlarmL.CheckAlarm_IsAlarmed();
                                    tag.AlarmLL.CheckAlarm_IsAlarmed();

                                    tag.AlarmHH.CheckAlarm_IsFirst();
                                    tag.AlarmH.CheckAlarm_IsFirst();
                                    tag.AlarmL.CheckAlarm_IsFirst();
                                    tag.AlarmLL.CheckAlarm_IsFirst();

                                    tag.AlarmHH.CheckAlarm_Send(ToPostList);
                                    ToSend(ToPostList);
                                    tag.AlarmH.CheckAlarm_Send(ToPostList);
                                    ToSend(ToPostList);
                                    tag.AlarmL.CheckAlarm_Send(ToPostList);
                                    ToSend(ToPostList);
                                    tag.AlarmLL.CheckAlarm_Send(ToPostList);
                                    ToSend(ToPostList);

                                    tag.AlarmEQ.CheckAlarm_IsAlarmed();
                                    tag.AlarmEQ.CheckAlarm_IsFirst();
                                    tag.AlarmEQ.CheckAlarm_Send(ToPostList);
                                    ToSend(ToPostList);
                                    break;
                                #endregion
                                #region 3 char  
                                // String tags get no alarm evaluation at all.
                                case DataType.String:
                                    break;
                                #endregion
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
        }
        /// <summary>
        /// 更新输出缓存
        /// </summary>
        public void UpdateOutValue()
        {
            // These checks return before the try, so the finally that releases the write lock is
            // never reached on these paths.
            if (m_device_rawdata == null) return;
            if (m_device_out == null) return;
            if (m_device_rawdata.GroupList == null) return;
            try
            {
                bool result = false;
                // Holding the write lock for the whole copy keeps GetValue from seeing a device
                // where some tags are new and some old.
                ReaderLockSlim.EnterWriteLock();
                // Copied first so readers see the good or bad state set by RunWork, including -1
                // after a failed read.
                m_device_out.DeviceErrorCode = m_device_rawdata.DeviceErrorCode;
                foreach (MyGroup group in m_device_rawdata.GroupList.Values)
                {
                    // Groups and tags are matched by name; ones that exist only in the raw device
                    // are skipped, not added, so the output keeps the shape cloned in Init.
                    result = m_device_out.GroupList.TryGetValue(group.Name, out MyGroup tgroup);
                    if (result)
                    {
                        if (group.TagList != null)
                        {
                            foreach (var tag in group.TagList.Values)
                            {

                                result = tgroup.TagList.TryGetValue(tag.Name, out MyTag ttag);
                                // A raw tag with a null Value leaves its output tag as it was,
                                // alarm fields included.
                                if (result && ttag != null && tag.Value != null)
                                {
                                    #region 2.1，更新数值
                                    // When the type changed, the output tag first gets a fresh
                                    // value object from the raw tag, so SetValue writes into a
                                    // holder of the new type.
                                    if (ttag.DataType != tag.DataType)
                                    {
                                        ttag.DataType = tag.DataType;
                                        ttag.Value = tag.NewValue();
                                    }
                                    ttag.SetValue(tag.Value);
                                    // Times, counters, enable, deadband and each of the five
                                    // alarms' state, times, counts, enable, set value and reset
                                    // data follow field by field; an alarm field not listed here
                                    // never reaches readers.
                                    ttag.UpdateTime = tag.UpdateTime;
                                    ttag.GoodTimes = tag.GoodTimes;
                                    ttag.BadTimes = tag.BadTimes;
                                    ttag.Enable = tag.Enable;
                                    ttag.Deadband = tag.Deadband;

                                    #region 2.1.1，更新报警信号
                                    ttag.AlarmHH.Alm = tag.AlarmHH.Alm;
                                    ttag.AlarmH.Alm = tag.AlarmH.Alm;
                                    ttag.AlarmL.Alm = tag.AlarmL.Alm;
                                    ttag.AlarmLL.Alm = tag.AlarmLL.Alm;
                                    ttag.AlarmEQ.Alm = tag.AlarmEQ.Alm;
                                    #endregion
                                    #region 2.1.2，更新报警时间
                                    ttag.AlarmHH.AlmTime = tag.AlarmHH.AlmTime;
                                    ttag.AlarmH.AlmTime = tag.AlarmH.AlmTime;
                                    ttag.AlarmL.AlmTime = tag.AlarmL.AlmTime;
                                    ttag.AlarmLL.AlmTime = tag.AlarmLL.AlmTime;
                                    ttag.AlarmEQ.AlmTime = tag.AlarmEQ.AlmTime;
                                    #endregion
                                    #region 2.1.3，更新报警次数
                                    ttag.AlarmHH.AlmTimes = tag.AlarmHH.AlmTimes;
                                    ttag.AlarmH.AlmTimes = tag.AlarmH.AlmTimes;
                                    ttag.AlarmL.AlmTimes = tag.AlarmL.AlmTimes;
                                    ttag.AlarmLL.AlmTimes = tag.AlarmLL.AlmTimes;
                                    ttag.AlarmEQ.AlmTimes = tag.AlarmEQ.AlmTimes;
                                    #endregion
                                    #region 2.1.4，更新报警使能
                                    ttag.AlarmHH.Enable = tag.AlarmHH.Enable;
                                    ttag.AlarmH.Enable = tag.AlarmH.Enable;
                                    ttag.AlarmL.Enable = tag.AlarmL.Enable;
                                    ttag.AlarmLL.Enable = tag.AlarmLL.Enable;
                                    ttag.AlarmEQ.Enable = tag.AlarmEQ.Enable;
                                    #endregion
                                    #region 2.1.5，更新设定值
                                    ttag.AlarmHH.SV = tag.AlarmHH.SV;
                                    ttag.AlarmH.SV = tag.AlarmH.SV;
                                    ttag.AlarmL.SV = tag.AlarmL.SV;
                                    ttag.AlarmLL.SV = tag.AlarmLL.SV;
                                    ttag.AlarmEQ.SV = tag.AlarmEQ.SV;
                                    #endregion
                                    #region 2.1.6 恢复时间
                                    ttag.AlarmHH.RstTime = tag.AlarmHH.RstTime;
                                    ttag.AlarmH.RstTime = tag.AlarmH.RstTime;
                                    ttag.AlarmL.RstTime = tag.AlarmL.RstTime;
                                    ttag.AlarmLL.RstTime = tag.AlarmLL.RstTime;
                                    ttag.AlarmEQ.RstTime = tag.AlarmEQ.RstTime;
                                    #endregion
                                    #region 2.1.7 恢复次数
                                    ttag.AlarmHH.RstTimes = tag.AlarmHH.RstTimes;
                                    ttag.AlarmH.RstTimes = tag.AlarmH.RstTimes;
                                    ttag.AlarmL.RstTimes = tag.AlarmL.RstTimes;
                                    ttag.AlarmLL.RstTimes = tag.AlarmLL.RstTimes;
                                    ttag.AlarmEQ.RstTimes = tag.AlarmEQ.RstTimes;
                                    #endregion
                                    #endregion
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
            finally
            {
                ReaderLockSlim.ExitWriteLock();
            }
        }


        /// <summary>
        /// 读原始数据
        /// </summary>
        /// <returns></returns>

        public bool ReadRawValue()
        {
            try
            {

                // Any exception from the driver becomes false, which RunWork treats like a failed
                // read.
                return RealDriver.BulkReadDevice();
            }
            catch (Exception ex)
            {
                MyLogger.Error("ReadRawValue exception " + ex.Message);
                return false;
            }
        }

        public bool Connect()
        {
            try
            {
                // An exception counts as a failed connect, which Run turns into the DISCONNECTED
                // state.
                return RealDriver.Connect();
            }
            catch (Exception ex)
            {
                MyLogger.Error("Connect exception " + ex.Message);
                return false;
            }
        }

        public bool DisConnect()
        {
            try
            {
                // Called from the DISCONNECT and RECONNECT states and at the end of task_work; an
                // exception is logged and reported as false.
                return RealDriver.Close();
            }
            catch (Exception ex)
            {
                MyLogger.Error("DisConnect exception " + ex.Message);
                return false;
            }
        }

        public bool ReConnect()
        {
            // Both results are ignored and true is returned regardless; failures show up only in
            // the messages those methods log.
            DisConnect();
            Connect();
            return true;
        }

        public void task_work(CancellationToken token, StateMachineDataDevice statemachine, MyDevice device)
        {
            // Runs the whole device lifetime on the calling thread: Init, then Run in a loop paced
            // to about one second, then DisConnect once the token is cancelled. If Init fails it
            // returns at once, logging only the exit message.
            MyLogger.Warn("start driver:  device " + device.Name);
            bool result = false;
            Stopwatch watch = new Stopwatch();
            try
            {
                result = statemachine.Init(device, token);
                if (!result)
                {
                    return;
                }
                // Starting in CONNECT with Enable set makes the first Run call attempt a
                // connection.
                statemachine.Status = ENUM_STATUS_CONN.CONNECT;
                statemachine.Enable = true;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        watch.Reset();
                        watch.Start();
                        // Run performs one state step per call; its return value is not used here.
                        statemachine.Run();
                    }
                    catch (System.Exception ex)
                    {
                        MyLogger.Error(ex.Message);
                        if (ex.InnerException != null) MyLogger.Error(ex.InnerException.ToString());
                        // After an exception the loop waits an extra second before the usual
                        // pacing.
                        Thread.Sleep(1000);
                    }
                    finally
                    {
                        // The stopwatch is stopped before sleeping, so the elapsed time is work
                        // time only. Example: a 300 ms Run sleeps 700 ms for a one-second cycle; a
                        // 3500 ms Run sleeps nothing and logs the long-cycle warning.
                        watch.Stop();
                        long cost = 1000 - watch.ElapsedMilliseconds;
                        if (cost > 0) Thread.Sleep((int)cost);
                        if (watch.ElapsedMilliseconds > 3000)
                            MyLogger.Warn($"{device.Name} cycle time too long : {watch.ElapsedMilliseconds} ms");
                    }
                }
                // Reached only when the loop ends through cancellation.
                this.DisConnect();

            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
            finally
            {
                MyLogger.Warn("exit task driver:  device " + device.Name);
            }
        }


        /// <summary>
        /// 主函数，状态机运行
        /// </summary>
        /// <returns></returns>
        public bool Run()
        {
            // Performs one transition of the connection state machine per call and always returns
            // false; since task_work calls it about once a second, each state lasts at least one
            // cycle. tick holds DateTime ticks of 100 ns.
            long tick = 0;//内部computer tick采样计数器，100ns
            bool result = false;//用于中转一些数据
            long nowticks = DateTime.Now.Ticks; //状态机当前运行时间
            // The switch reads the m_status field while transitions assign the Status property,
            // and the new state is acted on at the next call.
            switch (m_status)
            {
                #region 状态机本体状态
                case ENUM_STATUS_CONN.CONNECT:
                    {
                        MyLogger.Info("ENUM_STATUS_CONN.CONNECT");
                        // On success the WORK substatus is set too, because RunWork reads data
                        // only in that substatus.
                        result = this.Connect();
                        if (result)
                        {
                            MyLogger.Info("Connect " + m_device_rawdata.Name + " success");
                            Status = ENUM_STATUS_CONN.CONNECTED;
                            Substatus = ENUM_SUBSTATUS_CONN.WORK;
                        }
                        else
                        {
                            MyLogger.Error("Connect " + m_device_rawdata.Name + " failed");
                            Status = ENUM_STATUS_CONN.DISCONNECTED;
                        }
                    }
                    break;
                case ENUM_STATUS_CONN.CONNECTED:
                    {
                        // Cleared before the work step; RunWork sets it back to -1 if the read
                        // fails.
                        m_device_rawdata.DeviceErrorCode = 0;
                        result = RunWork();
                        // A failed RunWork or a cleared Enable sends the machine to DISCONNECT,
                        // which closes the driver at the next call.
                        if (!result)
                            Status = ENUM_STATUS_CONN.DISCONNECT;
                        if (!Enable)
                            Status = ENUM_STATUS_CONN.DISCONNECT;
                    }
                    break;
                case ENUM_STATUS_CONN.DISCONNECT:
                    {
                        MyLogger.Warn("ENUM_STATUS_CONN.DISCONNECT");
                        this.DisConnect();
                        // No immediate retry: DISCONNECTED waits before moving back to CONNECT.
                        Status = ENUM_STATUS_CONN.DISCONNECTED;
                    }
                    break;
                case ENUM_STATUS_CONN.DISCONNECTED:
                    {
                        MyLogger.Warn("ENUM_STATUS_CONN.DISCONNECTED");
                        // Marked bad on every call in this state, but only in the raw device; the
                        // output copy is refreshed only from RunWork.
                        m_device_rawdata.DeviceErrorCode = -1;
                        tick = DateTime.Now.Ticks;
                        // With Enable false the machine stays disconnected until Enable is set
                        // again.
                        if (Enable) //定时尝试重联
                        {
                            long cost = tick - m_lastStatusTicks;//100ns
                            // Ticks are 100 ns, so dividing by 10, 1000 and 1000 yields whole
                            // seconds: 52,000,000 ticks since m_lastStatusTicks gives 5 and
                            // triggers CONNECT, while 49,000,000 gives 4 and waits.
                            long cost_ms = cost / 10 / 1000 / 1000;
                            MyLogger.Info($"{cost_ms} s reconn");
                            if (cost_ms >= 5)
                            {
                                Status = ENUM_STATUS_CONN.CONNECT;
                            }
                        }
                    }
                    break;
                case ENUM_STATUS_CONN.RECONNECT:
                    {
                        MyLogger.Warn("ENUM_STATUS_CONN.RECONNECT");
                        // Same steps as DISCONNECT: close the driver, then wait in DISCONNECTED.
                        this.DisConnect();
                        Status = ENUM_STATUS_CONN.DISCONNECTED;
                    }
                    break;
                default:
                    MyLogger.Error("ENUM_STATUS_CONN.default");
                    break;
                    #endregion
            }


            return false;
        }
        private bool RunWork()
        {
            // Returns false only when the raw read fails, which Run turns into DISCONNECT; any
            // other substatus is logged and counted as success.
            switch (m_substatus)
            {
                #region 状态机对数据的各个操作
                case ENUM_SUBSTATUS_CONN.WORK:
                    {
                        #region  1 发包
                        // Runs first in every cycle, so it runs even when the read below then
                        // fails.
                        DequeueMission();
                        #endregion
                        #region 2 更新
                        var result = ReadRawValue();
                        if (!result) //读到错误
                        {
                            m_device_rawdata.DeviceErrorCode = -1;
                            // Publishes the -1 error code to the output copy before returning, so
                            // readers see the device as bad; tag values copied are whatever the
                            // raw device still holds.
                            this.UpdateOutValue();//设置device为bad
                            return false; //导致状态机重连
                        }
                        else
                        {
                            m_device_rawdata.DeviceErrorCode = 0;
                        }
                        // Runs before the copy so the daily reset reaches the output in this same
                        // cycle.
                        ClearForNewDay();
                        // Alarm results from the previous cycle's CheckTagAlarm are copied here,
                        // so output alarm states lag the raw values by one cycle.
                        this.UpdateOutValue(); //至少要设置device为good
                        #endregion           
                        #region 3 报警判断
                        // Evaluated on the raw device after the copy and without taking the lock.
                        CheckTagAlarm();
                        #endregion
                    }
                    break;
                #endregion
                default:
                    MyLogger.Error("ENUM_SUBSTATUS_CONN.default");
                    break;
            }

            return true;
        }
    }
}
