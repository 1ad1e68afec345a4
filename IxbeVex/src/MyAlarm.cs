/*
 * Models one alarm level of a tag and turns its state into notification items. Three calls share
 * state through Alm, AlmLast and each destination's StartSeconds, AlmSended and RstSended.
 * CheckAlarm_IsAlarmed sets Alm from the alarm and reset expressions. CheckAlarm_IsFirst turns a
 * change of Alm into a one-call edge and restarts every destination's countdown, and
 * CheckAlarm_Send fills the caller's list once a destination's delay has run out. IsFirst must see
 * the Alm that IsAlarmed just set, and Send depends on the flags IsFirst resets. State persists as
 * a backtick-joined JSON value, and GetAlarm finds an alarm by its path of names.
 */
using HslCommunication.BasicFramework;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using IxbeVex.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxbeVex
{
    /// <summary>
    /// 报警对象
    /// </summary>
    public class MyAlarm : MyObject
    {
        /// <summary>
        /// 报警消息是否启用
        /// </summary>
        public bool AlmMsgEnable { get; set; } = true;

        /// <summary>
        /// 报警内容
        /// </summary>
        public string AlmContent { get; set; } = "发生报警:{Name}, 点位名称:{Box}-{Driver}-{Channel}-{Device}-{Group}-{TagName}, 点位地址:{TagAddr}, 当前值:{PV}, 报警设定值:{SV}, 当日报警次数:{AlmTimes}";
        /// <summary>
        /// 恢复消息是否启用
        /// </summary>
        public bool RstMsgEnable { get; set; } = true;
        /// <summary>
        /// 恢复内容
        /// </summary>
        public string RstContent { get; set; } = "报警恢复:{Name}, 点位名称:{TagName}, 当前值:{PV}, 报警设定值:{SV}, 当日报警次数:{AlmTimes}";

        /// <summary>
        /// 设置值
        /// </summary>
        public string? SV { get; set; }
        /// <summary>
        /// 报警条件表达式
        /// </summary>
        public string AlmExp { get; set; }
        /// <summary>
        /// 恢复条件表达式
        /// </summary>
        public string RstExp { get; set; }
        /// <summary>
        /// 是否报警
        /// </summary>
        public bool Alm { get; set; }
        /// <summary>
        /// 是否上一次报警状态
        /// </summary>
        public bool AlmLast { get; set; }

        /// <summary>
        /// Creates an alarm with twelve empty destination slots; Name is assigned in the
        /// initializer before InitValue runs, so the derived Comment already uses the given name.
        /// </summary>
        public static MyAlarm FactoryProduct(MyObject parent, string name)
        {
            // Slots stay null until filled, and every loop over DestArray skips null entries;
            // Clone reads indices 0 to 11, so the array must keep at least this length.
            MyAlarm myAlarm = new MyAlarm() { Name = name, MyParent = parent, DestArray = new MyDest[12] };
            myAlarm.InitValue();
            return myAlarm;
        }

        public void InitValue()
        {
            // Derives the description from the current Name, e.g. Name "HH" gives "HH 报警".
            this.Comment = Name + " 报警";
        }

        public MyAlarm Clone(MyObject newParent, string newName)
        {
            // Starts from a reflection-based deep copy of this alarm, then sets parent and name
            // and replaces DestArray with a new array filled from per-destination clones parented
            // to the copy.
            var lg = (MyAlarm)IxbeVex.Utils.DeepCopy.DeepCopyWithReflect(this);
            lg.MyParent = newParent;
            lg.Name = newName;
            lg.DestArray = new MyDest[12];
            // The source array is read at indices 0 to 11, so a DestArray shorter than 12 throws
            // IndexOutOfRangeException here; null slots stay null through the ?. operator.
            for (int i = 0; i < 12; i++)
            {
                // Each destination clone is passed the new alarm name plus "_DEST", e.g. newName
                // "H2" gives "H2_DEST".
                lg.DestArray[i]=DestArray[i]?.Clone(lg, newName + "_DEST");
            }
            
            return lg;
        }

        public override MyBox GetBox()
        {
            // Asks the parent tag for its box; a null parent or a parent of any other type yields
            // null.
            if (MyParent is MyTag myTag)
            {
                return myTag.GetBox();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取完整名称
        /// </summary>
        /// <param name="almMsgType"></param>
        /// <returns></returns>
        public string GetFullName(AlmMsgType almMsgType)
        {
            // Returns "" when the alarm has no parent or no grandparent, so both branches below
            // can read MyParent.MyParent.
            if (MyParent?.MyParent == null)
            {
                return "";
            }
            // Under the system tag group the key has three parts: the name of the group's parent,
            // the alarm name and the message type, e.g. "X`HH`Alm".
            if (MyParent.MyParent is MySysTagGroup)
            {
                return this.MyParent.MyParent.MyParent.Name + "`" + this.Name + "`" + almMsgType.ToString();
            }
            else
            {
                // For other tags the names run from six levels up down to two levels up, then the
                // alarm name and type. Going by GetVar, five levels up is the driver, four the
                // channel, three the device and two the group, e.g. "X`Drv`Ch`Dev`Grp`HH`Alm". A
                // chain shorter than six levels throws NullReferenceException.
                return this.MyParent.MyParent.MyParent.MyParent.MyParent.MyParent.Name + "`" +
                this.MyParent.MyParent.MyParent.MyParent.MyParent.Name + "`" +
                this.MyParent.MyParent.MyParent.MyParent.Name + "`" +
                this.MyParent.MyParent.MyParent.Name + "`" +
                this.MyParent.MyParent.Name + "`" +
                this.Name + "`" +
                almMsgType.ToString();
            }
        }

        /// <summary>
        /// 根据变量名称获取变量值
        /// </summary>
        /// <param name="varName"></param>
        /// <returns></returns>
        public string GetVar(string varName)
        {
            // A direct cast: a parent of any other type throws InvalidCastException before any
            // name is matched.
            MyTag myTag = (MyTag)MyParent;
            // Matching is case-insensitive through ToLower, so "TagAddr" and "tagaddr" reach the
            // same case; any name not listed falls to the default and yields "".
            switch (varName.ToLower())
            {
                case "name":
                    return this.Name;
                case "tagname":
                    return myTag.Name;
                case "tagaddr":
                    return myTag.AddrValue;
                case "pv":
                    return myTag.GetValueContentAsString();
                // The hh, h, l, ll and eq setpoints read SV from the tag's other alarm levels, so
                // one level's message can quote another level's threshold; "sv" is this alarm's
                // own.
                case "hhsv":
                    return myTag.AlarmHH.SV;
                case "hsv":
                    return myTag.AlarmH.SV;
                case "lsv":
                    return myTag.AlarmL.SV;
                case "llsv":
                    return myTag.AlarmLL.SV;
                case "eqsv":
                    return myTag.AlarmEQ.SV;
                case "sv":
                    return SV;
                case "comment":
                    return Comment;
                case "group":
                    // Hierarchy names come from walking up from the tag: group is one level up,
                    // device two, channel three, driver four, and ?. yields null where a level is
                    // missing.
                    return myTag?.MyParent?.Name;
                case "driver":
                    return myTag?.MyParent?.MyParent?.MyParent?.MyParent?.Name;
                case "channel":
                    return myTag?.MyParent?.MyParent?.MyParent?.Name;
                case "device":
                    return myTag?.MyParent?.MyParent?.Name;
                case "box":
                    // When the tag reports no box the result is null, not the "" returned for
                    // unknown names.
                    MyBox myBox = myTag.GetBox();
                    if (myBox == null)
                        return null;
                    return myBox.Name;
                case "tagcomment":
                    return myTag.Comment;
                case "tagstatus":
                    // Turns the error code of the tag's current value into message text through
                    // the tag itself.
                    return myTag.GetMessageFromeCode(myTag.Value.ErrorCode);
                case "sendtime":
                    // Local time at the moment the text is built, which is not the alarm time when
                    // the message is queued after a delay.
                    return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                case "deadband":
                    // An empty deadband string is shown as "0"; any other value is passed through
                    // unchanged.
                    if (myTag.Deadband == "")
                        return "0";
                    return myTag.Deadband;
                case "almtime":
                    // AlmTime and RstTime stay null until CheckAlarm_IsFirst stamps them or, for
                    // AlmTime, JsonToAlarmValue restores it.
                    return AlmTime;
                case "almtimes":
                    return AlmTimes.ToString();
                case "rsttime":
                    return RstTime;
                default:
                    return "";
            }
        }

        /// <summary>
        /// 添加到json对象
        /// </summary>
        /// <param name="jObject"></param>
        public void AddToJsonObject(Newtonsoft.Json.Linq.JObject jObject)
        {
            // Alm is stored as 1 or 0 so JsonToAlarmValue can read it back with int.Parse.
            int alm = 0;
            if (Alm)
            {
                alm = 1;
            }
            else
            {
                alm = 0;
            }
            // Produces "alm`AlmTimes`AlmTime", e.g. Alm true, 3 alarms and a null AlmTime give
            // "1`3`"; JsonToAlarmValue parses exactly this shape.
            string content = $"{alm}`{AlmTimes}`{AlmTime}";
            // Keyed by the alarm's Name; JObject.Add throws if the object already has a property
            // with that name.
            jObject.Add(Name,content);
        }

        /// <summary>
        /// 从json赋值给报警
        /// </summary>
        /// <param name="Content"></param>
        public void JsonToAlarmValue(JToken Content)
        {
            string[] subStr;
            // Inverse of AddToJsonObject: anything other than exactly three backtick parts is
            // ignored and leaves the alarm unchanged, e.g. "1`3" has two parts.
            subStr = Content.ToString().Split('`');
            if (subStr.Length != 3)
            {
                return;
            }
            // Any nonzero number sets Alm. A non-numeric first part makes int.Parse throw
            // FormatException before anything is assigned, and a bad second part throws after Alm
            // is set but before AlmTimes and AlmTime change.
            if (int.Parse(subStr[0]) == 0)
            {
                Alm = false;
            }
            else
            {
                Alm = true;
            }
            AlmTimes = int.Parse(subStr[1]);
            // An empty third part, as written for a null AlmTime, comes back as "" rather than
            // null.
            AlmTime = subStr[2];
        }
        /// <summary>
        /// 是否产生报警
        /// </summary>
        public void CheckAlarm_IsAlarmed()
        {
            // Each of these guards clears Alm outright: no parent tag, no value, tag disabled, or
            // a read error. If the alarm was active, CheckAlarm_IsFirst then reports a restore
            // edge.
            var tag = MyParent as MyTag;
            if (tag == null)
            {
                this.Alm = false;
                return;
            }
            if (tag.Value == null)
            {
                this.Alm = false;
                return;
            }
            if (!tag.Enable)
            {
                this.Alm = false;
                return;
            }
            if (tag.Value.ErrorCode != 0)
            {
                this.Alm = false;
                return;
            }
            // Alarms marked as coming from SCADA are not evaluated here and keep their current
            // Alm, even when this alarm is disabled, because this return comes before the Enable
            // check.
            if (tag.AlarmFromScada)
            {
                return;
            }


            // A disabled alarm is forced inactive, which, like the guards above, gives a restore
            // edge if it was active.
            if (!this.Enable)
            {
                this.Alm = false;
                return;
            }


            // The two expressions form a latch. The alarm expression can only set Alm and the
            // reset expression can only clear it, so when neither is true Alm keeps its previous
            // value. When both are true the reset wins because it runs second. exp lives outside
            // the try so the log shows the text that failed.
            string exp = "";
            try
            {
                // The text NCalc parses is AlmExp after MyTag.GetValueContent has processed it
                // with this alarm's box and the alarm itself.
                exp = MyTag.GetValueContent(this.AlmExp, this.GetBox(),this);
                NCalc.Expression expression = new NCalc.Expression(exp);
                // CacheEnabled is static, so this turns NCalc's parse cache off for every
                // Expression in the process; the check only skips rewriting it once it is already
                // false.
                if (NCalc.Expression.CacheEnabled)
                {
                    NCalc.Expression.CacheEnabled = false;
                }
                // Convert.ToBoolean accepts bool and numeric results, with nonzero meaning true; a
                // string result other than True or False throws FormatException, lands in the
                // catch and leaves Alm unchanged.
                if (Convert.ToBoolean(expression.Evaluate()))
                {
                    this.Alm = true;
                }
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the reset expression below is still
                // evaluated in the same call.
                MyLogger.Error($"{Name} 报警表达式异常 " + exp);
            }
            try
            {
                exp = MyTag.GetValueContent(this.RstExp, this.GetBox(), this);
                // The reset is checked even when the alarm expression has just set Alm in this
                // call.
                if (Convert.ToBoolean(new NCalc.Expression(exp).Evaluate()))
                {
                    this.Alm = false;
                }
            }
            catch (Exception ex)
            {
                MyLogger.Error($"{Name} 恢复表达式异常 " + exp);
            }
        }

        /// <summary>
        /// 是否是第一次上报警
        /// </summary>
        public void CheckAlarm_IsFirst()
        {
            // Edge detection: OnAlm and OnRst are cleared on every call and set only on the call
            // where Alm differs from AlmLast, so each stays true for exactly one call, and AlmLast
            // then follows Alm.
            this.OnAlm = false;
            this.OnRst = false;
            if (this.Alm)
            {
                if (!this.AlmLast)
                {
                    this.OnAlm = true;
                    this.AlmLast = true;
                }
                // OnAlm can only be true here when it was set just above, so this block runs once
                // per rising edge.
                if (this.OnAlm)
                {
                    // Stamps local time, counts the alarm and restarts each destination's
                    // countdown with AlmSended cleared, so CheckAlarm_Send measures AlmMsgDelay
                    // from this edge; e.g. an edge at second 1000 with a delay of 30 sends at
                    // second 1030 or later.
                    this.AlmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    this.AlmTimes++;
                    MyLogger.Info($"found {Name} alarmed firstly, times= {AlmTimes}");
                    for (int i = 0; i < DestArray.Length; i++)
                    {
                        var dest = DestArray[i];
                        if (dest != null)
                        {
                            dest.StartSeconds = UtilsCommon.GetNowSeconds();
                            dest.AlmSended = false;
                        }
                    }
                }
            }
            else
            {
                if (AlmLast)
                {
                    this.OnRst = true;
                    this.AlmLast = false;
                }
                if (this.OnRst)
                {
                    // On the falling edge RstSended is cleared and the countdown restarts, but
                    // AlmSended is left as it was, because CheckAlarm_Send sends a restore only to
                    // destinations whose alarm message actually went out.
                    this.RstTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    this.RstTimes++;
                    MyLogger.Info($"found {Name} restored firstly, times= {RstTimes}");
                    for (int i = 0; i < DestArray.Length; i++)
                    {
                        var dest = DestArray[i];
                        if (dest != null)
                        {
                            dest.StartSeconds = UtilsCommon.GetNowSeconds();
                            dest.RstSended = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 上报报警
        /// </summary>
        /// <param name="toPostList"></param>
        public void CheckAlarm_Send(List<ToPostItem> toPostList)
        {
            // The caller's list is emptied first, so items from the previous call are gone unless
            // used before this call; when the relevant message type is disabled the method returns
            // with the list empty.
            toPostList.Clear();
            if (this.Alm)
            {
                if (!AlmMsgEnable)
                {
                    return;
                }
                for (int i = 0; i < DestArray.Length; i++)
                {
                    var dest = DestArray[i];
                    if (dest != null)
                    {
                        if (!dest.AlmSended)
                        {
                            // Seconds since the countdown started; e.g. StartSeconds 1000, now
                            // 1020 and AlmMsgDelay 30 give 20, so nothing is queued, and from
                            // second 1030 on the block below runs.
                            dest.AlmMsgDelayCur = UtilsCommon.GetNowSeconds() - dest.StartSeconds;
                            MyLogger.Info($"{Name} 提交报警消息到用户组 {dest.UserGroup.Name} 倒计时 {dest.AlmMsgDelayCur}/{dest.AlmMsgDelay}");

                            string content = MyTag.GetValueContent(this.AlmContent, this.GetBox(), this);
                            if (dest.AlmMsgDelayCur >= dest.AlmMsgDelay)
                            {
                                // AlmSended is set first, so the destination queues once per
                                // countdown. One item is added per user and channel when the
                                // destination and the user both enable that channel and the user
                                // is enabled. E.g. two enabled users, WeChat and SMS on the
                                // destination, one user with SMS off: three items.
                                dest.AlmSended = true;
                                foreach (MyUser myUser in dest.UserGroup.UserList.Values)
                                {
                                    MyLogger.Warn($"total user ,{dest.UserGroup.UserList.Count} ,{myUser.Name}");
                                    if (dest.EnableWeChat)
                                    {
                                        if (myUser.Enable && myUser.EnableWeChat)
                                        {
                                            AddToPostList(SendMethod.WeChat, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " wechat is not enable ,not post wechat");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " wechat is not enable ,not post wechat");
                                    }
                                    if (dest.EnableWeCom)
                                    {
                                        if (myUser.Enable && myUser.EnableWeCom)
                                        {
                                            AddToPostList(SendMethod.WeCom, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " wecom is not enable ,not post wecom");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " wecom is not enable ,not post wecom");
                                    }

                                    if (dest.EnableSMS)
                                    {
                                        if (myUser.Enable && myUser.EnableSMS)
                                        {
                                            AddToPostList(SendMethod.SMS, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " sms is not enable ,not post sms");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " sms is not enable ,not post sms");
                                    }
                                    if (dest.EnableCall)
                                    {
                                        if (myUser.Enable && myUser.EnableCall)
                                        {
                                            AddToPostList(SendMethod.CALL, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " call is not enable ,not post call");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " call is not enable ,not post call");
                                    }
                                    if (dest.EnableSpeech)
                                    {
                                        if (myUser.Enable && myUser.EnableSpeech)
                                        {
                                            AddToPostList(SendMethod.Speech, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " speech is not enable ,not post speech");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " speech is not enable ,not post speech");
                                    }
                                    if (dest.EnableBot)
                                    {
                                        if (myUser.Enable && myUser.EnableBot)
                                        {
                                            AddToPostList(SendMethod.Bot, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " bot is not enable ,not post bot");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " bot is not enable ,not post bot");
                                    }
                                    if (dest.EnableEmail)
                                    {
                                        if (myUser.Enable && myUser.EnableEmail)
                                        {
                                            AddToPostList(SendMethod.Email, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " email is not enable ,not post email");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " email is not enable ,not post email");
                                    }
                                    if (dest.EnableSP)
                                    {
                                        if (myUser.Enable && myUser.EnableSP)
                                        {
                                            AddToPostList(SendMethod.SP, AlmMsgType.Alm, myUser, content, toPostList, dest);
                                        }
                                        else
                                        {
                                            MyLogger.Debug("user: " + myUser.Name + " sp is not enable ,not post sp");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " sp is not enable ,not post sp");
                                    }
                                }
                            }
                        }
                        else
                        {
                            //重复报警处理
                            var dueSeconds = UtilsCommon.GetNowSeconds() - dest.StartSeconds - dest.AlmMsgDelay;
                            // StartSeconds is not moved on send, so dueSeconds counts the seconds since
                            // the message became due. With the defaults of 60 minutes and
                            // AlmMsgDelay 30, dueSeconds passes 3600 at 3631 seconds. The countdown then
                            // restarts, so the next send comes another 30 seconds later.
                            if (ReSendEnable && dueSeconds > ReSendIntVal * 60)
                            {
                                // Sending this destination back into the countdown branch re-sends
                                // after another AlmMsgDelay; with ReSendIntVal 0 and AlmMsgDelay
                                // 30, calls each second pass this check one second after each
                                // send, so messages repeat about every 31 seconds.
                                MyLogger.Warn($" {dueSeconds} seconds passed, re post msg of {Name}  ");
                                dest.StartSeconds = UtilsCommon.GetNowSeconds();
                                dest.AlmSended = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Restore messages go only to destinations whose alarm message was sent and whose
                // restore has not been, so an alarm that clears before its AlmMsgDelay elapses
                // yields no restore message either.
                if (!RstMsgEnable)
                {
                    return;
                }
                for (int i = 0; i < DestArray.Length; i++)
                {
                    var dest = DestArray[i];
                    if (dest != null && dest.AlmSended && !dest.RstSended)
                    {
                        // Counted from the falling edge, where CheckAlarm_IsFirst reset
                        // StartSeconds; e.g. RstMsgDelay 10 and an edge at second 500 queue the
                        // restore from second 510.
                        dest.RstMsgDelayCur = UtilsCommon.GetNowSeconds() - dest.StartSeconds;
                        MyLogger.Info($"{(this.Name)} 发送消息到用户组 {dest.UserGroup.Name} 倒计时 {dest.RstMsgDelayCur}/{dest.RstMsgDelay}");

                        if (dest.RstMsgDelayCur >= dest.RstMsgDelay)
                        {
                            // RstSended stays true until the next falling edge clears it, so each
                            // restore is queued once; here the text is built only after the delay
                            // has been reached.
                            dest.RstSended = true;
                            string content = MyTag.GetValueContent(this.RstContent, this.GetBox(), this);
                            // Same per-user, per-channel filtering as the alarm branch, with items
                            // marked AlmMsgType.Rst.
                            foreach (MyUser myUser in dest.UserGroup.UserList.Values)
                            {
                                if (dest.EnableWeChat)
                                {
                                    if (myUser.Enable && myUser.EnableWeChat)
                                    {
                                        AddToPostList(SendMethod.WeChat, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " wechat is not enable ,not post wechat");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " wechat is not enable ,not post wechat");
                                }
                                //  wecom

                                if (dest.EnableWeCom)
                                {
                                    if (myUser.Enable && myUser.EnableWeCom)
                                    {
                                        AddToPostList(SendMethod.WeCom, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " wecom is not enable ,not post wecom");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " wecom is not enable ,not post wecom");
                                }

                                if (dest.EnableSMS)
                                {
                                    if (myUser.Enable && myUser.EnableSMS)
                                    {
                                        AddToPostList(SendMethod.SMS, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " sms is not enable ,not post sms");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " sms is not enable ,not post sms");
                                }

                                if (dest.EnableCall)
                                {
                                    if (myUser.Enable && myUser.EnableCall)
                                    {
                                        AddToPostList(SendMethod.CALL, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " call is not enable ,not post call");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " call is not enable ,not post call");
                                }
                                if (dest.EnableSpeech)
                                {
                                    if (myUser.Enable && myUser.EnableSpeech)
                                    {
                                        AddToPostList(SendMethod.Speech, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " speech is not enable ,not post speech");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " speech is not enable ,not post speech");
                                }

                                if (dest.EnableBot)
                                {
                                    if (myUser.Enable && myUser.EnableBot)
                                    {
                                        AddToPostList(SendMethod.Bot, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " bot is not enable ,not post bot");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " bot is not enable ,not post bot");
                                }

                                if (dest.EnableEmail)
                                {
                                    if (myUser.Enable && myUser.EnableEmail)
                                    {
                                        AddToPostList(SendMethod.Email, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " email is not enable ,not post email");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " email is not enable ,not post email");
                                }

                                if (dest.EnableSP)
                                {
                                    if (myUser.Enable && myUser.EnableSP)
                                    {
                                        AddToPostList(SendMethod.SP, AlmMsgType.Rst, myUser, content, toPostList, dest);
                                    }
                                    else
                                    {
                                        MyLogger.Debug("user: " + myUser.Name + " sp is not enable ,not post sp");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug("usergroup: " + dest.UserGroup?.Name + " sp is not enable ,not post sp");
                                }
                            }
                        }
                    }
                }


            }
        }

        /// <summary>
        ///  添加到发送列表
        /// </summary>
        /// <param name="sendMethod"></param>
        /// <param name="almMsgType"></param>
        /// <param name="myUser"></param>
        /// <param name="content"></param>
        /// <param name="toPostList"></param>
        /// <param name="myDest"></param>
        public void AddToPostList(SendMethod sendMethod, AlmMsgType almMsgType, MyUser myUser, string content, List<ToPostItem> toPostList, MyDest myDest)
        {
            // Appends one item without any duplicate check; myDest only feeds the log line and is
            // not stored, while alarmitem keeps a reference to this alarm.
            MyLogger.Warn($"add to post list: type:{almMsgType}, method: {sendMethod} ,dst: {myUser.Name}/{myDest.UserGroup.Name}, content: {content}");
            ToPostItem toPostItem = new ToPostItem();
            toPostItem.content = content;
            toPostItem.myUser = myUser;
            toPostItem.sendMethod = sendMethod;
            toPostItem.AlmMsgType = almMsgType;
            toPostItem.alarmitem = this;
            toPostList.Add(toPostItem);
        }

        /// <summary>
        /// 重发报警消息是否启用
        /// </summary>
        public bool ReSendEnable { get; set; } = true;
        /// <summary>
        /// 重发报警消息间隔(分钟)
        /// </summary>
        public int ReSendIntVal { get; set; } = 60;

        /// <summary>
        /// 上报报警消息的时间
        /// </summary>
        public string? AlmTime { get; set; }
        /// <summary>
        /// 上报报警消息的次数
        /// </summary>
        public int AlmTimes { get; set; }
        /// <summary>
        /// 是否是第一次报警
        /// </summary>
        public bool OnAlm { get; set; }

        /// <summary>
        /// 上报恢复消息的时间
        /// </summary>
        public string? RstTime { get; set; }
        /// <summary>
        /// 上报恢复消息的次数
        /// </summary>
        public int RstTimes { get; set; }
        /// <summary>
        /// 是否是第一次恢复
        /// </summary>
        public bool OnRst { get; set; }
        /// <summary>
        /// 目标
        /// </summary>
        public MyDest[] DestArray { get; set; }

        /// <summary>
        /// 根据名称获取报警
        /// </summary>
        /// <param name="box"></param>
        /// <param name="driverName"></param>
        /// <param name="channelName"></param>
        /// <param name="deviceName"></param>
        /// <param name="groupName"></param>
        /// <param name="tagName"></param>
        /// <param name="almName"></param>
        /// <returns></returns>
        public static MyAlarm GetAlarm(MyBox box, string  driverName, string channelName, string deviceName, string groupName, string tagName, string almName)
        {
            // Walks box, driver, channel, device, group and tag by dictionary key and returns null
            // at the first missing level.
            if (!box.DriverList.TryGetValue(driverName, out var myDriver))
            {
                return null;
            }
            if (!myDriver.ChannelList.TryGetValue(channelName, out var myChannel))
            {
                return null;
            }
            if (!myChannel.DeviceList.TryGetValue(deviceName, out var myDevice))
            {
                return null;
            }
            if (!myDevice.GroupList.TryGetValue(groupName, out var myGroup))
            {
                return null;
            }
            if (!myGroup.TagList.TryGetValue(tagName, out var myTag))
            {
                return null;
            }
            // The five level alarms are tried in the order HH, H, L, LL, EQ; the first whose Name
            // equals almName (ordinal, case-sensitive) wins, and ?. skips levels that are null.
            if(myTag.AlarmHH?.Name == almName)
            {
                return myTag.AlarmHH;
            }
            if (myTag.AlarmH?.Name == almName)
            {
                return myTag.AlarmH;
            }
            if (myTag.AlarmL?.Name == almName)
            {
                return myTag.AlarmL;
            }
            if (myTag.AlarmLL?.Name == almName)
            {
                return myTag.AlarmLL;
            }
            if (myTag.AlarmEQ?.Name == almName)
            {
                return myTag.AlarmEQ;
            }
            return null;
        }
        /// <summary>
        /// 根据名称获取报警
        /// </summary>
        /// <param name="box"></param>
        /// <param name="tagName"></param>
        /// <param name="almName"></param>
        /// <returns></returns>
        public static MyAlarm GetAlarm(MyBox box, string tagName,string almName)
        {
            // Same search for tags of the box's system tag group, looked up directly by tag name
            // with no driver-to-group path.
            if (!box.mySysTagGroup.TagList.TryGetValue(tagName, out var myTag))
            {
                return null;
            }
            if (myTag.AlarmHH?.Name == almName)
            {
                return myTag.AlarmHH;
            }
            if (myTag.AlarmH?.Name == almName)
            {
                return myTag.AlarmH;
            }
            if (myTag.AlarmL?.Name == almName)
            {
                return myTag.AlarmL;
            }
            if (myTag.AlarmLL?.Name == almName)
            {
                return myTag.AlarmLL;
            }
            if (myTag.AlarmEQ?.Name == almName)
            {
                return myTag.AlarmEQ;
            }
            return null;
        }
    }
}
