/*
 * Models one alarm attached to a tag, which is its parent. A polling caller runs three methods in
 * order each cycle. CheckAlarm_IsAlarmed evaluates the alarm and reset expressions to set Alm.
 * CheckAlarm_IsFirst compares Alm with AlmLast to find rising and falling edges, stamps times and
 * counts, and restarts each destination's countdown. CheckAlarm_Send then uses those
 * per-destination timers and sent flags to fill the caller's list with one item per user and
 * enabled channel. AddToJsonObject and JsonToAlarmValue save and restore the state as a
 * backtick-separated string, and the static GetAlarm overloads find an alarm by its path in a box.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using NCalc;
using static System.Convert;
using IxbeVex.Utils;

namespace IxbeVex
{
    /// <summary>
    /// Alarm state is carried between cycles in Alm, AlmLast and the counters here, and in each
    /// MyDest's StartSeconds, AlmSended and RstSended, so the three CheckAlarm methods must see the
    /// same instance every cycle.
    /// </summary>
    public class MyAlarm : MyObject
    {
        /// <summary>
        /// Set value of this alarm; GetVar returns it for the "sv" key, and the sibling alarms'
        /// values for "hhsv", "hsv", "lsv", "llsv" and "eqsv".
        /// </summary>
        public string SV { get; set; }
        /// <summary>
        /// Alarm condition text; MyTag.GetValueContent substitutes placeholders into it, then NCalc
        /// evaluates it, and a true result sets Alm.
        /// </summary>
        public string AlmExp { get; set; }
        /// <summary>
        /// Reset condition text, evaluated after AlmExp in the same call; a true result clears Alm,
        /// so when both hold, reset wins.
        /// </summary>
        public string RstExp { get; set; }
        /// <summary>
        /// Latched state: a false AlmExp result does not clear it, only a true RstExp or one of the
        /// guard conditions in CheckAlarm_IsAlarmed does.
        /// </summary>
        public bool Alm { get; set; } = false;
        /// <summary>
        /// Alm as seen by the previous CheckAlarm_IsFirst call, kept so that edges can be detected.
        /// </summary>
        public bool AlmLast { get; set; } = false;
        /// <summary>
        /// Local time of the last rising edge, in "yyyy-MM-dd HH:mm:ss" form; it has no backtick,
        /// so the JSON round trip can split it safely.
        /// </summary>
        public string AlmTime { get; set; }
        /// <summary>
        /// Count of rising edges; it only grows here and is restored from JSON by JsonToAlarmValue.
        /// </summary>
        public int AlmTimes { get; set; } = 0;
        /// <summary>
        /// True only during the cycle in which CheckAlarm_IsFirst saw Alm go from false to true.
        /// </summary>
        public bool OnAlm { get; set; } = false;
        public string RstTime { get; set; }
        public int RstTimes { get; set; } = 0;
        /// <summary>
        /// True only during the cycle in which CheckAlarm_IsFirst saw Alm go from true to false.
        /// </summary>
        public bool OnRst { get; set; } = false;
        /// <summary>
        /// Fixed set of 12 notification slots; a null slot is unused and is skipped everywhere, and
        /// Clone indexes it from 0 to 11.
        /// </summary>
        public MyDest[] DestArray { get; set; }

      
        /// <summary>
        /// Builds a new alarm under a parent with all 12 destination slots empty and a default
        /// comment.
        /// </summary>
        public static MyAlarm FactoryProduct(MyObject parent, string name)
        {
            MyAlarm newnode = new MyAlarm();
            newnode.Name = name;
            newnode.MyParent = parent;

            newnode.DestArray = new MyDest[12];

            newnode.InitValue();

            return newnode;
        }

        public void InitValue()
        {
            // The default comment is the alarm name followed by a space and a fixed suffix.
            this.Comment = Name + " 报警";
        }

        /// <summary>
        /// Copies the alarm by reflection, then gives the copy a new parent and name and a fresh
        /// DestArray. Each non-null slot is cloned with the copy as its parent and the name newName
        /// + "_DEST", and null slots stay null. The loop reads 12 slots of the source, so the
        /// source must have at least 12.
        /// </summary>
        public MyAlarm Clone(MyObject newParent, string newName)
        {
            MyAlarm newTag = (MyAlarm)DeepCopy.DeepCopyWithReflect(this);
            newTag.MyParent = newParent;
            newTag.Name = newName;

            newTag.DestArray = new MyDest[12];
            for (int index = 0; index < 12; index++)
            {
                if (DestArray[index] != null)
                {
                    newTag.DestArray[index] = DestArray[index].Clone(newTag, newName + "_DEST");
                }
            }
            return newTag;
        }

        /// <summary>
        /// The box comes from the parent tag; if the parent is not a MyTag the result is null, and
        /// GetVar("box") and the content substitution then see no box.
        /// </summary>
        public override MyBox GetBox()
        {
            if (MyParent is MyTag tag)
            {
                return tag.GetBox();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取全名称 box`driver`channel`device`group`tag`al    
        /// </summary>
        public string GetFullName(AlmMsgType almMsgType)
        {
            // Returns "" when there is no tag or no group above the alarm; deeper ancestors are
            // not null-checked, so the full hierarchy must exist.
            if ((MyParent?.MyParent) == null) return "";
            // A tag in the system group gives box`alarm`type, for example "Box1`HH`Alm". Other
            // tags give the names six, five, four, three and two levels above the alarm, then the
            // alarm name and the type. The tag's own name is not part of either form.
            if (MyParent.MyParent is MySysTagGroup)
            {
                return MyParent.MyParent.MyParent.Name + "`" +
                    this.Name + "`" +
                    almMsgType.ToString();
            }
            else
            {
                return MyParent.MyParent.MyParent.MyParent.MyParent.MyParent.Name + "`" +
                    MyParent.MyParent.MyParent.MyParent.MyParent.Name + "`" +
                    MyParent.MyParent.MyParent.MyParent.Name + "`" +
                    MyParent.MyParent.MyParent.Name + "`" +
                    MyParent.MyParent.Name + "`" +
                    this.Name + "`" +
                    almMsgType.ToString();
            }
        }

        /// <summary>
        /// Resolves a placeholder key to text. The key is matched case-insensitively through
        /// ToLower, and an unknown key gives "".
        /// </summary>
        public string GetVar(string varName)
        {
            // Throws InvalidCastException if the parent is something other than a MyTag. A null
            // parent gives a null t, which only the ancestor cases below check for.
            MyTag t = (MyTag)MyParent;
            switch (varName.ToLower())
            {
                case "name":
                    return Name;
                case "comment":
                    return this.Comment;
                case "pv":
                    // "pv" is the tag's current value as formatted by the tag itself; "tagstatus"
                    // below maps the tag's read error code to a message.
                    return t.GetValueContentAsString();
                case "sv":
                    return this.SV;
                case "hhsv":
                    // The "hhsv" through "eqsv" keys read the sibling alarms on the same tag, so
                    // each key needs that alarm to exist on the tag.
                    return t.AlarmHH.SV;
                case "hsv":
                    return t.AlarmH.SV;
                case "lsv":
                    return t.AlarmL.SV;
                case "llsv":
                    return t.AlarmLL.SV;
                case "eqsv":
                    return t.AlarmEQ.SV;
                case "tagname":
                    return t.Name;
                case "tagaddr":
                    return t.AddrValue;
                case "tagcomment":
                    return t.Comment;
                case "tagstatus":
                    return t.GetMessageFromeCode(t.Value.ErrorCode);
                case "box":
                    {
                        var box = t.GetBox();
                        if (box == null) return null;
                        return box.Name;
                    }
                // Returns the name four levels above the tag, or null if any level is missing; the
                // local variable names do not match the levels they hold.
                case "driver":
                    {
                        if (t == null) return null;
                        var driver = t.MyParent;
                        if (driver == null) return null;

                        var channel = driver.MyParent;
                        if (channel == null) return null;

                        var device = channel.MyParent;
                        if (device == null) return null;

                        var group = device.MyParent;
                        if (group == null) return null;

                        return group.Name;
                    }
                // Returns the name three levels above the tag, or null if any level is missing.
                case "channel":
                    {
                        if (t == null) return null;
                        var channel = t.MyParent;
                        if (channel == null) return null;

                        var device = channel.MyParent;
                        if (device == null) return null;

                        var group = device.MyParent;
                        if (group == null) return null;

                        return group.Name;
                    }
                // Returns the name two levels above the tag, or null if any level is missing.
                case "device":
                    {
                        if(t==null) return null;
                        var device = t.MyParent;
                        if (device == null) return null;

                        var group = device.MyParent;
                        if (group == null) return null;

                        return group.Name;
                    }
                // Returns the name of the tag's direct parent, or null if it has none.
                case "group":
                    {
                        if (t == null) return null;
                        var group = t.MyParent;
                        if (group == null) return null;

                        return group.Name;
                    }
                case "almtimes":
                    return AlmTimes.ToString();
                case "almtime":
                    return AlmTime;
                case "rsttime":
                    return RstTime;
                case "sendtime":
                    // "sendtime" is the local time at the moment of substitution, not a stored
                    // value.
                    return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                case "deadband":
                    // An empty deadband is reported as "0"; any other value, null included, is
                    // returned as it is.
                    if (t.Deadband == "") return "0";
                    return t.Deadband;
                default:
                    break;
            }
            return "";
        }

        /// <summary>
        /// Stores this alarm under its own name as "flag`count`time". For example, Alm true,
        /// AlmTimes 3 and an empty AlmTime give "1`3`". JsonToAlarmValue reads this same format
        /// back.
        /// </summary>
        public void AddToJsonObject(JObject jObject)
        {
            int almInt = 0;
            if (Alm)
                almInt = 1;
            else
                almInt = 0;

            string alValue = String.Format("{0}`{1}`{2}", almInt, AlmTimes, AlmTime);
            jObject.Add(Name, alValue);
        }

        public void JsonToAlarmValue(JToken Content)
        {
            // Splits the stored text on backticks; anything other than exactly three fields is
            // ignored and leaves the state as it was.
            string[] alms = Content.ToString().Split('`');

            if (alms.Length != 3)
                return;
            // Int32.Parse throws FormatException on a non-numeric field, and any non-zero flag
            // means alarmed. AlmLast is not restored, so if it is false, restoring Alm true makes
            // the next CheckAlarm_IsFirst count a new rising edge.
            int t = Int32.Parse(alms[0]);
            if (t == 0)
                Alm = false;
            else
                Alm = true;

            AlmTimes = Int32.Parse(alms[1]);
            AlmTime = alms[2];
        }

        /// <summary>
        /// 计算得到报警状态
        /// </summary>
        public void CheckAlarm_IsAlarmed()
        {
            // Each guard below clears Alm and returns: no tag parent, no value, tag disabled, a
            // failed read, or the alarm itself disabled.
            var tag = this.MyParent as MyTag;

            if (tag == null)
            {
                Alm = false;
                return;
            }
            if (tag.Value == null)
            {
                Alm = false;
                return;
            }

            if (!tag.Enable)
            {
                Alm = false;
                return;
            }

            if (tag.Value.ErrorCode != TagErrorCode.TAG_VALUE_READ_SUCCESS)
            {
                Alm = false;
                return;
            }

            // For a tag whose alarm comes from SCADA, the method returns without touching Alm.
            // Because this check comes before the Enable check, a disabled alarm on such a tag
            // keeps its state.
            if (tag.AlarmFromScada)
            {
                return;
            }

            if (Enable == false)
            {
                Alm = false;
                return;
            }

            // Set before the try so the error log has text. If substitution throws in the reset
            // block, exp still holds the substituted alarm expression from the first block.
            string exp = "";
            try
            {
                exp = MyTag.GetValueContent(AlmExp, GetBox(), this);
                Expression e = new Expression(exp);
                // NCalc's expression cache is a static, process-wide switch; the first evaluation
                // turns it off, and it stays off for every Expression in the process.
                if (Expression.CacheEnabled == true)
                {
                    Expression.CacheEnabled = false;
                }

                // Convert.ToBoolean treats a non-zero number as true and accepts "True" or "False"
                // strings. Other results throw, and the catch below only logs, so Alm keeps its
                // previous value.
                bool a = ToBoolean(e.Evaluate());
                // Only the true case writes Alm, which gives hysteresis. With the alarm text "85 >
                // 80" and reset text "85 < 75", Alm becomes true. At 78 neither condition holds,
                // so Alm stays true. At 70 the reset clears it.
                if (a == true)
                {
                    Alm = true;
                }
            }
            catch (Exception)
            {
                MyLogger.Error(Name + " 报警表达式异常 " + exp);
            }
            try
            {
                // Runs even if the alarm expression failed, so a working reset expression can
                // still clear the alarm.
                exp = MyTag.GetValueContent(RstExp, GetBox(), this);
                var e = new Expression(exp);
                bool r = ToBoolean(e.Evaluate());

                if (r == true)
                {
                    Alm = false;
                }
            }
            catch (Exception)
            {
                MyLogger.Error(Name + " 恢复表达式异常 " + exp);
            }

        }

        /// <summary>
        /// Clears the one-shot flags first, so OnAlm and OnRst are true only for the call that sees
        /// an edge and false again on the next call.
        /// </summary>
        public void CheckAlarm_IsFirst()
        {
            OnAlm = false;
            OnRst = false;
            if (Alm == true)
            {
                // A rising edge: Alm is true but was false on the previous call; AlmLast is
                // updated here so the edge fires only once.
                if (AlmLast == false)
                {
                    OnAlm = true;
                    AlmLast = true;
                }


                // On a rising edge, the method records the time, increments the count and, for
                // every destination, restarts StartSeconds and clears AlmSended. These are the
                // countdown values CheckAlarm_Send compares against each destination's
                // AlmMsgDelay.
                if (OnAlm == true)
                {
                    DateTime t = DateTime.Now;
                    AlmTime = t.ToString("yyyy-MM-dd HH:mm:ss");
                    AlmTimes++;

                    MyLogger.Info(String.Format("found {0} alarmed firstly, times= {1}",
                         Name, AlmTimes));

                    foreach (var dest in DestArray)
                    {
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
                // A falling edge: Alm is false but was true on the previous call.
                if (AlmLast == true)
                {
                    OnRst = true;
                    AlmLast = false;
                }

                if (OnRst == true)
                {
                    DateTime t = DateTime.Now;
                    RstTime = t.ToString("yyyy-MM-dd HH:mm:ss");
                    RstTimes++;

                    MyLogger.Info(String.Format("found {0} restored firstly, times= {1}",
                         Name, RstTimes));

                    // Restarts each destination's countdown for the reset message and clears
                    // RstSended. AlmSended is left as it is, and CheckAlarm_Send requires it to be
                    // true before a reset message may go out.
                    foreach (var dest in DestArray)
                    {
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
        /// When false, CheckAlarm_Send returns while alarmed without queuing anything or updating
        /// the timers.
        /// </summary>
        public bool AlmMsgEnable { get; set; } = true;

        /// <summary>
        /// Message template for alarms; each brace name in it matches a GetVar key once
        /// lower-cased, and MyTag.GetValueContent receives this alarm when filling it.
        /// </summary>
        public string AlmContent { get; set; } = "发生报警:{Name}, 点位名称:{Box}-{Driver}-{Channel}-{Device}-{Group}-{TagName}, 点位地址:{TagAddr}, 当前值:{PV}, 报警设定值:{SV}, 当日报警次数:{AlmTimes}";
        public bool RstMsgEnable { get; set; } = true;

        /// <summary>
        /// Message template for resets, filled the same way as AlmContent.
        /// </summary>
        public string RstContent { get; set; } = "报警恢复:{Name}, 点位名称:{TagName}, 当前值:{PV}, 报警设定值:{SV}, 当日报警次数:{AlmTimes}";


        /// <summary>
        /// Resend interval in minutes; CheckAlarm_Send multiplies it by 60 to compare against
        /// seconds.
        /// </summary>
        public int ReSendIntVal { get; set; } = 60;
        public bool ReSendEnable { get; set; } = true;

        /// <summary>
        /// 发送报警/恢复数据
        /// </summary>
        /// <param name="toPostList"></param>
        public void CheckAlarm_Send(List<ToPostItem> toPostList)
        {
            // The caller's list is emptied first, so it holds only the items from this call and
            // must be consumed before the next call.
            toPostList.Clear();

            if (Alm == true)
            {

                // With alarm messages disabled, the method returns an empty list while alarmed.
                if (AlmMsgEnable == false)
                {
                    return;
                }

                foreach (var d in DestArray)
                {
                    if (d != null)
                    {
                        if (d.AlmSended == false)
                        {
                            // Seconds since the rising edge, or since the last resend, measured
                            // from the StartSeconds value that CheckAlarm_IsFirst or the resend
                            // branch set.
                            d.AlmMsgDelayCur = UtilsCommon.GetNowSeconds() - d.StartSeconds;

                            MyLogger.Info(String.Format("{0} 提交报警消息到用户组 {1} 倒计时 {2}/{3}", Name, d.UserGroup.Name, d.AlmMsgDelayCur, d.AlmMsgDelay));

                            // The message text is built on every pending call, even when the delay
                            // has not yet elapsed.
                            string content = MyTag.GetValueContent(AlmContent, GetBox(), this);

                            // For example, with StartSeconds 1000 and AlmMsgDelay 30, a call at
                            // 1020 gives 20, which is below 30, so it waits; at 1030 it sends.
                            // AlmSended is set before queuing, so each countdown produces a single
                            // batch for that destination.
                            if (d.AlmMsgDelayCur >= d.AlmMsgDelay)
                            {
                                d.AlmSended = true;

                                //报警消息
                                // 直接发到队列中 
                                foreach (MyUser myUser in d.UserGroup.UserList.Values)
                                {
                                    MyLogger.Warn($"total user ,{d.UserGroup.UserList.Count} ,{myUser.Name}");
                                    if (d.EnableWeChat == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableWeChat == true)
                                        {
                                            AddToPostList(SendMethod.WeChat, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} wechat is not enable ,not post wechat");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} wechat is not enable ,not post wechat");
                                    }

                                    if (d.EnableWeCom == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableWeCom == true)
                                        {
                                            AddToPostList(SendMethod.WeCom, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} wecom is not enable ,not post wecom");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} wecom is not enable ,not post wecom");
                                    }

                                    if (d.EnableSMS == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableSMS == true)
                                        {
                                            AddToPostList(SendMethod.SMS, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} sms is not enable ,not post sms");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} sms is not enable ,not post sms");
                                    }

                                    if (d.EnableCall == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableCall == true)
                                        {
                                            AddToPostList(SendMethod.CALL, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} call is not enable ,not post call");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} call is not enable ,not post call");
                                    }

                                    if (d.EnableSpeech == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableSpeech == true)
                                        {
                                            AddToPostList(SendMethod.Speech, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} speech is not enable ,not post speech");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} speech is not enable ,not post speech");
                                    }

                                    if (d.EnableBot == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableBot == true)
                                        {
                                            AddToPostList(SendMethod.Bot, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} bot is not enable ,not post bot");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} bot is not enable ,not post bot");
                                    }

                                    if (d.EnableEmail == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableEmail == true)
                                        {
                                            AddToPostList(SendMethod.Email, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} email is not enable ,not post email");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} email is not enable ,not post email");
                                    }

                                    if (d.EnableSP == true)
                                    {
                                        if (myUser.Enable == true && myUser.EnableSP == true)
                                        {
                                            AddToPostList(SendMethod.SP, AlmMsgType.Alm, myUser, content, toPostList, d);
                                        }
                                        else
                                        {
                                            MyLogger.Debug($"user: {myUser.Name} sp is not enable ,not post sp");
                                        }
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"usergroup: {d.UserGroup?.Name} sp is not enable ,not post sp");
                                    }
                                }
                            }
                        }
                        else
                        {
                            // After sending, this measures the time beyond the initial delay.
                            // Example: with AlmMsgDelay 30 and ReSendIntVal 60, a resend is armed
                            // once more than 3630 seconds have passed since StartSeconds. It then
                            // resets StartSeconds and AlmSended, so the message goes out again
                            // after another 30 seconds.
                            long Interval = UtilsCommon.GetNowSeconds() - d.StartSeconds - d.AlmMsgDelay;
                            if (ReSendEnable == true)
                            {
                                if (Interval > ReSendIntVal * 60)
                                {
                                    MyLogger.Warn($" {Interval} seconds passed, re post msg of {Name}  ");
                                    d.StartSeconds = UtilsCommon.GetNowSeconds();
                                    d.AlmSended = false;
                                }
                            }
                        }
                    }
                }

            }
            else
            {
                // With reset messages disabled, the method returns an empty list while not
                // alarmed.
                if (RstMsgEnable == false)
                {
                    return;
                }
                foreach (var d in DestArray)
                {
                    // A reset message goes only to destinations that already received the alarm
                    // message. If the alarm cleared before AlmMsgDelay elapsed, no reset message
                    // is sent.
                    if (d != null && d.AlmSended == true && d.RstSended == false)
                    {
                        // Counted from the StartSeconds value that CheckAlarm_IsFirst set at the
                        // falling edge and compared against RstMsgDelay.
                        d.RstMsgDelayCur = UtilsCommon.GetNowSeconds() - d.StartSeconds;
                        MyLogger.Info(String.Format("{0} 发送消息到用户组 {1} 倒计时 {2}/{3}", Name, d.UserGroup.Name, d.RstMsgDelayCur, d.RstMsgDelay));

                        if (d.RstMsgDelayCur >= d.RstMsgDelay)
                        {
                            // Set before queuing, so each falling edge sends at most one reset
                            // batch per destination.
                            d.RstSended = true;
                            //报警恢复消息
                            string content = MyTag.GetValueContent(RstContent, GetBox(), this);

                            // Uses the same per-channel checks on destination and user as the
                            // alarm branch, tagged as a reset message.
                            foreach (MyUser myUser in d.UserGroup.UserList.Values)
                            {
                                if (d.EnableWeChat == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableWeChat == true)
                                    {
                                        AddToPostList(SendMethod.WeChat, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} wechat is not enable ,not post wechat");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} wechat is not enable ,not post wechat");
                                }

                                if (d.EnableWeCom == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableWeCom == true)
                                    {
                                        AddToPostList(SendMethod.WeCom, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} wecom is not enable ,not post wecom");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} wecom is not enable ,not post wecom");
                                }

                                if (d.EnableSMS == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableSMS == true)
                                    {
                                        AddToPostList(SendMethod.SMS, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} sms is not enable ,not post sms");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} sms is not enable ,not post sms");
                                }

                                if (d.EnableCall == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableCall == true)
                                    {
                                        AddToPostList(SendMethod.CALL, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} call is not enable ,not post call");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} call is not enable ,not post call");
                                }

                                if (d.EnableSpeech == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableSpeech == true)
                                    {
                                        AddToPostList(SendMethod.Speech, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} speech is not enable ,not post speech");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} speech is not enable ,not post speech");
                                }

                                if (d.EnableBot == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableBot == true)
                                    {
                                        AddToPostList(SendMethod.Bot, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} bot is not enable ,not post bot");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} bot is not enable ,not post bot");
                                }

                                if (d.EnableEmail == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableEmail == true)
                                    {
                                        AddToPostList(SendMethod.Email, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} email is not enable ,not post email");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} email is not enable ,not post email");
                                }

                                if (d.EnableSP == true)
                                {
                                    if (myUser.Enable == true && myUser.EnableSP == true)
                                    {
                                        AddToPostList(SendMethod.SP, AlmMsgType.Rst, myUser, content, toPostList, d);
                                    }
                                    else
                                    {
                                        MyLogger.Debug($"user: {myUser.Name} sp is not enable ,not post sp");
                                    }
                                }
                                else
                                {
                                    MyLogger.Debug($"usergroup: {d.UserGroup?.Name} sp is not enable ,not post sp");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 向待发送队列中添加项目
        /// </summary>
        /// <param name="sendMethod"></param>
        /// <param name="almMsgType"></param>
        /// <param name="myUser"></param>
        /// <param name="content"></param>
        /// <param name="toPostList"></param>
        /// <param name="myDest"></param>
        public void AddToPostList(SendMethod sendMethod, AlmMsgType almMsgType, MyUser myUser, string content, List<ToPostItem> toPostList, MyDest myDest)
        {
            // The destination is used only in this log line; the queued item records the channel,
            // type, user, text and this alarm.
            MyLogger.Warn($"add to post list: type:{almMsgType}, method: {sendMethod} ,dst: {myUser.Name}/{myDest.UserGroup.Name}, content: {content}");
            var toPostTemp = new ToPostItem
            {
                content = content,
                myUser = myUser,
                sendMethod = sendMethod,
                AlmMsgType = almMsgType,
                alarmitem = this
            };
            toPostList.Add(toPostTemp);
        }

        /// <summary>
        /// Walks the box's dictionaries by name through five levels and returns null as soon as one
        /// name is missing. It then compares almName with the HH, H, L, LL and EQ alarms in that
        /// order, where the first match wins and absent alarms are skipped. A null box throws.
        /// </summary>
        public static MyAlarm GetAlarm(MyBox box, string driverName, string channelName, string deviceName, string groupName, string tagName, string almName)
        {
            if (!box.DriverList.TryGetValue(driverName, out var driver))
            {
                return null;
            }

            if (!driver.ChannelList.TryGetValue(channelName, out var channel))
            {
                return null;
            }

            if (!channel.DeviceList.TryGetValue(deviceName, out var device))
            {
                return null;
            }

            if (!device.GroupList.TryGetValue(groupName, out var group))
            {
                return null;
            }

            if (!group.TagList.TryGetValue(tagName, out var tag))
            {
                return null;
            }

            if (tag.AlarmHH?.Name == almName)
            {
                return tag.AlarmHH;
            }

            if (tag.AlarmH?.Name == almName)
            {
                return tag.AlarmH;
            }

            if (tag.AlarmL?.Name == almName)
            {
                return tag.AlarmL;
            }

            if (tag.AlarmLL?.Name == almName)
            {
                return tag.AlarmLL;
            }

            if (tag.AlarmEQ?.Name == almName)
            {
                return tag.AlarmEQ;
            }

            return null;
        }

        /// <summary>
        /// Same as the path overload, but it looks the tag up only in the box's system tag group.
        /// </summary>
        public static MyAlarm GetAlarm(MyBox box, string tagName, string almName)
        {
            if (!box.mySysTagGroup.TagList.TryGetValue(tagName, out var tag))
            {
                return null;
            }

            if (tag.AlarmHH?.Name == almName)
            {
                return tag.AlarmHH;
            }

            if (tag.AlarmH?.Name == almName)
            {
                return tag.AlarmH;
            }

            if (tag.AlarmL?.Name == almName)
            {
                return tag.AlarmL;
            }

            if (tag.AlarmLL?.Name == almName)
            {
                return tag.AlarmLL;
            }

            if (tag.AlarmEQ?.Name == almName)
            {
                return tag.AlarmEQ;
            }

            return null;
        }
    }

}
