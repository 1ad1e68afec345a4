/*
 * Sends text notifications for a group-chat robot. do_SendMessage stamps the message, wraps its
 * content as a JSON text message and posts it synchronously to the webhook URL held in the
 * message's Dst. Success or failure comes back as a bool, and on failure the error text is stored
 * on the message.
 */
using Newtonsoft.Json;
using NT.Net;
using System;
using System.ComponentModel;
using System.Net.Http;
using System.Text;

namespace IxbeVex
{
    public class MyBot : MyNotify
    {
        //登录状态
        public enum ENUM_STATUS_WECHAT
        {
            UNKNOWN = 0,        //未知
            CHECK_AUTH = 1,     //检查授权
            CHECK_AUTH_FAILED = 2, //授权检查失败
            READY = 3,     //监视状态
            SEND_KFMSG = 4,     //发送客服消息
            GET_TOKEN = 5,     //获取Token
            STOP = 6,     //停止
        }

        [Browsable(false)]
        public MyBot Instance { get; set; } = null;

        public MyBot()
        {
            Comment = "群机器人";
            Instance = this;
            NotifyType = NotifyType.Bot;
            // Name is taken from NotifyType, which is assigned on the line above, so these two
            // lines must stay in this order.
            Name = NotifyType.ToString();           
            InitService();
        }

        ~MyBot()
        {
         
        }

        public  void InitService()
        {

        }


        public bool do_SendMessage(MyMsgMsg item)
        {
            // The send time is stamped before the attempt, so it is set even when the post fails.
            item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            // This serializes to {"msg_type":"text","content":{"text":...}} with the message
            // Content as the text.
            var data = new 
            {

                msg_type = "text",
                content = new { text = item.Content }

            };

            // 使用 Newtonsoft.Json.JsonConvert.SerializeObject
            string jsonData = JsonConvert.SerializeObject(data);

            try
            {
                SendMessageToFeishuRobot(item.Dst, jsonData);
                return true;
            }
            catch (Exception er)
            {
                if (er.InnerException != null)
                {
                    // Only the inner exception's message is logged. The outer message is kept on
                    // item.ErrorMessage for the caller.
                    MyLogger.Error(er.InnerException.Message);
                }

                item.ErrorMessage = er.Message;
                return false;
            }
        }

  

        private static void SendMessageToFeishuRobot(string webhookUrl, string jsonData)
        {
            // 创建HttpClient实例
            using (var handler = new HttpClientHandler())
            using (var httpClient = new HttpClient(handler))
            {
                // 构建HTTP POST请求内容
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");
 
                // The calling thread blocks until the POST completes. A new handler and client are
                // created and disposed on each call.
                var response = httpClient.PostAsync(webhookUrl, content).GetAwaiter().GetResult();
                // A non-success status throws HttpRequestException, which do_SendMessage catches
                // and turns into false.
                response.EnsureSuccessStatusCode(); // 确保响应状态码表示成功，否则抛出异常
            }
        }

    }
}
