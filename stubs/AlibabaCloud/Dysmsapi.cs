// Stand-in for the Alibaba Cloud SMS SDK (AlibabaCloud.* and Tea): builds and signs the SendSms request and posts it to the endpoint.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using AlibabaCloud.TeaUtil.Models;

namespace AlibabaCloud.OpenApiClient.Models
{
    public class Config
    {
        public string AccessKeyId { get; set; }
        public string AccessKeySecret { get; set; }
        /// <summary>主机[:端口], 或带协议的地址(本地试验用 http://)</summary>
        public string Endpoint { get; set; }
    }
}

namespace AlibabaCloud.TeaUtil.Models
{
    /// <summary>
    /// RuntimeOptions has no members in this stub, and SendSmsWithOptions ignores the runtime
    /// argument, whereas the SDK's RuntimeOptions carries request settings such as timeouts and
    /// retries.
    /// </summary>
    public class RuntimeOptions { }
}

namespace AlibabaCloud.SDK.Dysmsapi20170525.Models
{
    public class SendSmsRequest
    {
        public string SignName { get; set; }
        public string TemplateCode { get; set; }
        public string PhoneNumbers { get; set; }
        public string TemplateParam { get; set; }
    }

    public class SendSmsResponseBody
    {
        public string Code { get; set; }
        public string Message { get; set; }
        public string RequestId { get; set; }
    }

    public class SendSmsResponse
    {
        public int StatusCode { get; set; }
        public SendSmsResponseBody Body { get; set; }
    }
}

namespace AlibabaCloud.SDK.Dysmsapi20170525
{
    public class Client
    {
        static readonly HttpClient http = new HttpClient();
        readonly Config config;

        public Client(Config config) { this.config = config; }

        /// <summary>
        /// RPC 风格的 SendSms 请求(HMAC-SHA1 签名), 以表单 POST 到 Endpoint; HTTP 错误抛出 TeaException。
        /// </summary>
        public SendSmsResponse SendSmsWithOptions(SendSmsRequest request, RuntimeOptions runtime)
        {
            var p = new SortedDictionary<string, string>(StringComparer.Ordinal)
            {
                ["Action"] = "SendSms", ["Version"] = "2017-05-25", ["Format"] = "JSON",
                ["AccessKeyId"] = config.AccessKeyId, ["SignatureMethod"] = "HMAC-SHA1", ["SignatureVersion"] = "1.0",
                ["SignatureNonce"] = Guid.NewGuid().ToString("N"), ["Timestamp"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
                ["SignName"] = request.SignName, ["TemplateCode"] = request.TemplateCode,
                ["PhoneNumbers"] = request.PhoneNumbers, ["TemplateParam"] = request.TemplateParam,
            };
            foreach (var k in p.Where(kv => kv.Value == null).Select(kv => kv.Key).ToList()) p.Remove(k);
            string query = string.Join("&", p.Select(kv => Enc(kv.Key) + "=" + Enc(kv.Value)));
            using var hmac = new HMACSHA1(Encoding.UTF8.GetBytes(config.AccessKeySecret + "&"));
            string signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("POST&" + Enc("/") + "&" + Enc(query))));
            string body = query + "&Signature=" + Enc(signature);

            string url = config.Endpoint.Contains("://") ? config.Endpoint : "https://" + config.Endpoint;
            using HttpResponseMessage rsp = http.PostAsync(url.TrimEnd('/') + "/",
                new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")).GetAwaiter().GetResult();
            string text = rsp.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            SendSmsResponseBody answer;
            try { answer = JsonSerializer.Deserialize<SendSmsResponseBody>(text); }
            catch (JsonException) { answer = new SendSmsResponseBody { Message = text }; }
            if (!rsp.IsSuccessStatusCode)
                throw new Tea.TeaException(new Dictionary<string, object>
                {
                    { "message", $"code: {(int)rsp.StatusCode}, {answer?.Message} request id: {answer?.RequestId}" },
                });
            return new SendSmsResponse { StatusCode = (int)rsp.StatusCode, Body = answer };
        }

        static string Enc(string s) => Uri.EscapeDataString(s);
    }
}

namespace AlibabaCloud.TeaUtil
{
    public static class Common
    {
        public static string ToJSONString(object value) => JsonSerializer.Serialize(value);

        /// <summary>值须为字符串, 否则抛出 TeaException。</summary>
        public static string AssertAsString(object value) => value as string
            ?? throw new Tea.TeaException(new Dictionary<string, object> { { "message", "The value is not a string" } });
    }
}

namespace AlibabaCloud.TeaConsole
{
    public static class Client
    {
        public static void Log(string text) => Console.WriteLine(text);
    }
}

namespace Tea
{
    public class TeaException : Exception
    {
        /// <summary>
        /// This stub keeps only the "message" entry as the exception message and drops the rest of
        /// the dictionary, whereas the SDK's TeaException also exposes fields such as Code and
        /// Data.
        /// </summary>
        public TeaException(Dictionary<string, object> dict) : base(dict.TryGetValue("message", out object m) ? m?.ToString() : null)
        {
        }
    }
}
