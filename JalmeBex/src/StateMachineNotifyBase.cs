/*
 * Queues outgoing alarm messages and suppresses repeats for the same alarm and destination user
 * within a set number of minutes. Enqueue and Dequeue both ask CheckIfNeedSend, which consults
 * SendedMsgMsgList. SetSendSuccess and SetSendFail keep that list current, so a send recorded
 * after a message was queued can still drop it at dequeue time. Each result is also raised as
 * OnSendStatusChanged, added to the notify object's MsgList, and written to history. SetSendFail
 * returns a fresh clone for a retry. ClearForNewDay empties MsgList once per day and prunes the
 * cache.
 */
using Microsoft.EntityFrameworkCore;
using IxbeVex;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace JalmeBex
{
    public class StateMachineNotifyBase
    {
        /// <summary>
        /// Pending messages; ConcurrentQueue lets producers and the sender touch it from different
        /// threads.
        /// </summary>
        public ConcurrentQueue<MyMsgMsg> ppQueue { get; set; } = new ConcurrentQueue<MyMsgMsg>();

        public MyMsgMsg myMsgMsg { get; set; }
        /// <summary>
        /// Last send result per "alarm:user" key, overwritten on every success or failure.
        /// </summary>
        public ConcurrentDictionary<string, MyMsgMsg> SendedMsgMsgList { get; set; } = new ConcurrentDictionary<string, MyMsgMsg>();

        public MyMsgMsg CurItem { get; set; }

        public int LastDay;
        /// <summary>
        /// Shared sequence across successes and failures; the first recorded result gets 1.
        /// </summary>
        public int sendTimes = 1;

        public bool Enable { get; set; }

        public int CurReTryTimes { get; set; }
        public int ReGetTokenTimesMax { get; set; }
        public int CurGetTokenTimes { get; set; }
        public bool TokenRenewed { get; set; }

        public MyNotify myNotify;

        public MyNotify GetSelf()
        {
            return myNotify;
        }


        public event EventHandler<MyEventArgs> OnSendStatusChanged;


        /// <summary>
        /// Null is ignored. A message blocked by CheckIfNeedSend is not queued and keeps its
        /// previous SendStatus.
        /// </summary>
        public void Enqueue(MyMsgMsg item)
        {
            if (item == null)
            {
                return;
            }

            bool canBeEnqueue = CheckIfNeedSend(item);

            if (canBeEnqueue)
            {
                item.SendStatus = SendStatus.SEND_WAITING;
                ppQueue.Enqueue(item);
            }
        }
        /// <summary>
        /// Takes items until one still passes CheckIfNeedSend and returns it; returns null when the
        /// queue empties. Each rejected item has already been marked dequeued and is discarded.
        /// Recursion depth equals the number of rejected items.
        /// </summary>
        public MyMsgMsg Dequeue()
        {
            bool isok;
            MyMsgMsg item;
            isok = ppQueue.TryDequeue(out item);
            if (!isok)
            {
                return null;
            }
            item.SendStatus = SendStatus.SEND_DEQUEUED;
            bool canBeEnqueue = CheckIfNeedSend(item);

            if (canBeEnqueue)
            {
                return item;
            }
            return Dequeue();
        }


        public string GetUserAlarmPair(string almFullName, string userName)
        {
            return almFullName + ":" + userName;
        }

        /// <summary>
        /// Blocks a message only when suppression is enabled and the cached last send for the same
        /// pair succeeded fewer than NotSendIntVal minutes ago. For example, with an interval of
        /// 10, a success 4 minutes ago blocks the message, and one 12 minutes ago lets it through.
        /// An interval of 0 never blocks.
        /// </summary>
        public bool CheckIfNeedSend(MyMsgMsg item)
        {
            MyLogger.Debug($"CheckIfNeedSend {item.MsgId}");
            string almFullName = item.AlmFullName;

            string userName = item.DstUserName;

            string pairStr = GetUserAlarmPair(almFullName, userName);

            int checkMinute = item.NotSendIntVal;
            bool enable = item.NotSendEnable;

            if (enable)
            {
                bool gotit;
                MyMsgMsg outMsgMsg;
                gotit = SendedMsgMsgList.TryGetValue(pairStr, out outMsgMsg);
                if (gotit)
                {
                    if (outMsgMsg.SendStatus == SendStatus.SEND_SUCCESS)
                    {
                        bool isok;
                        DateTime _time;
                        isok = DateTime.TryParse(outMsgMsg.SendTime, out _time);
                        if (!isok)
                        {
                            MyLogger.Error($"failed parse {outMsgMsg.SendTime}  to DateTime ");
                            // An unreadable SendTime counts as sent just now, so the message is
                            // blocked whenever the interval is positive.
                            _time = DateTime.Now;
                        }

                        var durTime = DateTime.Now - _time;
                        if (durTime.TotalMinutes < checkMinute)
                        {
                            //time is too short
                            MyLogger.Info($"time since the last sending {pairStr} is {durTime.TotalMinutes:F2} minutes,  less than {checkMinute} minutes, will not enqueue ,MsgId:{item.MsgId} ");
                            return false;
                        }
                        return true;
                    }
                    else if (outMsgMsg.SendStatus == SendStatus.SEND_FAILED)
                    {
                        MyLogger.Warn($"last times {pairStr } is send failed, will enqueue again,MsgId:{item.MsgId}");
                        return true;
                    }
                    MyLogger.Warn($"{pairStr} outMsgMsg.SendStatus {outMsgMsg.SendStatus}, default enqueue,MsgId:{item.MsgId}");
                    return true;
                }
                return true;
            }
            return true;
        }
        /// <summary>
        /// Records a delivered message. Updating the cache here starts the suppression window that
        /// CheckIfNeedSend checks for the same alarm and user.
        /// </summary>
        public void SetSendSuccess(MyMsgMsg item)
        {
            item.ID = 0;
            item.SendTimes = sendTimes++;

            item.SendStatus = SendStatus.SEND_SUCCESS;
            MyLogger.Info($"SEND_SUCCESS : MsgId: {item.MsgId}, dst: {item.Dst} content: {item.Content}");

            string almFullName = item.AlmFullName;

            string userName = item.DstUserName;

            string pairStr = GetUserAlarmPair(almFullName, userName);
            // Both factories return the new item, so the entry always becomes the latest result.
            this.SendedMsgMsgList.AddOrUpdate(pairStr, k => { return item; }, (k, oldMsgMsg) => { return item; });
            item.Src = Program._boxName;
            if (OnSendStatusChanged != null)
            {
                MyEventArgs e = new MyEventArgs();
                e.item = item;
                OnSendStatusChanged(this, e);
            }
            GetSelf().MsgList.TryAdd(item.MsgId, item);
            HistoryEF.InsertHisory(item);
        }

        /// <summary>
        /// Records the failure the same way as a success, except that Src is not set. Returns a
        /// clone with a MsgId derived from the retry count and a cleared error. The returned clone
        /// is not queued here.
        /// </summary>
        public MyMsgMsg SetSendFail(MyMsgMsg item, int ReTryTimes)
        {
            item.ID = 0;
            item.SendTimes = sendTimes++;

            item.SendStatus = SendStatus.SEND_FAILED;
            MyLogger.Error($"SEND_FAILED : MsgId: {item.MsgId}, dst: {item.Dst} content: {item.Content}");

            string almFullName = item.AlmFullName;
            string userName = item.DstUserName;
            string pairStr = GetUserAlarmPair(almFullName, userName);
            this.SendedMsgMsgList.AddOrUpdate(pairStr, k => { return item; }, (k, oldMsgMsg) => { return item; });

            if (OnSendStatusChanged != null)
            {
                MyEventArgs e = new MyEventArgs();
                e.item = item;
                OnSendStatusChanged(this, e);
            }

            GetSelf().MsgList.TryAdd(item.MsgId, item);

            HistoryEF.InsertHisory(item);

            var newItem = item.Clone(item.MyParent);
            newItem.MsgId = MyMsgMsg.GetIncMsgId(newItem.MsgId, ReTryTimes);
            newItem.ErrorMessage = "";

            return newItem;

        }

        /// <summary>
        /// Runs only when the day of the month differs from LastDay. GetSelf or its MsgList may be
        /// null; the `?.` calls then skip the clear.
        /// </summary>
        public void ClearForNewDay()
        {
            if (System.DateTime.Now.Day != this.LastDay)
            {
                MyLogger.Info("ClearForNewDay", "ClearForNewDay");

                GetSelf()?.MsgList?.Clear();

                LastDay = System.DateTime.Now.Day;

                CleanCache();
            }
        }
        /// <summary>
        /// Removes entries whose SendTime is unreadable or more than 1440 minutes old. For example,
        /// an entry sent 25 hours ago (1500 min) is removed, and one from 23 hours ago stays and
        /// can still block repeats. ConcurrentDictionary allows removal while it is being
        /// enumerated.
        /// </summary>
        public void CleanCache()
        {
            foreach (var item in this.SendedMsgMsgList)
            {
                bool isok;
                DateTime _time;
                isok = System.DateTime.TryParse(item.Value.SendTime, out _time);
                if (isok)
                {
                    var durTime = DateTime.Now - _time;
                    if (durTime.TotalMinutes > 60 * 24)
                    {
                        //删除发送时间超过1天的
                        MyMsgMsg outMsgMsg;
                        this.SendedMsgMsgList.TryRemove(item.Key, out outMsgMsg);
                        MyLogger.Info("从缓存中删除24小时之前发送的报警记录： " + item.Key);
                    }
                }
                else//发送时间为空的
                {
                    MyMsgMsg outMsgMsg;
                    this.SendedMsgMsgList.TryRemove(item.Key, out outMsgMsg);
                    MyLogger.Info("从缓存中删除没有发送时间的报警记录： " + item.Key);
                }

            }
        }
    }
}
