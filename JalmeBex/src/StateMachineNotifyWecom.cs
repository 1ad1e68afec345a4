/*
 * Runs one WeCom notification channel as a polling state machine on the thread that calls
 * task_work. task_work binds the device, sets READY, then calls Run and ClearForNewDay in a loop
 * until the token is cancelled. Each Run call takes one step: READY dequeues a message, SEND_KFMSG
 * sends it as text or card and picks success, retry, final failure or a token refresh from the
 * result, and GET_TOKEN asks a static token service for a new token. The current message, the
 * counters and TokenRenewed are base-class state that persist across calls.
 */
using System;
using System.Net.Cache;
using Notify.DingTalk.Model;
using Notify.WeChat;
using Notify.WeChat.Model;
using Notify.WeCom.Model;
using Notify.WeCom.Service;
using Opc.Ua;
using IxbeVex;

namespace JalmeBex
{
    public class StateMachineNotifyWeCom : StateMachineNotifyBase
    {
        /// <summary>
        ///  企业微信
        /// </summary>
        public enum ENUM_STATUS_WECOM
        {
            UNKNOWN = 0, // 无效
            READY = 3,
            SEND_KFMSG = 4,
            GET_TOKEN = 5,
            
        }

        /// <summary>
        /// Overwritten by each constructor call, so it holds the latest machine created.
        /// </summary>
        public static StateMachineNotifyWeCom Instance { get; set; }
        public ENUM_STATUS_WECOM Status { get; set; } = ENUM_STATUS_WECOM.UNKNOWN;

        //全局变量 所有消息通知控制机，用一个单元管理就可以了，只根据用户的范围发不同的消息
        private IxbeVex.MyWeCom m_self = null;

        /// <summary>
        /// Status stays UNKNOWN and the machine disabled until StartWork; a ReGetTokenTimesMax of 0
        /// permits one token fetch per refresh.
        /// </summary>
        public StateMachineNotifyWeCom()
        {
            Instance = this;//静态全局实例
            CurItem = null;
            CurReTryTimes = 0;
            ReGetTokenTimesMax = 0;
            CurGetTokenTimes = 0;
            Enable = false;
        }
        ~StateMachineNotifyWeCom()
        {

        }

        public void StartWork()
        {
            // Run has no case for UNKNOWN, so READY must be set before the first Run or every pass
            // would do nothing.
            Status = ENUM_STATUS_WECOM.READY;
            Enable = true;
        }

        public void StopWork()
        {
            Enable = false;//终止服务           
        }

        /// <summary>
        /// 初始化服务
        /// </summary>
        public void InitService()
        {          
            StartWork();
        }




