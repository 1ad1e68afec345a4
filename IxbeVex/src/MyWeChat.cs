/*
 * Sends alarm notifications as WeChat template messages. do_GetTocken fetches an access token by
 * GET from sWxTokenUrl, filled with the app ID and secret, and expects a JSON array whose first
 * element carries the token. do_SendMessage and do_SendMessage2 build the same template body from
 * a MyMsgMsg and POST it to sWxPostUrl with sWxToken substituted. The first uses HttpClient and
 * returns the numeric errcode; the second uses HttpWebRequest and returns the whole parsed reply.
 * Neither send method fetches a token, so the value returned by do_GetTocken has to be copied into
 * sWxToken before sending.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;

namespace IxbeVex;

/// <summary>
/// 微信Token(令牌)
/// </summary>
public class WeChatToken
{
    /// <summary>
    /// Filled from the first element of the JSON array that do_GetTocken reads.
    /// </summary>
    public string token { get; set; }
}
/// <summary>
/// 微信公众号消息推送HTTP请求返回值Json反序列化得到的数据结构
/// </summary>
public class WeChatReponse
{
    /// <summary>
    /// Result code from the push API; do_SendMessage2 hands it back inside this object.
    /// </summary>
    public uint errcode { get; set; }
    public string errmsg { get; set; }
}
public class MyWeChat : MyNotify
{
    public enum ENUM_STATUS_WECHAT
    {
        UNKNOWN = 0,
        CHECK_AUTH,
        CHECK_AUTH_FAILED,
        READY,
        SEND_KFMSG,
        GET_TOKEN,
        STOP
    }
    /// <summary>
    /// Set to this in the constructor and hidden from the property grid.
    /// </summary>
    [Browsable(false)]
    public MyWeChat Instance { get; set; }
    [DisplayName("AppID"), Category("通知参数")]
    public string sAppID { get; set; } = "<WECHAT_APP_ID>";
    [DisplayName("Secret"), Category("通知参数")]
    public string sSecret { get; set; } = "<WECHAT_APP_SECRET>";
    [DisplayName("WxTokenUrl"), Category("通知参数")]
    public string sWxTokenUrl { get; set; } = "http://203.0.113.10/smsserver/index.php/Home/Index/gettoken2/appid/{0}/secret/{1}";
    [DisplayName("WxPostUrl"), Category("通知参数")]
    public string sWxPostUrl { get; set; } = "https://api.weixin.qq.com/cgi-bin/message/template/send?access_token={0}";
    /// <summary>
    /// Being a field rather than a property, it is not listed in the property grid beside the
    /// settings above; both send methods read it and do_GetTocken does not write it.
    /// </summary>
    public string sWxToken;
    public MyWeChat()
    {
        base.Comment = "微信";
        Instance = this;
        sWxToken = "<WECHAT_ACCESS_TOKEN>";
        NotifyType = NotifyType.Wechat;
        base.Name = NotifyType.ToString();
        InitService();
    }
    ~MyWeChat()
    {

    }

    public void InitService()
    {

    }
    // 获取token by GET
    public string do_GetTocken()
    {
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(sWxTokenUrl, sAppID, sSecret));
            request.Method = "GET";
            request.KeepAlive = true;
            request.AutomaticDecompression = DecompressionMethods.Deflate;
            request.ContentType = "text/html; charset=utf-8";
            request.UserAgent = "Mozilla/2.0 (Windows NT 6.1; WOW64; rv:26.0) Gecko/20100101 Firefox/9.0";
            request.ContentLength = 0;
            var response = request.GetResponse();
            var stream = response.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
            String strWxToken = sr.ReadToEnd();
            // A reply of [{"token":"abc"}] returns "abc" and [] returns "". A reply of null yields
            // a null list, and the Count check then throws into the catch below.
            List<WeChatToken> lstWxToken = JsonConvert.DeserializeObject<List<WeChatToken>>(strWxToken);
            //将返回的Json字符串反序列化为指定类型
            if (lstWxToken.Count > 0)
            {
                return lstWxToken[0].token;
            }
            else
            {
                return "";
            }
        }
        catch (Exception ex)
        {
            // Network errors, error statuses raised as WebException and malformed JSON all end
            // here with an empty string, so callers cannot tell a failure from an empty token
            // list.
            MyLogger.Error(ex.Message);
            return "";
        }
    }
    // 发送微信消息
    public int do_SendMessage(MyMsgMsg item)
    {

        // Stamped before the attempt, so SendTime is set even when the send fails.
        item.SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

        try
        {
            // The anonymous type's property names become the JSON keys. first, keyword1-3 come
            // from the message, while keyword4 and remark are fixed literal text.
            var body = new
            {
                touser = item.Dst,
                template_id = "<WECHAT_TEMPLATE_ID>",
                url = "http://alarm-detail.example/Detail/detail_full/content/" + item.Content,
                data = new
                {
                    keyword4 = new { value = "keyword4" },
                    keyword1 = new { value = item.TagComment },
                    keyword2 = new { value = item.AlmTime },
                    keyword3 = new { value = item.Comment },
                    first = new { value = item.Content },
                    remark = new { value = "remark" },
                }
            };
            string postData = JsonConvert.SerializeObject(body);
            byte[] postdatabytes = (new UTF8Encoding().GetBytes(postData));

            string postUrl = string.Format(sWxPostUrl, sWxToken);
            using (HttpClient client = new HttpClient(new HttpClientHandler()))
            {
                var content = new StringContent(postData, Encoding.UTF8, "application/json");
                // Blocks the calling thread until the reply arrives.
                var response = client.PostAsync(postUrl, content).GetAwaiter().GetResult();
                // Throws on any non-2xx status, so such replies go to the catch and return -1.
                response.EnsureSuccessStatusCode();
                if (response.IsSuccessStatusCode)
                {
                    dynamic responseBody = JsonConvert.DeserializeObject(response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
                    // errcode is converted to int through dynamic binding. A reply without errcode
                    // makes the conversion throw, and the catch then returns -1.
                    return responseBody.errcode;
                }
                else
                {
                    return -1;
                }
            }
        }
        catch (Exception ex)
        {
            // Only the inner message is logged; the outer message goes to item.ErrorMessage, which
            // callers can read after a -1.
            if (ex.InnerException != null)
            {
                MyLogger.Error("Inner Exception: " + ex.InnerException.Message);
            }
            item.ErrorMessage = ex.Message;
            return -1;
        }
    }
    // 发送微信消息 for test, use HTTP POST by webrequest
    public WeChatReponse do_SendMessage2(MyMsgMsg item)
    {
        try
        {
            // Same template body as do_SendMessage.
            var body = new
            {
                touser = item.Dst,
                template_id = "<WECHAT_TEMPLATE_ID>",
                url = "http://alarm-detail.example/Detail/detail_full/content/" + item.Content,
                data = new
                {
                    keyword4 = new { value = "keyword4" },
                    keyword1 = new { value = item.TagComment },
                    keyword2 = new { value = item.AlmTime },
                    keyword3 = new { value = item.Comment },
                    first = new { value = item.Content },
                    remark = new { value = "remark" },
                }
            };

            string postData = JsonConvert.SerializeObject(body);
            byte[] postdatabytes = new UTF8Encoding().GetBytes(postData);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format(sWxPostUrl, sWxToken));
            request.Method = "POST";
            request.KeepAlive = false;
            request.AutomaticDecompression = DecompressionMethods.Deflate;
            request.ContentType = "text/html; charset=utf-8";
            request.UserAgent = "Mozilla/2.0 (Windows NT 6.1; WOW64; rv:26.0) Gecko/20100101 Firefox/9.0";
            // Must equal the number of bytes written below, which is the UTF-8 byte count, not the
            // character count: each Chinese character takes three bytes.
            request.ContentLength = postdatabytes.Length;
            Stream stream = request.GetRequestStream();
            stream.Write(postdatabytes, 0, postdatabytes.Length);

            // Error statuses surface here as WebException and lead to the null return.
            WebResponse response = request.GetResponse();
            var stream2 = response.GetResponseStream();
            System.IO.StreamReader sr = new System.IO.StreamReader(stream2);
            string strWxToken = sr.ReadToEnd();
            // A body of the literal null also yields null here.
            WeChatReponse? wechatResp = JsonConvert.DeserializeObject<WeChatReponse>(strWxToken);
            return wechatResp;
        }
        catch (Exception ex)
        {
            // Returns null on any failure, so callers must check for null before reading errcode.
            MyLogger.Error("exeption: " + ex.Message);
            return null;
        }
    }
}
