/*
 * Sends queued notices through a bot device, one at a time, in a single worker loop. task_work
 * binds the device and calls InitService, which sets Status to READY. It then calls Run and
 * ClearForNewDay over and over until the token is cancelled. Run is a two-state machine. In READY
 * it dequeues one notice into myMsgMsg. In SEND_KFMSG it sends that notice and then marks it sent,
 * retries after a second, or marks the final failure and goes back to READY. Status, myMsgMsg and
 * CurReTryTimes carry one notice across Run calls, so each call picks up where the last one
 * stopped.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using System.Numerics;

namespace JalmeBex
{
    /// <summary>
    /// Delivers queued notices through a IxbeVex.MyBot device, one notice at a time.
    /// </summary>
    public class StateMachineNotifyBot : StateMachineNotifyBase
    {
        /// <summary>
        /// Typed handle to the same object stored in myNotify. Run uses it for do_SendMessage and
        /// ReTryTimes, so task_work must assign it before Run reaches SEND_KFMSG.
        /// </summary>
        private IxbeVex.MyBot m_self;
        /// <summary>
        /// Each constructor call overwrites this, so it refers to the most recently built instance.
        /// </summary>
        public static StateMachineNotifyBot Instance { get; set; }
        /// <summary>
        /// Run handles only READY and SEND_KFMSG. In UNKNOWN, which holds until StartWork, or in
        /// any other member, Run does nothing and returns.
        /// </summary>
        public enum ENUM_STATUS_WECHAT
        {
            UNKNOWN = 0,
            CHECK_AUTH = 1,
            CHECK_AUTH_FAILED = 2,
            READY = 3,
            SEND_KFMSG = 4,
            GET_TOKEN = 5,
            STOP = 6
        }
        public ENUM_STATUS_WECHAT Status { get; set; } = ENUM_STATUS_WECHAT.UNKNOWN;
        public StateMachineNotifyBot() : base()
        {
            // Counters start at zero, and Enable stays false until StartWork.
            Instance = this;
            CurItem = null;
            CurReTryTimes = 0;
            ReGetTokenTimesMax = 0;
            CurGetTokenTimes = 0;
            Enable = false;
        }
        ~StateMachineNotifyBot()
        {
        }
        public void StartWork()
        {
            // Without READY, Run's switch matches no case and no notice is ever dequeued.
            Status = ENUM_STATUS_WECHAT.READY;
            Enable = true;
        }
        public void StopWork()
        {
            // Run in this class does not read Enable, and Status is left as it is.
            Enable = false;
        }
        public void InitService()
        {
            StartWork();
        }
        /// <summary>
        /// Loops until the token is cancelled. device must be a IxbeVex.MyBot, or the cast throws
        /// and the outer catch ends the task. A null device throws at the first log call, before
        /// any catch.
        /// </summary>
        public void task_work(CancellationToken token, IxbeVex.MyNotify device)
        {
            IxbeVex.MyLogger.Warn("start notify:  " + device.Name);
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            try
            {
                // A failed cast jumps to the outer catch, so the loop never runs and only the exit
                // message follows.
                m_self = (IxbeVex.MyBot)device;
                myNotify = m_self;
                InitService();
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Each cycle is timed on its own. The time covers Run, ClearForNewDay and
                        // any sleep inside them or in the catch below, and the warning fires above
                        // 3000 ms.
                        stopWatch.Reset();
                        stopWatch.Start();
                        Run();
                        ClearForNewDay();
                    }
                    catch (Exception ex)
                    {
                        // The task survives an error in one cycle. Status is unchanged, so the
                        // next cycle repeats the same state; for example, a throw from
                        // do_SendMessage resends the same notice without counting a retry.
                        IxbeVex.MyLogger.Error(ex.Message);
                        if (ex.InnerException != null) { IxbeVex.MyLogger.Error(ex.InnerException.ToString()); }

                        Thread.Sleep(1000);
                    }
                    finally
                    {
                        stopWatch.Stop();
                        if (stopWatch.ElapsedMilliseconds > 1000 * 3)
                        {
                            IxbeVex.MyLogger.Warn(string.Format("{0} cycle time too long : {1} ms", device.Name, stopWatch.ElapsedMilliseconds));
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Only failures outside the per-cycle try get here, such as the cast or
                // InitService.
                IxbeVex.MyLogger.Error(ex.Message);
            }

            IxbeVex.MyLogger.Warn("exit task notify:  " + device.Name);
        }
        public bool Run()
        {
          // The result is always true, and task_work ignores it.
          switch (Status)
            {
                case StateMachineNotifyBot.ENUM_STATUS_WECHAT.READY:
                    {
                        myMsgMsg = Dequeue();
                        if (myMsgMsg == null)
                        {
                            // A null from Dequeue means nothing to send. The 300 ms pause paces
                            // polling of the queue.
                            Thread.Sleep(300);
                        }
                        else
                        {
                            Status = StateMachineNotifyBot.ENUM_STATUS_WECHAT.SEND_KFMSG;
                            // The retry count restarts for each new notice.
                            CurReTryTimes = 0;
                        }
                    }
                    break;
                case StateMachineNotifyBot.ENUM_STATUS_WECHAT.SEND_KFMSG:
                    IxbeVex.MyLogger.Info("ENUM_STATUS_WECHAT.SEND_KFMSG");
                    var retSend = m_self.do_SendMessage(myMsgMsg);

                    if (retSend)
                    {
                        SetSendSuccess(myMsgMsg);
                        Status = StateMachineNotifyBot.ENUM_STATUS_WECHAT.READY;
                    }
                    else
                    {
                        // CurReTryTimes counts failures. With ReTryTimes = 2: the first failure
                        // gives 1 and a retry, the second gives 2 and a retry, the third gives 3 >
                        // 2 and the notice is given up, so three attempts in all.
                        CurReTryTimes++;
                        if (CurReTryTimes > m_self.ReTryTimes)
                        {
                            // SetSendFail runs on every failure, not only the last, and its return
                            // value replaces myMsgMsg.
                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);
                            Status = StateMachineNotifyBot.ENUM_STATUS_WECHAT.READY;
                        }
                        else
                        {
                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);
                            IxbeVex.MyLogger.Error($"send fail , will re send {CurReTryTimes}/{m_self.ReTryTimes}");
                            Status = StateMachineNotifyBot.ENUM_STATUS_WECHAT.SEND_KFMSG;
                            // This pause counts toward the cycle time that task_work measures.
                            Thread.Sleep(1000);
                        }
                    }
                    break;
  
            }

            return true;
        }
    }
}
