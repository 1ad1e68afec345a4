/*
 * Produces the values of system tags in one tag group, checks their alarms, and publishes the
 * result to a separate output group. The values are a heartbeat counter, per-device communication
 * status, the current date and time split into parts, and the box serial number. task_work calls
 * Init once, then calls Run about once per second until the token is cancelled. Each Run goes in
 * order: ReadRawValue updates the raw group, ClearForNewDay and CheckTagAlarm work on it, and
 * UpdateOutValue copies it into the output group under the write lock. Init must come first,
 * because it sets both groups that every later method uses.
 */
using HslCommunication;
using IxbeVex;

using System;
using System.Diagnostics;
using System.Threading;

namespace JalmeBex
{
    internal class StateMachineDataSysTag : StateMachineDataBase
    {
        /// <summary>
        /// Working group: the Update* methods write into it, alarms are evaluated on it, and GetBox
        /// reads the box from it.
        /// </summary>
        private MySysTagGroup m_sysgroup_rawdata;
        /// <summary>
        /// Separate instance made by CloneWithNewParent, so raw updates do not show here until
        /// UpdateOutValue copies them.
        /// </summary>
        private MySysTagGroup m_sysgroup_out;

        public MySysTagGroup GetSelf() { return m_sysgroup_rawdata; }

        public override MyBox GetBox()
        {
            return m_sysgroup_rawdata.GetBox();
        }


        /// <summary>
        /// Stores the token and the raw group, then builds the output clone; the raw group must be
        /// set before ReadRawValue, since every Update* method reads it. Returns true whatever
        /// ReadRawValue reports.
        /// </summary>
        public bool Init(MySysTagGroup sysgroup, CancellationToken token)
        {
            m_token = token;
            m_sysgroup_rawdata = sysgroup;
            m_sysgroup_out = sysgroup.CloneWithNewParent();
            bool isok = ReadRawValue();
            if (!isok)
            {
                // The output group is copied here only when ReadRawValue reports failure;
                // otherwise it stays as cloned until the first Run.
                UpdateOutValue();
            }

            return true;
        }
        /// <summary>
        /// System tags are produced locally, so there is no link to open; this method, DisConnect
        /// and ReConnect return true without doing anything.
        /// </summary>
        public bool Connect()
        {
            return true;
        }
        public bool DisConnect()
        {
            return true;
        }

        public bool ReConnect()
        {
            return true;
        }

