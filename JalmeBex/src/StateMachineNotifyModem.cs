/*
 * Sends queued notices through a modem, as a text or as a call. task_work casts the device and
 * sets Status to READY via InitService. It loops over Run and ClearForNewDay until cancellation,
 * then closes the port. In READY, Run idles while Enable is false. Otherwise it opens the port,
 * dequeues one notice, and picks SEND_KFMSG or CALL from the notice's SendMethod. Both sending
 * states retry after a one-second pause until CurReTryTimes exceeds the device's ReTryTimes, then
 * return to READY. Status, myMsgMsg and CurReTryTimes carry a notice between Run calls.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Newtonsoft.Json;
using IxbeVex;
using System.Net.NetworkInformation;
using System.Numerics;

namespace JalmeBex
{
    /// <summary>
    /// Delivers queued notices through a IxbeVex.MyModem device, either as a text or as a call,
    /// depending on each notice's SendMethod.
    /// </summary>
    public class StateMachineNotifyModem : StateMachineNotifyBase
    {
        /// <summary>
        /// Typed handle to the device also stored in myNotify. Run uses it for OpenCom,
        /// do_SendMessage, do_Call and ReTryTimes.
        /// </summary>
        private IxbeVex.MyModem m_self;
        /// <summary>
        /// Replaced by each new instance, so it points at the last one constructed.
        /// </summary>
        public static StateMachineNotifyModem Instance { get; set; }
        /// <summary>
        /// Run handles READY, SEND_KFMSG and CALL. UNKNOWN, the value until StartWork, and the
        /// other members make Run do nothing.
        /// </summary>
        public enum ENUM_STATUS_MODEM
        {
            UNKNOWN = 0,
            CHECK_AUTH = 1,
            CHECK_AUTH_FAILED = 2,
            READY = 3,
            SEND_KFMSG = 4,
            GET_TOKEN = 5,
            STOP = 6,
            CALL = 7
        }
        public ENUM_STATUS_MODEM Status { get; set; } = ENUM_STATUS_MODEM.UNKNOWN;
        public StateMachineNotifyModem() : base()
        {
            // Counters start at zero, and Enable stays false until StartWork.
            Instance = this;
            CurItem = null;
            CurReTryTimes = 0;
            ReGetTokenTimesMax = 0;
            CurGetTokenTimes = 0;
            Enable = false;
        }
        ~StateMachineNotifyModem()
        {
        }
        public void StartWork()
        {
            // Setting Enable here is what lets the READY case open the port and dequeue.
            Status = ENUM_STATUS_MODEM.READY;
            Enable = true;
        }
        public void StopWork()
        {
            // Once Enable is false, READY only sleeps. A notice already in SEND_KFMSG or CALL is
            // still sent or given up before that takes effect.
            Enable = false;
        }
        public void InitService()
        {
            StartWork();
        }
        /// <summary>
        /// device must be a IxbeVex.MyModem, or the cast throws and the outer catch ends the task.
        /// A null device throws at the first log call, before any catch.
        /// </summary>
        public void task_work(CancellationToken token, IxbeVex.MyNotify device)
        {
            IxbeVex.MyLogger.Warn("start notify:  " + device.Name);
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            try
            {
                // A device of another type throws here into the outer catch, so the loop and
                // CloseCom are both skipped.
                m_self = (IxbeVex.MyModem)device;
                myNotify = m_self;
                InitService();
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // Each cycle is timed from here. Sleeps in Run, including the 3000 ms wait
                        // after a failed OpenCom, count toward the 3000 ms warning.
                        stopWatch.Reset();
                        stopWatch.Start();
                        Run();
                        ClearForNewDay();
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the loop goes on after a second. Status is kept,
                        // so the same step runs again; a throw from do_SendMessage or do_Call
                        // repeats the attempt without raising CurReTryTimes.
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
                // This is reached only when the loop ends by cancellation. An exception caught by
                // the outer catch skips it.
                m_self?.CloseCom();
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-cycle try, such as the cast, InitService or
                // CloseCom.
                IxbeVex.MyLogger.Error(ex.Message);
            }

            IxbeVex.MyLogger.Warn("exit task notify:  " + device.Name);
        }
        public bool Run()
        {
            // ret receives the result of OpenCom, do_SendMessage or do_Call. Run itself returns
            // true regardless.
            bool ret = false;
            switch (Status)
            {
                case ENUM_STATUS_MODEM.READY:
                    {
                        if(!Enable)
                        {
                            // While disabled, nothing is dequeued; the 300 ms wait paces the
                            // check.
                            Thread.Sleep(300);
                        }
                        else
                        {
                            // OpenCom is called on every enabled READY pass, including passes
                            // where the queue turns out to be empty.
                            ret = m_self.OpenCom();
                            if(!ret)
                            {
                                // After the 3000 ms wait, break leaves the switch before Dequeue,
                                // so no notice is taken while the port cannot be opened.
                                Thread.Sleep(3000);
                                break;
                            }

                            myMsgMsg = Dequeue();
                            if (myMsgMsg == null)
                            {
                                // A null from Dequeue means nothing to send this pass.
                                Thread.Sleep(300);
                            }
                            else
                            {

                                // If SendMethod is neither CALL nor SMS, Status stays READY, and
                                // this notice gets no SetSendSuccess or SetSendFail call here.
                                if(myMsgMsg.SendMethod == SendMethod.CALL)
                                {
                                    Status = ENUM_STATUS_MODEM.CALL;
                                    CurReTryTimes = 0;
                                }
                                else if (myMsgMsg.SendMethod == SendMethod.SMS)
                                {
                                    Status = ENUM_STATUS_MODEM.SEND_KFMSG;
                                    CurReTryTimes = 0;
                                }
                                
                            }
                        }
                    }
                    break;
                case ENUM_STATUS_MODEM.SEND_KFMSG:
                    IxbeVex.MyLogger.Info("ENUM_STATUS_MODEM.SEND_KFMSG");
                    // SMS path. Each attempt goes through do_SendMessage with the current
                    // myMsgMsg.
                    ret = m_self.do_SendMessage(myMsgMsg);

                    if (ret)
                    {
                        SetSendSuccess(myMsgMsg);
                        Status = ENUM_STATUS_MODEM.READY;
                    }
                    else
                    {
                        // CurReTryTimes counts failures. With ReTryTimes = 2, the third failure
                        // makes it 3 > 2 and the text is given up after three attempts.
                        CurReTryTimes++;
                        if (CurReTryTimes > m_self.ReTryTimes)
                        {
                            // SetSendFail runs on every failure, and its return value replaces
                            // myMsgMsg for the next attempt.
                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);
                            Status = ENUM_STATUS_MODEM.READY;
                        }
                        else
                        {
                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);
                            IxbeVex.MyLogger.Error($"send fail , will re send {CurReTryTimes}/{m_self.ReTryTimes}");
                            Status = ENUM_STATUS_MODEM.SEND_KFMSG;
                            Thread.Sleep(1000);
                        }
                    }
                    break;
                case ENUM_STATUS_MODEM.CALL:
                    IxbeVex.MyLogger.Info("ENUM_STATUS_MODEM.CALL");
                    // Call path, with the same retry counting as the SMS path.
                    ret = m_self.do_Call(myMsgMsg);
                    if (ret)
                    {
                        // After a successful call there is a one-second pause before the notice is
                        // marked sent.
                        Thread.Sleep(1000);
                        SetSendSuccess(myMsgMsg);
                        Status = ENUM_STATUS_MODEM.READY;
                    }
                    else
                    {
                        CurReTryTimes++;
                        // With ReTryTimes = 1, the first failed call gives 1 and a retry; the
                        // second gives 2 > 1 and the notice is given up.
                        if (CurReTryTimes > m_self.ReTryTimes)
                        {
                            Status = ENUM_STATUS_MODEM.READY;
                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);
                        }
                        else
                        {
                            IxbeVex.MyLogger.Error($"call fail , will re call {CurReTryTimes}/{m_self.ReTryTimes}");
                            Status = ENUM_STATUS_MODEM.CALL;
                            Thread.Sleep(1000);
                            // Unlike the SMS path, SetSendFail runs after the pause here. Its
                            // result is what the next do_Call receives.
                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);
                        }
                    }
                    break;

            }

            return true;
        }
    }
}
