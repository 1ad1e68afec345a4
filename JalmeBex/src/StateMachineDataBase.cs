/*
 * Holds shared state for one device connection: status and sub-status, each with the tick of its
 * last change, a mission queue and pending alarm posts. Callers use EnqueueMission, which blocks
 * while polling until DequeueMission, run by some loop, marks the mission finished or the timeout
 * passes. RealDriver must be set before missions are dequeued. PostMessage sends alarms through
 * Program's MQTT client and reads GetBox for the source name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using HslCommunication;
using HslCommunication.Core;
using IxbeVex;

namespace JalmeBex;

public class StateMachineDataBase
{
    [Browsable(false)] public ReaderWriterLockSlim ReaderLockSlim = new();

    /// <summary>
    /// ToSend checks this between posts; once the token is cancelled, the remaining items are
    /// skipped.
    /// </summary>
    public System.Threading.CancellationToken m_token;

    /// <summary>
    /// The Status setter writes DateTime.Now.Ticks here only when the value actually changes, so it
    /// marks when the current status began, not when it was last assigned.
    /// </summary>
    public long m_lastStatusTicks;

    public long m_lastSubStatusTicks;

    public ConcurrentQueue<Mission> Missions = new();

    public RealDriverBase RealDriver;

    public ENUM_STATUS_CONN m_status;

    public ENUM_SUBSTATUS_CONN m_substatus;

    public List<ToPostItem> ToPostList = new();

    public bool Enable { get; set; }

    public ENUM_STATUS_CONN Status
    {
        get => m_status;
        set
        {
            if (value != m_status) m_lastStatusTicks = DateTime.Now.Ticks;
            m_status = value;
        }
    }

    public ENUM_SUBSTATUS_CONN Substatus
    {
        get => m_substatus;
        set
        {
            if (value != m_substatus) m_lastSubStatusTicks = DateTime.Now.Ticks;
            m_substatus = value;
        }
    }

    public int LastDay { get; set; }


    /// <summary>
    /// Returns null in this class. PostMessage reads GetBox().Name, so any subclass that posts
    /// messages must override this.
    /// </summary>
    public virtual MyBox? GetBox()
    {
        return null;
    }


    /// <summary>
    /// Posts items one at a time in list order and ignores each post's result. After cancellation
    /// it logs one error and stops.
    /// </summary>
    public void ToSend(List<ToPostItem> toPostList)
    {
        foreach (var toPostItem in toPostList)
        {
            if (m_token.IsCancellationRequested)
            {
                MyLogger.Error("IsCancellationRequested is true, ToSend break");
                break;
            }

            PostMessage(toPostItem);
        }
    }


    public bool PostMessage(ToPostItem toPostItem)
    {
        // The fields come from the alarm item, its parent tag and the target user; the destination
        // field is chosen below by send method.
        var msg = new MyMsgMsg();
        msg.AlmFullName = toPostItem.alarmitem.GetFullName(toPostItem.AlmMsgType);
        msg.DstUserName = toPostItem.myUser.Name;
        msg.AlmMsgType = toPostItem.AlmMsgType;
        msg.SendMethod = toPostItem.sendMethod;
        msg.Content = toPostItem.content;
        msg.TagComment = toPostItem.alarmitem.MyParent.Comment;
        msg.Comment = toPostItem.alarmitem.Comment;
        msg.Src = GetBox().Name;
        msg.AlmTime = toPostItem.alarmitem.AlmTime;
        msg.MsgId = msg.CreatMsgId();
        msg.SendStatus = SendStatus.NotSend;
        msg.NotSendEnable = toPostItem.myUser.NotSendEnable;
        msg.NotSendIntVal = toPostItem.myUser.NotSendIntVal;

        // A method not listed here leaves Dst unset; SMS, CALL and SP all use the
        // phone number.
        switch (toPostItem.sendMethod)
        {
            case SendMethod.WeChat:
                msg.Dst = toPostItem.myUser.OpenID;
                break;
            case SendMethod.WeCom:
                msg.Dst = toPostItem.myUser.WeCom;
                break;
            case SendMethod.SMS:
                msg.Dst = toPostItem.myUser.Phone;
                break;
            case SendMethod.CALL:
                msg.Dst = toPostItem.myUser.Phone;
                break;
            case SendMethod.Bot:
                msg.Dst = toPostItem.myUser.WebHook;
                break;
            case SendMethod.Email:
                msg.Dst = toPostItem.myUser.Email;
                break;
            case SendMethod.SP:
                msg.Dst = toPostItem.myUser.Phone;
                break;
        }
        
        // A null client counts as a failed post. There is a single retry after 10 ms, and its
        // result is returned as it is.
        var status = Program._myMqttSyncClient?.PostAlmMsg(msg) ?? false;
        if (!status)
        {
            Thread.Sleep(10);
            MyLogger.Warn("ReTry PostAlmMsg");
            status = Program._myMqttSyncClient?.PostAlmMsg(msg) ?? false;;
        }

        return status;
    }


    /// <summary>
    /// Blocks the caller and checks every 20 ms; for example, TimeoutSeconds of 5 gives about 250
    /// checks before a "timeout" result. The mission stays in the queue after a timeout and can
    /// still run later.
    /// </summary>
    public OperateResult EnqueueMission(Mission mission)
    {
        Missions.Enqueue(mission);
        var sw = DateTime.Now;
        do
        {
            HslHelper.ThreadSleep(20);

            if (mission.Finished) return mission.operateResult;
        } while ((DateTime.Now - sw).TotalSeconds <= mission.TimeoutSeconds);

        return new OperateResult
        {
            IsSuccess = false,
            Message = "timeout"
        };
    }


    public void DequeueMission()
    {
        // The loop drains what was queued at the start of the call as well as anything enqueued
        // while draining.
        if (Missions.Count <= 0) return;

        while (Missions.TryDequeue(out var tmission))
        {
            if (tmission == null) break;
            try
            {
                switch (tmission.Type)
                {
                    case MissionType.WriteVaue:
                    {
                        var tag = tmission.WriteTag;

                        tmission.operateResult = RealDriver.Write2Device(tag.DataType, tag.Value, tag.AddrType, tag.AddrValue, tag.BitEnable, tag.BitMask);
                        // Waits 100 ms after each write before the next mission runs, spacing out
                        // device writes.
                        HslHelper.ThreadSleep(100);
                    }
                        break;
                    case MissionType.BrowseItem:
                        tmission.operateResult = RealDriver.BrowseItem();
                        break;
                    case MissionType.BrowseServer:
                        tmission.operateResult = RealDriver.BrowseServer();
                        break;
                }
            }
            catch (Exception e)
            {
                // If an exception is thrown, operateResult keeps whatever value it had. The
                // finally block still marks the mission finished, so the waiting EnqueueMission
                // returns that value instead of timing out.
                MyLogger.Info("ExecuteThreadInsertMission 写入失败 " + e.Message);
            }
            finally
            {
                tmission.Finished = true;
            }
        }
    }


    // 辅助方法：构建PLC地址  

    public string BuildPLCAddress<T>(string addrType, T addrValue)
    {
        // Leaves address formatting to the driver, so RealDriver must already be set.
        return RealDriver.BuildPLCAddress(addrType, addrValue);
    }
}
