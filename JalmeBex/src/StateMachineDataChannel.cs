/*
 * Runs one acquisition channel as a polled connection state machine. task_work initialises it and
 * then calls Run about once per second until the token is cancelled. Run moves through CONNECT,
 * CONNECTED, DISCONNECT, DISCONNECTED and RECONNECT using the inherited Status. While CONNECTED it
 * has the driver bulk-read, resets daily alarm counters, copies the data into a separate out
 * channel and evaluates tag alarms. The raw channel is worked on without a lock, while the out
 * clone, which GetValue and GetBox expose, is written under the write lock and read under the read
 * lock. That lock exists only after Init succeeds.
 */
using IxbeVex;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace JalmeBex
{
    /// <summary>
    /// Holds the raw and out channel pair plus the token, driver and lock that Init sets up.
    /// Status, Substatus, Enable, LastDay, ToPostList, RealDriver and m_lastStatusTicks are
    /// inherited from StateMachineDataBase.
    /// </summary>
    class StateMachineDataChannel : StateMachineDataBase
    {
        /// <summary>
        /// Channel handed to the driver in Init. Reads, daily resets and alarm checks all work on
        /// this tree, and none of them takes the lock.
        /// </summary>
        MyChannel m_channel_rawdata;        
        /// <summary>
        /// Clone of the raw channel under a new parent. It receives copies of raw tag data in
        /// UpdateOutValue and is the tree callers read, so access should go through ReaderLockSlim.
        /// </summary>
        public MyChannel m_channel_out;

        /// <summary>
        /// Returns the out clone itself and takes no lock, unlike GetValue.
        /// </summary>
        public MyChannel GetSelf()
        {
            return m_channel_out;
        }
        /// <summary>
        /// Delegates to the out channel, so it cannot be used before Init has created that clone.
        /// </summary>
        public override MyBox GetBox()
        {
            return m_channel_out.GetBox();
        }
        /// <summary>
        /// Must succeed before any other member is used: it clones the out channel, picks a driver
        /// from the parent driver's DriverType and binds the driver to the raw channel, and creates
        /// the lock last. It returns false when no driver matches that type or when any step
        /// throws; in either case the lock is never created.
        /// </summary>
        public bool Init(MyChannel channel, CancellationToken token)
        {
            try
            {
                m_token = token;
                m_channel_rawdata = channel;
                m_channel_out = channel.CloneWithNewParent() as MyChannel;
                // The parent is cast with as, so a parent that is not a MyDriver gives null, the
                // next line throws, and the catch turns that into false.
                var driver = m_channel_rawdata.MyParent as MyDriver;

                RealDriver = MyDataSrc.NewRealDriver(driver.DriverType);
                
                if (RealDriver == null)
                {
                    return false;
                }

                // Only the raw channel is given to the driver; within this class the out clone
                // changes only through UpdateOutValue.
                RealDriver.BulkInit(m_channel_rawdata);
                this.ReaderLockSlim = new ReaderWriterLockSlim();
                return true;
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Finds a tag by device, group and tag name in the out channel under the read lock, and a
        /// null at any level of the ?. chain gives null. channelname is not used because this
        /// instance holds a single channel. The returned tag is the live out object, so its fields
        /// can change in the next UpdateOutValue once the lock is released.
        /// </summary>
        public MyTag GetValue(string channelname, string devicename, string groupname, string tagname)
        {            
            var b = false;
            try
            {                
                this.ReaderLockSlim.EnterReadLock();
                
                
               
                var tag = m_channel_out?.GetDevice(devicename)?.GetGroup(groupname)?.GetTag(tagname);
                
                return tag;
            }
            catch (Exception ex)
            {
                MyLogger.Error("GetValue " + ex.Message);
                return null;
            }
            finally
            {
                this.ReaderLockSlim.ExitReadLock();
            }
        }

        #region 每天重置
        /// <summary>
        /// Compares only the day of the month with LastDay, so it acts on the first call after the
        /// date changes. For example, with LastDay 14 and today the 15th, it clears every raw tag's
        /// five alarm counts and times, sets LastDay to 15, and does nothing on later calls that
        /// day. Alm, SV and Enable are left as they are. The zeros reach the out channel when
        /// UpdateOutValue copies AlmTimes, AlmTime, RstTimes and RstTime.
        /// </summary>
        public void ClearForNewDay()
        {
            if (DateTime.Now.Day != LastDay)//第二天
            {
                MyLogger.Info("ClearForNewDay");
                var b = false;
                foreach (var dev in m_channel_rawdata.DeviceList.Values)/////重置dst外表之外的所有报警次数
                {
                    foreach (var group in dev.GroupList.Values)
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
                }

                // The day is recorded only after every tag is cleared. An exception in the loop
                // propagates to task_work and leaves the day unmarked, so the reset is tried again
                // on the next cycle.
                LastDay = DateTime.Now.Day;
            }
        }
        #endregion

        /// <summary>
        /// Evaluates alarms on the raw tags, without the lock. Each alarm runs
        /// CheckAlarm_IsAlarmed, then CheckAlarm_IsFirst, then CheckAlarm_Send, and ToSend is
        /// called on ToPostList after every Send. An exception from any tag is logged and ends the
        /// pass, so later tags are not checked until the next call.
        /// </summary>
        public void CheckTagAlarm()
        {
            if (m_channel_rawdata == null)
            {
                return;
            }
            if (m_channel_rawdata.DeviceList == null)
            {
                return;
            }
            try
            {

                var b = false;
                foreach (var dev in m_channel_rawdata.DeviceList.Values)
                {
                    foreach (var group in dev.GroupList.Values)
                    {
                        if (group.TagList != null)
                        {
                            foreach (var tag in group.TagList.Values)
                            {
                                // Bool tags use only the EQ alarm, String tags get no alarm
                                // checks, and every other type runs HH, H, L and LL and then EQ.
                                switch (tag.DataType)
                                {
                                    case DataType.Bool:
                                        tag.AlarmEQ.CheckAlarm_IsAlarmed();
                                        tag.AlarmEQ.CheckAlarm_IsFirst();
                                        tag.AlarmEQ.CheckAlarm_Send(this.ToPostList);
                                        ToSend(this.ToPostList);
                                        // These flags are cleared on every pass, so enabling a
                                        // Bool tag's limit alarms elsewhere lasts only until the
                                        // next check.
                                        tag.AlarmHH.Enable = false;
                                        tag.AlarmH.Enable = false;
                                        tag.AlarmL.Enable = false;
                                        tag.AlarmLL.Enable = false;

                                        break;
                                    case DataType.String:
                                        break;
                                    default:
                                        // For the limit alarms each phase runs across all four
                                        // before the next phase starts, while EQ runs its three
                                        // steps back to back afterwards.
                                        tag.AlarmHH.CheckAlarm_IsAlarmed();
                                        tag.AlarmH.CheckAlarm_IsAlarmed();
                                        tag.AlarmL.CheckAlarm_IsAlarmed();
                                        tag.AlarmLL.CheckAlarm_IsAlarmed();

                                        tag.AlarmHH.CheckAlarm_IsFirst();
                                        tag.AlarmH.CheckAlarm_IsFirst();
                                        tag.AlarmL.CheckAlarm_IsFirst();
                                        tag.AlarmLL.CheckAlarm_IsFirst();

                                        tag.AlarmHH.CheckAlarm_Send(this.ToPostList);
                                        ToSend(this.ToPostList);
                                        tag.AlarmH.CheckAlarm_Send(this.ToPostList);
                                        ToSend(this.ToPostList);
                                        tag.AlarmL.CheckAlarm_Send(this.ToPostList);
                                        ToSend(this.ToPostList);
                                        tag.AlarmLL.CheckAlarm_Send(this.ToPostList);
                                        ToSend(this.ToPostList);

                                        tag.AlarmEQ.CheckAlarm_IsAlarmed();
                                        tag.AlarmEQ.CheckAlarm_IsFirst();
                                        tag.AlarmEQ.CheckAlarm_Send(this.ToPostList);
                                        ToSend(this.ToPostList);
                                        break;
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
        }

        /// <summary>
        /// Copies raw tag data into the out tags with the same device, group and tag names while
        /// holding the write lock, so a GetValue lookup cannot run during the copy. Raw items with
        /// no counterpart in the out tree are skipped, and a raw tag whose Value is null leaves its
        /// out tag unchanged. The copy covers the value, update time, good and bad counts, Enable
        /// and Deadband, and for all five alarms Alm, AlmTime, AlmTimes, Enable, SV, RstTime and
        /// RstTimes.
        /// </summary>
        public void UpdateOutValue()
        {
            // These checks return before the try, so the finally never calls ExitWriteLock on a
            // lock that was not entered.
            if (m_channel_rawdata == null)
            {
                return;
            }
            if (m_channel_out == null)
            {
                return;
            }
            if (m_channel_rawdata.DeviceList == null)
            {
                return;
            }
            
            try
            {
                var b = false;
                this.ReaderLockSlim.EnterWriteLock();

                foreach (var dev in m_channel_rawdata.DeviceList.Values)
                {
                    MyDevice out_dev;
                    b = m_channel_out.DeviceList.TryGetValue(dev.Name, out out_dev);
                    if (b)
                    {
                        foreach (var group in dev.GroupList.Values)
                        {
                            MyGroup out_group;
                            b = out_dev.GroupList.TryGetValue(group.Name, out out_group);
                            if (b)
                            {
                                if (group.TagList != null)
                                {
                                    foreach (var tag in group.TagList.Values)
                                    {
                                        MyTag out_tag;
                                        b = out_group.TagList.TryGetValue(tag.Name, out out_tag);
                                        if (b)
                                        {
                                            if (out_tag != null)
                                            {
                                                if (tag.Value != null)
                                                {
                                                    // When the raw type has changed, the out tag takes
                                                    // the new type and a fresh value object from the raw
                                                    // tag's NewValue, so its value is replaced to match
                                                    // before SetValue runs.
                                                    if (out_tag.DataType != tag.DataType)
                                                    {
                                                        out_tag.DataType = tag.DataType;
                                                        out_tag.Value = tag.NewValue();
                                                    }
                                                    out_tag.SetValue(tag.Value);
                                                    out_tag.UpdateTime = tag.UpdateTime;
                                                    out_tag.GoodTimes = tag.GoodTimes;
                                                    out_tag.BadTimes = tag.BadTimes;
                                                    out_tag.Enable = tag.Enable;
                                                    out_tag.Deadband = tag.Deadband;
                                                    out_tag.AlarmHH.Alm = tag.AlarmHH.Alm;
                                                    out_tag.AlarmH.Alm = tag.AlarmH.Alm;
                                                    out_tag.AlarmL.Alm = tag.AlarmL.Alm;
                                                    out_tag.AlarmLL.Alm = tag.AlarmLL.Alm;
                                                    out_tag.AlarmEQ.Alm = tag.AlarmEQ.Alm;

                                                    out_tag.AlarmHH.AlmTime = tag.AlarmHH.AlmTime;
                                                    out_tag.AlarmH.AlmTime = tag.AlarmH.AlmTime;
                                                    out_tag.AlarmL.AlmTime = tag.AlarmL.AlmTime;
                                                    out_tag.AlarmLL.AlmTime = tag.AlarmLL.AlmTime;
                                                    out_tag.AlarmEQ.AlmTime = tag.AlarmEQ.AlmTime;

                                                    out_tag.AlarmHH.AlmTimes = tag.AlarmHH.AlmTimes;
                                                    out_tag.AlarmH.AlmTimes = tag.AlarmH.AlmTimes;
                                                    out_tag.AlarmL.AlmTimes = tag.AlarmL.AlmTimes;
                                                    out_tag.AlarmLL.AlmTimes = tag.AlarmLL.AlmTimes;
                                                    out_tag.AlarmEQ.AlmTimes = tag.AlarmEQ.AlmTimes;

                                                    out_tag.AlarmHH.Enable = tag.AlarmHH.Enable;
                                                    out_tag.AlarmH.Enable = tag.AlarmH.Enable;
                                                    out_tag.AlarmL.Enable = tag.AlarmL.Enable;
                                                    out_tag.AlarmLL.Enable = tag.AlarmLL.Enable;
                                                    out_tag.AlarmEQ.Enable = tag.AlarmEQ.Enable;

                                                    out_tag.AlarmHH.SV = tag.AlarmHH.SV;
                                                    out_tag.AlarmH.SV = tag.AlarmH.SV;
                                                    out_tag.AlarmL.SV = tag.AlarmL.SV;
                                                    out_tag.AlarmLL.SV = tag.AlarmLL.SV;
                                                    out_tag.AlarmEQ.SV = tag.AlarmEQ.SV;

                                                    out_tag.AlarmHH.RstTime = tag.AlarmHH.RstTime;
                                                    out_tag.AlarmH.RstTime = tag.AlarmH.RstTime;
                                                    out_tag.AlarmL.RstTime = tag.AlarmL.RstTime;
                                                    out_tag.AlarmLL.RstTime = tag.AlarmLL.RstTime;
                                                    out_tag.AlarmEQ.RstTime = tag.AlarmEQ.RstTime;

                                                    out_tag.AlarmHH.RstTimes = tag.AlarmHH.RstTimes;
                                                    out_tag.AlarmH.RstTimes = tag.AlarmH.RstTimes;
                                                    out_tag.AlarmL.RstTimes = tag.AlarmL.RstTimes;
                                                    out_tag.AlarmLL.RstTimes = tag.AlarmLL.RstTimes;
                                                    out_tag.AlarmEQ.RstTimes = tag.AlarmEQ.RstTimes;
                                                }
                                                
                                            }


                                        }

                                    }
                                }
                            }
                        }
                    }

                }   
            }
            catch (Exception ex)
            {
                // An exception stops the rest of the copy for this cycle, and the finally still
                // releases the write lock.
                MyLogger.Error(ex.Message);
            }
            finally
            {
                this.ReaderLockSlim.ExitWriteLock();
            }

        }

        /// <summary>
        /// Performs one bulk read through the driver bound in Init. An exception is logged and
        /// reported as false, the same result as a failed read, and RunWork treats both as a
        /// communication error.
        /// </summary>
        public bool ReadRawValue()
        {
            try
            {
                return this.RealDriver.BulkReadChannel();
            }
            catch (Exception ex)
            {
                MyLogger.Error("ReadRawValue exception " + ex.Message);
                return false;
            }

        }
       
        /// <summary>
        /// Exceptions become false, so Run only has to test the result to choose between CONNECTED
        /// and DISCONNECTED.
        /// </summary>
        public bool Connect()
        {
            try
            {
                return this.RealDriver.Connect();
            }
            catch (Exception ex)
            {
                MyLogger.Error("DisConnect exception " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Closes through the driver's Close. It is used when leaving CONNECTED through DISCONNECT
        /// or RECONNECT, and when task_work ends.
        /// </summary>
        public bool DisConnect()
        {
            try
            {
                return this.RealDriver.Close();
            }
            catch (Exception ex)
            {
                MyLogger.Error("DisConnect exception " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns true whatever DisConnect and Connect report and leaves Status unchanged, so
        /// Run's state machine is not told about this reconnect.
        /// </summary>
        public bool ReConnect()
        {
            DisConnect();
            Connect();
            return true;
        }

        /// <summary>
        /// Worker body for one channel. It initialises the given state machine, starts it in
        /// CONNECT with Enable set, and runs it roughly once per 1000 ms until the token is
        /// cancelled, then disconnects. If Init fails it returns at once and logs only the exit
        /// message. Cancellation is checked only at the top of the loop, so stopping can wait for
        /// the current Run plus its padding sleep.
        /// </summary>
        public void task_work(CancellationToken token, StateMachineDataChannel statemachine, MyChannel channel)
        {
            MyLogger.Warn($"start driver:  channel {channel.Name}");            
            var b = false;
            var sw = new Stopwatch();
            try
            {
                b = statemachine.Init(channel, token);
                if (!b )
                {
                    return;
                }
                statemachine.Status = ENUM_STATUS_CONN.CONNECT;
               
                statemachine.Enable = true;
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        sw.Reset();
                        sw.Start();

                        statemachine.Run();
                    }
                    catch (Exception ex)
                    {
                        MyLogger.Error(ex.Message);
                        if(ex.InnerException != null)
                        {
                            MyLogger.Error(ex.InnerException.ToString());
                        }
                        
                        // This pause happens before the stopwatch stops, so the elapsed time is
                        // already over 1000 ms and the finally adds no further sleep.
                        Thread.Sleep(1000);
                    }
                    finally
                    {
                        sw.Stop();
                        // Pads each cycle to 1000 ms. A Run taking 300 ms gives itms 700 and a 700
                        // ms sleep, while a Run taking 1200 ms gives -200 and no sleep. The
                        // stopwatch is stopped first, so the sleep itself is not counted.
                        var itms = 1000- sw.ElapsedMilliseconds;
                        if (itms > 0)
                        {
                            Thread.Sleep((int)itms);
                        }
                        // Only Run time, plus any error pause, is measured here. A cycle over 3000
                        // ms is logged but not interrupted.
                        if (sw.ElapsedMilliseconds > 3000)
                        {
                            MyLogger.Warn( $"{channel.Name} cycle time too long : {sw.ElapsedMilliseconds} ms");
                        }
                    }
                } // while (!token.IsCancellationRequested)
                // Reached only when the loop ends through cancellation; an Init failure returns
                // earlier without it.
                DisConnect();
            }
            catch (Exception b_ex)
            {
                MyLogger.Error(b_ex.Message);
            }
            finally
            {
                MyLogger.Warn($"exit task driver:  channel {channel.Name}");
            }
        }                
        
        /// <summary>
        /// Advances the connection state by one step per call. CONNECT tries the driver and moves
        /// to CONNECTED or DISCONNECTED. CONNECTED polls through RunWork and falls to DISCONNECT on
        /// failure or when Enable is cleared. DISCONNECT and RECONNECT close and move to
        /// DISCONNECTED. DISCONNECTED returns to CONNECT once 5 s have passed since
        /// m_lastStatusTicks while Enable is set. The return value is always false, and task_work
        /// ignores it.
        /// </summary>
        bool Run()
        {                        
            long Lastconntickms = 0;
            bool ret = false;
            long currenttickms = DateTime.Now.Ticks;
            /* 存在连续采集失败时，设备会进入阻塞状态，此时会触发再次连接                 
             * 连接过程出现异常，可能会触发 DISCONNECT，成功的话触发 CONNECTED
             * 
             */
            switch (m_status)
            {
                case ENUM_STATUS_CONN.CONNECT:
                    MyLogger.Info($"ENUM_STATUS_CONN.CONNECT");
                    if (Enable == false)
                    {
                        Status = ENUM_STATUS_CONN.DISCONNECT;
                        break;
                    }
                                        
                    ret = Connect();
                    if (ret == true)
                    {                        
                        MyLogger.Info($"Connect {m_channel_rawdata.Name} success");
                        Status = ENUM_STATUS_CONN.CONNECTED;
                        // A successful connect always restarts polling in NORMAL_WORK, the only
                        // substatus RunWork acts on.
                        Substatus = ENUM_SUBSTATUS_CONN.NORMAL_WORK;
                    }
                    else
                    {
                        MyLogger.Error($"Connect {m_channel_rawdata.Name} failed");
                        Status = ENUM_STATUS_CONN.DISCONNECTED;
                    }                    
                    break;
                case ENUM_STATUS_CONN.CONNECTED:
                    #region
                    ret = RunWork();
                    if (ret == false)
                    {
                        // The channel code mirrors RunWork's result: -1 after a failed read, and 0
                        // otherwise. That includes the unhandled-substatus path, where RunWork
                        // returns true without reading.
                        m_channel_rawdata.DeviceErrorCode = -1;
                        Status = ENUM_STATUS_CONN.DISCONNECT; //子状态机运行失败，进入重连状态机，避免频繁请求
                    }
                    else
                    {
                        m_channel_rawdata.DeviceErrorCode = 0;
                    }                    
                    // 通道的通讯状态也记到其下各设备上：系统标签 CommStatus 按设备读取
                    foreach (var dev in m_channel_rawdata.DeviceList.Values) dev.DeviceErrorCode = m_channel_rawdata.DeviceErrorCode;
                    // Checked after the poll, so clearing Enable lets the current cycle finish,
                    // and the connection closes on the next call through DISCONNECT.
                    if (Enable == false)
                    {
                        Status = ENUM_STATUS_CONN.DISCONNECT;
                        break;
                    }
                    #endregion
                    break;
                case ENUM_STATUS_CONN.DISCONNECT:
                    MyLogger.Warn("ENUM_STATUS_CONN.DISCONNECT");

                    DisConnect();
                    Status = ENUM_STATUS_CONN.DISCONNECTED;
                    break;
                case ENUM_STATUS_CONN.DISCONNECTED:
                    MyLogger.Warn($"ENUM_STATUS_CONN.DISCONNECTED");
                    ///如果不是重连状态，会在这里阻塞，比如界面禁用连接
                    currenttickms = DateTime.Now.Ticks;
                    // With Enable cleared the machine stays in DISCONNECTED indefinitely; setting
                    // Enable again lets the timer move it back to CONNECT.
                    if (Enable)
                    {
                        ///需要定时重连，如果网络故障，会导致禁用异常。可以改用超时事件驱动的方式触发重连
                        var interval = (currenttickms - m_lastStatusTicks);
                        // Ticks are 100 ns, so dividing by 10, 1000 and 1000 gives whole seconds.
                        // For example, 62,000,000 ticks is 6 s, which meets the 5 s threshold,
                        // while 45,000,000 ticks is 4 s and stays here. With task_work's 1 s
                        // cycle, this state logs about once a second while it waits.
                        var interval_ms = interval / 10 / 1000 / 1000;
                        MyLogger.Info($"{interval_ms} s reconn");
                        if (interval_ms >= 5)
                        {
                            Status = ENUM_STATUS_CONN.CONNECT;
                        }
                    }
                    break;

                // Does the same closing step as DISCONNECT and differs only in its log line; no
                // code in this class sets this state.
                case ENUM_STATUS_CONN.RECONNECT:
                    MyLogger.Warn("ENUM_STATUS_CONN.RECONNECT");                    
                    DisConnect();
                    Status = ENUM_STATUS_CONN.DISCONNECTED;
                    break;
                default:
                    MyLogger.Error("ENUM_STATUS_CONN.default");
                    break;

            }

            return false;
        }
        /// <summary>
        /// Runs one polling cycle, which does work only in NORMAL_WORK: queued work through
        /// DequeueMission, a bulk read, then on success the day reset, the copy to the out channel
        /// and the alarm checks. A failed read still copies the raw tags as they stand, skips the
        /// day reset and alarm checks, and returns false so Run disconnects. Because the copy comes
        /// before the alarm checks, changes CheckTagAlarm makes to raw tags, such as the Enable
        /// flags it clears on Bool tags, reach the out channel only on the next cycle's copy.
        /// </summary>
        bool RunWork()
        {
            ENUM_SUBSTATUS_CONN ssw = m_substatus;
            switch (ssw)///通道采集状态
            {
                case ENUM_SUBSTATUS_CONN.NORMAL_WORK:
                    #region 通道正在运行                    
                    DequeueMission();
                    
                    bool b = ReadRawValue();
                    if (b == false)
                    {
                        m_channel_rawdata.DeviceErrorCode = -1;
                        UpdateOutValue();
                        return false;
                    }
                    m_channel_rawdata.DeviceErrorCode = 0;
                    // Resetting before the copy lets the cleared counters appear in the out
                    // channel in the same cycle.
                    ClearForNewDay();
                    UpdateOutValue();
                    CheckTagAlarm();
                    return true;
                    #endregion
                default:
                    break;
            }
            // Any other substatus logs an error but returns true, so Run keeps the channel
            // CONNECTED with error code 0.
            MyLogger.Error("ENUM_SUBSTATUS_CONN.default");
            return true;
        }


    }
}