        /// <summary>
        /// Compares only the day of the month with LastDay. For example, if LastDay is 14 and today
        /// is the 15th, every alarm counter and timestamp on every raw tag is cleared, and LastDay
        /// becomes 15 so later calls that day do nothing.
        /// </summary>
        public void ClearForNewDay()
        {
            if (System.DateTime.Now.Day != this.LastDay)
            {
                MyLogger.Info("ClearForNewDay", "ClearForNewDay");
                foreach (var item in this.m_sysgroup_rawdata.TagList.Values)
                {
                    item.AlarmHH.AlmTimes = 0;
                    item.AlarmH.AlmTimes = 0;
                    item.AlarmL.AlmTimes = 0;
                    item.AlarmLL.AlmTimes = 0;
                    item.AlarmEQ.AlmTimes = 0;

                    item.AlarmHH.RstTimes = 0;
                    item.AlarmH.RstTimes = 0;
                    item.AlarmL.RstTimes = 0;
                    item.AlarmLL.RstTimes = 0;
                    item.AlarmEQ.RstTimes = 0;

                    item.AlarmHH.AlmTime = "";
                    item.AlarmH.AlmTime = "";
                    item.AlarmL.AlmTime = "";
                    item.AlarmLL.AlmTime = "";
                    item.AlarmEQ.AlmTime = "";

                    item.AlarmHH.RstTime = "";
                    item.AlarmH.RstTime = "";
                    item.AlarmL.RstTime = "";
                    item.AlarmLL.RstTime = "";
                    item.AlarmEQ.RstTime = "";
                }


                LastDay = System.DateTime.Now.Day;
            }
        }
        /// <summary>
        /// Runs each alarm in a fixed order: decide whether it is alarmed, then whether this is the
        /// first occurrence, then let it add to ToPostList, then hand ToPostList to ToSend. The try
        /// wraps the whole loop, so an exception on one tag skips all tags after it for this cycle.
        /// </summary>
        public void CheckTagAlarm()
        {
            try
            {

                foreach (var item in this.m_sysgroup_rawdata.TagList.Values)
                {
                    switch (item.DataType)
                    {
                        // A Bool tag is checked only against its equality alarm, and its four
                        // level alarms are switched off on every pass.
                        case DataType.Bool:
                            item.AlarmEQ.CheckAlarm_IsAlarmed();
                            item.AlarmEQ.CheckAlarm_IsFirst();
                            item.AlarmEQ.CheckAlarm_Send(ToPostList);
                            ToSend(ToPostList);

                            item.AlarmHH.Enable = false;
                            item.AlarmH.Enable = false;
                            item.AlarmL.Enable = false;
                            item.AlarmLL.Enable = false;

                            break;
                        // String tags take no alarm checks.
                        case DataType.String:
                            break;
                        default:
                            // Numeric tags: all four level alarms are evaluated before any of them
                            // sends, then each sends in the order HH, H, L, LL, and the equality
                            // alarm is handled last.
                            item.AlarmHH.CheckAlarm_IsAlarmed();
                            item.AlarmH.CheckAlarm_IsAlarmed();
                            item.AlarmL.CheckAlarm_IsAlarmed();
                            item.AlarmLL.CheckAlarm_IsAlarmed();

                            item.AlarmHH.CheckAlarm_IsFirst();
                            item.AlarmH.CheckAlarm_IsFirst();
                            item.AlarmL.CheckAlarm_IsFirst();
                            item.AlarmLL.CheckAlarm_IsFirst();

                            {
                                item.AlarmHH.CheckAlarm_Send(ToPostList);
                                ToSend(ToPostList);
                            }
                            {
                                item.AlarmH.CheckAlarm_Send(ToPostList);

                                ToSend(ToPostList);
                            }
                            {
                                item.AlarmL.CheckAlarm_Send(ToPostList);

                                ToSend(ToPostList);
                            }
                            {
                                item.AlarmLL.CheckAlarm_Send(ToPostList);

                                ToSend(ToPostList);
                            }

                            item.AlarmEQ.CheckAlarm_IsAlarmed();
                            item.AlarmEQ.CheckAlarm_IsFirst();
                            item.AlarmEQ.CheckAlarm_Send(ToPostList);
                            ToSend(ToPostList);
                            break;
                    }

                }

            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message, "CheckTagAlarm");
            }
        }

        /// <summary>
        /// Works on the statemachine and group passed in, not on this instance's fields. If Init
        /// returns false, the method exits before Status and Enable are set.
        /// </summary>
        public void task_work(CancellationToken token,StateMachineDataSysTag statemachine, MySysTagGroup mySysTagGroup)
        {
            bool isok = false;
            MyLogger.Warn("start driver:  " + mySysTagGroup.Name);



            Stopwatch sw = new Stopwatch();
            try
            {
                isok = statemachine.Init(mySysTagGroup, token);
                if (!isok)
                {
                    return;
                }
                statemachine.Status = ENUM_STATUS_CONN.CONNECTED;
                statemachine.Enable = true;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // The stopwatch is restarted every cycle, so it times only this Run plus
                        // any sleep in the catch.
                        sw.Reset();
                        sw.Start();
                        statemachine.Run();
                    }
                    catch (Exception e)
                    {
                        MyLogger.Error("exception0 " + e.Message);
                        if (e.InnerException != null)
                        {
                            MyLogger.Error(e.InnerException.ToString());
                        }
                        // This sleep is counted in the stopwatch. After a failure at 50 ms, about
                        // 1050 ms have elapsed, so the finally block adds no further wait.
                        Thread.Sleep(1000);
                    }
                    finally
                    {
                        sw.Stop();
                        // Pads the cycle to 1000 ms. If Run took 300 ms, the loop sleeps 700 ms;
                        // if it took 1200 ms, it does not sleep.
                        long sleeptime = 1000 - sw.ElapsedMilliseconds;
                        if (sleeptime > 0)
                        {
                            Thread.Sleep((int)sleeptime);
                        }
                        // The stopwatch is stopped before the padding sleep, so this warns only
                        // when Run itself, plus any error sleep, took longer than 3000 ms.
                        if (sw.ElapsedMilliseconds > 1000 * 3)
                        {
                            MyLogger.Warn($"{mySysTagGroup.Name} cycle time too long : {sw.ElapsedMilliseconds} ms");
                        }
                    }
                }