        /// <summary>
        /// Blocks the calling thread until cancellation. A device that is not a MyWeCom makes the
        /// cast throw; the outer catch logs it and the task ends.
        /// </summary>
        public void task_work(System.Threading.CancellationToken token, MyNotify device)
        {
            MyLogger.Warn("start notify:  " + device.Name);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();

            try
            {
                m_self = (MyWeCom)device;
                myNotify = m_self;


                InitService();

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        sw.Reset();
                        sw.Start();

                        Run();

                        //清除过期数据
                        ClearForNewDay();

                    }
                    catch (System.Exception ex)
                    {
                        MyLogger.Error(ex.Message);
                        if (ex.InnerException != null)
                        {
                            MyLogger.Error(ex.InnerException.ToString());
                        }
                        // A failing step leaves Status unchanged, so the same step runs again
                        // after this pause.
                        System.Threading.Thread.Sleep(1000);//避免发送消息太快
                    }
                    finally
                    {

                        sw.Stop();
                        if (sw.ElapsedMilliseconds > 3000)
                        {
                            MyLogger.Warn($"{device.Name} cycle time too long : {sw.ElapsedMilliseconds} ms");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                MyLogger.Error(ex.Message);
            }

            MyLogger.Warn("exit task notify:  " + device.Name);
        }




        //暂时没用到超时时间

        /// <summary>
        /// 对于微信需要细分的状态太多， 独立出来
        /// </summary>
        public bool Run()
        {   
            switch (Status)
            {
                case ENUM_STATUS_WECOM.READY:
                    // An empty queue sleeps 300 ms so the loop does not spin. A new message resets
                    // CurReTryTimes and TokenRenewed, so the retry limit and the single token
                    // refresh apply per message.
                    myMsgMsg = Dequeue();
                    if (myMsgMsg == null)
                    {
                        System.Threading.Thread.Sleep(300);
                    }
                    else
                    {                        
                        Status = ENUM_STATUS_WECOM.SEND_KFMSG;
                        CurReTryTimes = 0;
                        TokenRenewed = false;
                    }
                    break;

                case ENUM_STATUS_WECOM.SEND_KFMSG:
                    {
                        MyLogger.Info("ENUM_STATUS_WECOM.SEND_KFMSG");

                        Notify.WeCom.Model.CommonResult rpt; //由于消息格式不同，对应的功能不同
                        // iMsgFormat 0 selects plain text; any other value sends a card.
                        if (m_self.iMsgFormat == 0)
                        {
                            rpt = m_self.do_SendTextMessage(myMsgMsg);
                        }
                        else
                        {
                            rpt = m_self.do_SendCardMessage(myMsgMsg);
                        }

                        if (rpt.Success)
                        {
                            SetSendSuccess(myMsgMsg);
                            Status = ENUM_STATUS_WECOM.READY;
                        }
                        else
                        {
                            // Error codes are compared as strings here, so they must match the
                            // text in ErrorCode exactly. The first token error of a message does
                            // not increment CurReTryTimes; a token error after that counts as a
                            // failed send.
                            switch (rpt.ErrorCode)
                            {
                                case "40001":// invalid credential  access_token is invalid or not latest
                                case "41001"://missing access_token parameter
                                case "40014": //invalid access_token           
                                case "42001"://access_token expired          
                                    // Example: "42001" on the first send switches to GET_TOKEN; if
                                    // the resend returns "42001" again, TokenRenewed is set and
                                    // default handles it as a counted failure.
                                    if (TokenRenewed)
                                    {
                                        goto default;
                                    }
                                    TokenRenewed = true;
                                    Status = ENUM_STATUS_WECOM.GET_TOKEN;
                                    CurGetTokenTimes = 0;
                                    break;
                                default:
                                    {
                                        // With ReTryTimes = 2, the third counted failure gives 3 >
                                        // 2 and ends the message: one send plus up to two resends,
                                        // not counting the resend after a token refresh.
                                        CurReTryTimes++;//重试次数

                                        if (CurReTryTimes > this.myNotify.ReTryTimes)
                                        {
                                            // Final failure: nothing resends this message, and
                                            // READY replaces myMsgMsg with the next one.
                                            myMsgMsg = SetSendFail(myMsgMsg,  CurReTryTimes);//发送失败                                    
                                            Status = ENUM_STATUS_WECOM.READY;
                                        }
                                        else
                                        {
                                            myMsgMsg = SetSendFail(myMsgMsg, CurReTryTimes);//每次失败都记录, 重发返回的副本
                                            MyLogger.Error($"send fail , will re send {CurReTryTimes}/{this.myNotify.ReTryTimes}");

                                            Status = ENUM_STATUS_WECOM.SEND_KFMSG;//继续发送
                                            System.Threading.Thread.Sleep(500);
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                    break;

                case ENUM_STATUS_WECOM.GET_TOKEN:
                    {
                        MyLogger.Info("ENUM_STATUS_WECOM.GET_TOKEN");

                        try
                        {
                            // The token comes from a static service rather than the device and is
                            // not stored here; only a non-empty result is checked. The break
                            // leaves the switch at once, skipping the counting below.
                            string tmp = Notify.WeCom.Service.CropToken.GetAccessToken();

                            if (tmp != "")
                            {
                                Status = ENUM_STATUS_WECOM.SEND_KFMSG;//继续发送
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A fetch that throws is logged and then counted as a failed attempt,
                            // the same as an empty token.
                            MyLogger.Error(ex.Message);
                        }


                        CurGetTokenTimes++;
                        // With ReGetTokenTimesMax = 0 the first failed fetch makes the count 1 > 0
                        // and the machine resends at once; with 2 it tries up to three fetches,
                        // 500 ms apart.
                        if (CurGetTokenTimes > this.ReGetTokenTimesMax)  //避免死循环的控制
                        {
                            // TokenRenewed is already true, so another token error from this
                            // resend is a counted failure, which stops GET_TOKEN and SEND_KFMSG
                            // from cycling forever.
                            Status = ENUM_STATUS_WECOM.SEND_KFMSG;//继续发送 但是大大概率 还是会失败的    
                        }
                        else //继续执行 在这里sleep吧 有的地方请求太快会影响判断
                        {                            
                            string txt = string.Format("re get tocken {0}/{1}", CurGetTokenTimes, ReGetTokenTimesMax);
                            MyLogger.Info(txt);

                            Status = ENUM_STATUS_WECOM.GET_TOKEN;
                            System.Threading.Thread.Sleep(500);
                        }
                    }
                    break;
            }

            return true;
        }


    }
}
