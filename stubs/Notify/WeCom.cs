// Stand-in for the WeCom/WeChat/DingTalk notify library (Notify.*): WeCom token, message and media calls over HTTP JSON.
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Notify.WeCom.Model;

namespace Notify.WeCom.Model
{
    public static class WeChatCommonPara
    {
        public static string CorpId { get; set; }
        public static string CorpSecret { get; set; }
        public static string AgentId { get; set; }
        /// <summary>企业微信 API 地址; 试验时可指向本地监听</summary>
        public static string ApiBase { get; set; } = "https://qyapi.weixin.qq.com";
    }

    public class CommonResult
    {
        public bool Success { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
    }

    public abstract class CorpMessage
    {
        public string touser { get; set; }
        public string toparty { get; set; }
        public string totag { get; set; }
        public abstract string msgtype { get; }
        public int agentid { get; set; }
        public int safe { get; set; }
    }

    public class Text { public string content { get; set; } }
    public class CorpTextMessage : CorpMessage
    {
        public override string msgtype => "text";
        public Text text { get; set; }
    }

    public class TextCard
    {
        public string title { get; set; }
        public string description { get; set; }
        public string url { get; set; }
        public string btntxt { get; set; }
    }
    public class CorpTextCardMessage : CorpMessage
    {
        public override string msgtype => "textcard";
        public TextCard textcard { get; set; }
    }

    public class MpNewsArticle
    {
        public string title { get; set; }
        public string thumb_media_id { get; set; }
        public string author { get; set; }
        public string content_source_url { get; set; }
        public string content { get; set; }
        public string digest { get; set; }
        public string show_cover_pic { get; set; }
    }
    public class MpNews
    {
        public string media_id { get; set; }
        public List<MpNewsArticle> articles { get; set; }
    }
    public class CorpMpnewsMessage : CorpMessage
    {
        public override string msgtype => "mpnews";
        public MpNews mpnews { get; set; }
    }
}

namespace Notify.WeCom.Service
{
    public interface ICropMessage { CommonResult SendMessage(CorpMessage message); }
    public interface ICropMaterial { CommonResult Add(string type, string path, ref string media_id); }

    public static class CropToken
    {
        static string token = "";
        static DateTime expires = DateTime.MinValue;

        /// <summary>
        /// 向 gettoken 取新的 access_token 并缓存; 失败返回空串。
        /// </summary>
        public static string GetAccessToken()
        {
            JObject r = WeComApi.Get($"/cgi-bin/gettoken?corpid={Uri.EscapeDataString(WeChatCommonPara.CorpId ?? "")}&corpsecret={Uri.EscapeDataString(WeChatCommonPara.CorpSecret ?? "")}");
            if ((int?)r["errcode"] is int code && code != 0) return "";
            token = (string)r["access_token"] ?? "";
            expires = DateTime.Now.AddSeconds(((int?)r["expires_in"] ?? 7200) - 60);
            return token;
        }

        internal static string Current() => token != "" && DateTime.Now < expires ? token : GetAccessToken();
    }

    public class CropMessage : ICropMessage
    {
        public CommonResult SendMessage(CorpMessage message)
        {
            return WeComApi.Call(() =>
            {
                message.agentid = int.TryParse(WeChatCommonPara.AgentId, out int id) ? id : 0;
                string body = JsonConvert.SerializeObject(message, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
                return WeComApi.Post($"/cgi-bin/message/send?access_token={CropToken.Current()}", new StringContent(body, System.Text.Encoding.UTF8, "application/json"));
            });
        }
    }

    public class CropMaterial : ICropMaterial
    {
        /// <summary>
        /// 上传素材文件(media/upload), 成功时 media_id 取回复中的值。
        /// </summary>
        public CommonResult Add(string type, string path, ref string media_id)
        {
            JObject reply = null;
            CommonResult result = WeComApi.Call(() =>
            {
                var form = new MultipartFormDataContent();
                var file = new ByteArrayContent(File.ReadAllBytes(path));
                file.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                form.Add(file, "media", Path.GetFileName(path));
                return reply = WeComApi.Post($"/cgi-bin/media/upload?access_token={CropToken.Current()}&type={Uri.EscapeDataString(type)}", form);
            });
            if (result.Success) media_id = (string)reply["media_id"];
            return result;
        }
    }

    static class WeComApi
    {
        static readonly HttpClient http = new HttpClient();

        static string Url(string pathAndQuery) => WeChatCommonPara.ApiBase.TrimEnd('/') + pathAndQuery;

        internal static JObject Get(string pathAndQuery) => JObject.Parse(http.GetStringAsync(Url(pathAndQuery)).GetAwaiter().GetResult());

        internal static JObject Post(string pathAndQuery, HttpContent content)
        {
            using HttpResponseMessage rsp = http.PostAsync(Url(pathAndQuery), content).GetAwaiter().GetResult();
            rsp.EnsureSuccessStatusCode();
            return JObject.Parse(rsp.Content.ReadAsStringAsync().GetAwaiter().GetResult());
        }

        // errcode 0 为成功; 网络或格式错误记为 -1(系统繁忙)
        internal static CommonResult Call(Func<JObject> call)
        {
            try
            {
                JObject r = call();
                int code = (int?)r["errcode"] ?? 0;
                return new CommonResult { Success = code == 0, ErrorCode = code.ToString(), ErrorMessage = (string)r["errmsg"] };
            }
            catch (Exception ex)
            {
                return new CommonResult { Success = false, ErrorCode = "-1", ErrorMessage = ex.Message };
            }
        }
    }
}

// 调用方引用的其余命名空间(此处无调用的成员)
namespace Notify.WeChat { static class NamespaceMarker { } }
namespace Notify.WeChat.Model { static class NamespaceMarker { } }
namespace Notify.DingTalk.Model { static class NamespaceMarker { } }