                // Reached only after cancellation; an exception escaping Init skips it and lands
                // in the outer catch.
                DisConnect();

            }
            catch (Exception e)
            {
                MyLogger.Error("exception1 " + e.Message);
            }
            finally
            {
                MyLogger.Warn("exit task driver:  sysgroup " + mySysTagGroup.Name);
            }
        }

        public void RefeshData()
        {
            foreach (var item in this.m_sysgroup_rawdata.TagList.Values)
            {
                switch (item.Name)
                {
                    case "$Heart":
                        {
                        }
                        break;
                    default:
                        break;
                }
            }
        }


        /// <summary>
        /// Copies the box serial number into the "$sn" tag and marks it good. Returns false without
        /// changes if the tag is missing.
        /// </summary>
        public bool UpdateSN()
        {
            string now;
            DateTime dt = DateTime.Now;
            now = dt.ToString("yyyy-MM-dd HH:mm:ss");

            MyTag myTag;
            bool gotit;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$sn", out myTag);
            if (!gotit) return false;

            // The tag's Value must hold an OperateResult<string>; with any other type, `as` yields
            // null and the next line throws.
            HslCommunication.OperateResult<string> v = myTag.Value as OperateResult<string>;
            v.Content = GetBox().SN;
            v.ErrorCode = 0;

            myTag.GoodTimes += 1;
            myTag.UpdateTime = now;

            return true;
        }

        /// <summary>
        /// Fills "$Year" through "$Second" in that order, each with a good count increment and the
        /// same timestamp text. The first missing tag stops the method with false, and the tags
        /// before it keep their new values.
        /// </summary>
        public bool UpdateTime()
        {
            string now;
            DateTime dt = DateTime.Now;
            now = dt.ToString("yyyy-MM-dd HH:mm:ss");

            MyTag myTag_Year;
            bool gotit;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Year", out myTag_Year);
            if (!gotit) return false;
            HslCommunication.OperateResult<ushort> v_Year = myTag_Year.Value as OperateResult<ushort>;
            v_Year.Content = (ushort)DateTime.Now.Year;
            v_Year.ErrorCode = 0;

            myTag_Year.GoodTimes += 1;
            myTag_Year.UpdateTime = now;

            MyTag myTag_Month;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Month", out myTag_Month);
            if (!gotit) return false;
            HslCommunication.OperateResult<ushort> v_Month = myTag_Month.Value as OperateResult<ushort>;
            v_Month.Content = (ushort)DateTime.Now.Month;
            v_Month.ErrorCode = 0;

            myTag_Month.GoodTimes += 1;
            myTag_Month.UpdateTime = now;

            MyTag myTag_Day;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Day", out myTag_Day);
            if (!gotit) return false;
            OperateResult<ushort> v_Day = myTag_Day.Value as OperateResult<ushort>;
            v_Day.Content = (ushort)DateTime.Now.Day;
            v_Day.ErrorCode = 0;

            myTag_Day.GoodTimes += 1;
            myTag_Day.UpdateTime = now;

            MyTag myTag_Hour;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Hour", out myTag_Hour);
            if (!gotit) return false;
            OperateResult<ushort> v_Hour = myTag_Hour.Value as OperateResult<ushort>;
            v_Hour.Content = (ushort)DateTime.Now.Hour;
            v_Hour.ErrorCode = 0;

            myTag_Hour.GoodTimes += 1;
            myTag_Hour.UpdateTime = now;

            MyTag myTag_Minute;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Minute", out myTag_Minute);
            if (!gotit) return false;
            OperateResult<ushort> v_Minute = myTag_Minute.Value as OperateResult<ushort>;
            v_Minute.Content = (ushort)DateTime.Now.Minute;
            v_Minute.ErrorCode = 0;

            myTag_Minute.GoodTimes += 1;
            myTag_Minute.UpdateTime = now;

            MyTag myTag_Second;
            gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Second", out myTag_Second);
            if (!gotit) return false;
            OperateResult<ushort> v_Second = myTag_Second.Value as OperateResult<ushort>;
            v_Second.Content = (ushort)DateTime.Now.Second;
            v_Second.ErrorCode = 0;

            myTag_Second.GoodTimes += 1;
            myTag_Second.UpdateTime = now;

            return true;
        }

        /// <summary>
        /// Advances "$Heart" by one per call through 1..60, then resets it to 0 on the call after
        /// it reaches 60. For example, 59 becomes 60, and the next call sets 0.
        /// </summary>
        public bool UpdateHeart()
        {
            MyTag myTag;
            bool gotit = m_sysgroup_rawdata.TagList.TryGetValue("$Heart", out myTag);
            if (!gotit)
            {
                return false;
            }
            OperateResult<ushort> v = myTag.Value as OperateResult<ushort>;
            if (v.Content < 60)
            {
                v.Content++;
                v.ErrorCode = 0;

                myTag.GoodTimes += 1;
                myTag.UpdateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); ;
            }
            else
            {
                // The reset leaves GoodTimes and UpdateTime unchanged, unlike the increment
                // branch.
                v.Content = 0;
            }


            return true;
        }

        /// <summary>
        /// Reports each device's link state on tags named in four dot-separated parts, such as
        /// "$drv.ch.dev.CommStatus". The driver, channel and device names are looked up in turn in
        /// the box's tree. Tags with another shape, or with names not found in the tree, are
        /// skipped.
        /// </summary>
        public void UpdateCommStatus()
        {
            MyBox mybox = GetBox();
            bool found = false;

            foreach (var item in this.m_sysgroup_rawdata.TagList.Values)
            {
                var itemName = item.Name;
                int startpos = itemName.IndexOf(".");
                if (startpos == -1) continue;
                var str = itemName.Split(".");
                if (str.Length != 4) continue;
                // Every "$" is removed from the first part, so "$drv" is looked up as "drv".
                string drivername = str[0].Replace("$", "");
                string channelname = str[1];
                string devicename = str[2];
                string variablename = str[3];

                // The last part matches case-insensitively, so "CommStatus" and "commstatus" both
                // qualify.
                if (variablename.ToLower() != "commstatus") continue;

                MyDriver myDriver;
                found = mybox.DriverList.TryGetValue(drivername, out myDriver);
                if (!found) continue;

                MyChannel myChannel;
                found = myDriver.ChannelList.TryGetValue(channelname, out myChannel);
                if (!found) continue;

                MyDevice myDevice;
                found = myChannel.DeviceList.TryGetValue(devicename, out myDevice);
                if (!found) continue;


                // The tag is true when the device's error code is 0 and false otherwise. Either
                // way the read counts as good, because the tag itself was produced without error.
                if (myDevice.DeviceErrorCode == 0)
                {
                    OperateResult<bool> v = item.Value as OperateResult<bool>;
                    v.Content = true;
                    v.ErrorCode = 0;

                    item.GoodTimes += 1;
                    item.UpdateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); ;
                }
                else
                {
                    OperateResult<bool> v = item.Value as OperateResult<bool>;
                    v.Content = false;
                    v.ErrorCode = 0;

                    item.GoodTimes += 1;
                    item.UpdateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); ;
                }
            }

        }

        /// <summary>
        /// Runs the heartbeat, comm status, time and serial updates in that order. Their individual
        /// false results are ignored, so this always reports success.
        /// </summary>
        public bool ReadRawValue()
        {
            UpdateHeart();

            UpdateCommStatus();
            UpdateTime();
            UpdateSN();

            return true;
        }
        /// <summary>
        /// Copies value, counters, enable, deadband and each alarm's state, times, counts, enable
        /// and setpoint from every raw tag to the output tag with the same name. Tags missing from
        /// the output group, or holding a null value, are skipped.
        /// </summary>
        public void UpdateOutValue()
        {
            try
            {
                bool isok = false;
                // The lock is held for the whole copy, so any code that takes the same lock for
                // reading sees either the previous snapshot or the complete new one.
                ReaderLockSlim.EnterWriteLock();
                foreach (var item in m_sysgroup_rawdata.TagList.Values)
                {
                    MyTag out_myTag;
                    isok = m_sysgroup_out.TagList.TryGetValue(item.Name, out out_myTag);
                    if (isok == false) continue;
                    if (out_myTag == null) continue;
                    if (item.Value == null) continue;
                    out_myTag.SetValue(item.Value);
                    out_myTag.UpdateTime = item.UpdateTime;
                    out_myTag.GoodTimes = item.GoodTimes;
                    out_myTag.BadTimes = item.BadTimes;
                    out_myTag.Enable = item.Enable;
                    out_myTag.Deadband = item.Deadband;
                    out_myTag.AlarmHH.Alm = item.AlarmHH.Alm;
                    out_myTag.AlarmH.Alm = item.AlarmH.Alm;
                    out_myTag.AlarmL.Alm = item.AlarmL.Alm;
                    out_myTag.AlarmLL.Alm = item.AlarmLL.Alm;
                    out_myTag.AlarmEQ.Alm = item.AlarmEQ.Alm;
                    out_myTag.AlarmHH.AlmTime = item.AlarmHH.AlmTime;
                    out_myTag.AlarmH.AlmTime = item.AlarmH.AlmTime;
                    out_myTag.AlarmL.AlmTime = item.AlarmL.AlmTime;
                    out_myTag.AlarmLL.AlmTime = item.AlarmLL.AlmTime;
                    out_myTag.AlarmEQ.AlmTime = item.AlarmEQ.AlmTime;
                    out_myTag.AlarmHH.AlmTimes = item.AlarmHH.AlmTimes;
                    out_myTag.AlarmH.AlmTimes = item.AlarmH.AlmTimes;
                    out_myTag.AlarmL.AlmTimes = item.AlarmL.AlmTimes;
                    out_myTag.AlarmLL.AlmTimes = item.AlarmLL.AlmTimes;
                    out_myTag.AlarmEQ.AlmTimes = item.AlarmEQ.AlmTimes;

                    out_myTag.AlarmHH.Enable = item.AlarmHH.Enable;
                    out_myTag.AlarmH.Enable = item.AlarmH.Enable;
                    out_myTag.AlarmL.Enable = item.AlarmL.Enable;
                    out_myTag.AlarmLL.Enable = item.AlarmLL.Enable;
                    out_myTag.AlarmEQ.Enable = item.AlarmEQ.Enable;
                    out_myTag.AlarmHH.SV = item.AlarmHH.SV;
                    out_myTag.AlarmH.SV = item.AlarmH.SV;
                    out_myTag.AlarmL.SV = item.AlarmL.SV;
                    out_myTag.AlarmLL.SV = item.AlarmLL.SV;
                    out_myTag.AlarmEQ.SV = item.AlarmEQ.SV;

                    out_myTag.AlarmHH.RstTime = item.AlarmHH.RstTime;
                    out_myTag.AlarmH.RstTime = item.AlarmH.RstTime;
                    out_myTag.AlarmL.RstTime = item.AlarmL.RstTime;
                    out_myTag.AlarmLL.RstTime = item.AlarmLL.RstTime;
                    out_myTag.AlarmEQ.RstTime = item.AlarmEQ.RstTime;
                    out_myTag.AlarmHH.RstTimes = item.AlarmHH.RstTimes;
                    out_myTag.AlarmH.RstTimes = item.AlarmH.RstTimes;
                    out_myTag.AlarmL.RstTimes = item.AlarmL.RstTimes;
                    out_myTag.AlarmLL.RstTimes = item.AlarmLL.RstTimes;
                    out_myTag.AlarmEQ.RstTimes = item.AlarmEQ.RstTimes;

                }

            }
            catch (Exception e)
            {
                MyLogger.Error(e.Message, "UpdateOutValue");
            }
            finally
            {
                ReaderLockSlim.ExitWriteLock();
            }
        }
        /// <summary>
        /// The daily reset and the alarm check run only after a successful read. The output group
        /// is refreshed on both paths, so it always reflects this cycle's raw values.
        /// </summary>
        public bool Run()
        {
            bool isok = ReadRawValue();
            if (isok == false)
            {
                UpdateOutValue();
                return false;
            }

            ClearForNewDay();
            CheckTagAlarm();

            UpdateOutValue();

            return true;
        }

        private bool RunWork() { return false; }


    }
}
