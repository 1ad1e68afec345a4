using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;
using AlibabaCloud.OpenApiClient.Models;
using AlibabaCloud.SDK.Dysmsapi20170525.Models;
using IxbeVex;
using Notify.WeCom.Model;
using Notify.WeCom.Service;
using SoftwareLicensing;

namespace Stubs.Tests;

/// <summary>本地 HTTP 监听: 记下每个请求(路径+查询, 正文), 由 answer 决定回复。</summary>
sealed class LocalHttp : IDisposable
{
    readonly HttpListener listener = new HttpListener();
    public readonly List<(string Url, string Body)> Requests = new();
    public string Base { get; }

    public LocalHttp(Func<string, string, (int Status, string Json)> answer)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Base = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Base + "/");
        listener.Start();
        Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); } catch { return; }
                string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
                lock (Requests) Requests.Add((ctx.Request.Url.PathAndQuery, body));
                var (status, json) = answer(ctx.Request.Url.PathAndQuery, body);
                ctx.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                ctx.Response.OutputStream.Write(bytes);
                ctx.Response.Close();
            }
        });
    }

    public void Dispose() => listener.Close();
}

public class StubTests
{
    [Fact]
    public void Xyz_without_a_valid_licence_allows_nothing()
    {
        // Even a licence in the list that claims everything counts for nothing: it does not validate.
        Xyz.Instance.LicenseInfoList = new List<LicenseInfoBase>
        {
            new LicenseInfoBase { MaxPoint = 1000, MaxUser = 10, Transmitter = true, Collector = true, GateWay = true },
        };
        Assert.Equal((0, 0), (Xyz.Instance.GetValidMaxPoint(), Xyz.Instance.GetValidMaxUser()));
        Assert.False(Xyz.Instance.IsTransmitterOK() || Xyz.Instance.IsCollectorOK() || Xyz.Instance.IsGateWayOK());
    }

    [Fact]
    public void WeCom_fetches_the_token_and_sends_with_it()
    {
        using var http = new LocalHttp((url, body) =>
            url.StartsWith("/cgi-bin/gettoken") ? (200, "{\"errcode\":0,\"access_token\":\"T1\",\"expires_in\":7200}")
            : body.Contains("\"expired\"") ? (200, "{\"errcode\":42001,\"errmsg\":\"access_token expired\"}")
            : (200, "{\"errcode\":0,\"errmsg\":\"ok\"}"));
        (WeChatCommonPara.ApiBase, WeChatCommonPara.CorpId, WeChatCommonPara.CorpSecret, WeChatCommonPara.AgentId) = (http.Base, "corp1", "s1", "1000002");

        Assert.Equal("T1", CropToken.GetAccessToken());
        CommonResult ok = ((ICropMessage)new CropMessage()).SendMessage(new CorpTextMessage { touser = "u1", text = new Text { content = "泵停" } });
        CommonResult expired = ((ICropMessage)new CropMessage()).SendMessage(new CorpTextMessage { touser = "u1", text = new Text { content = "expired" } });

        Assert.True(ok.Success);
        Assert.Equal((false, "42001"), (expired.Success, expired.ErrorCode));
        Assert.Equal("/cgi-bin/gettoken?corpid=corp1&corpsecret=s1", http.Requests[0].Url);
        Assert.Equal("/cgi-bin/message/send?access_token=T1", http.Requests[1].Url);
        Assert.Contains("\"msgtype\":\"text\"", http.Requests[1].Body);
        Assert.Contains("\"agentid\":1000002", http.Requests[1].Body);
        Assert.Contains("\"text\":{\"content\":\"泵停\"}", http.Requests[1].Body);
    }

    [Theory]
    [InlineData(200, "{\"Code\":\"OK\",\"Message\":\"OK\",\"BizId\":\"b1\",\"RequestId\":\"r1\"}", null)]
    [InlineData(400, "{\"Code\":\"SignatureDoesNotMatch\",\"Message\":\"bad sign\",\"RequestId\":\"r2\"}", "SignatureDoesNotMatch")]
    public void AlibabaCloud_posts_SendSms_and_throws_on_an_error_answer(int status, string json, string errorCode)
    {
        using var http = new LocalHttp((url, body) => (status, json));
        var client = new AlibabaCloud.SDK.Dysmsapi20170525.Client(new Config { AccessKeyId = "ak", AccessKeySecret = "sk", Endpoint = http.Base });
        var request = new SendSmsRequest { SignName = "签名", TemplateCode = "T1", PhoneNumbers = "13800000000", TemplateParam = "{\"code\":\"1\"}" };

        if (errorCode == null)
            Assert.Equal("b1", client.SendSmsWithOptions(request, new AlibabaCloud.TeaUtil.Models.RuntimeOptions()).Body.BizId);
        else
            Assert.Equal(errorCode, Assert.Throws<Tea.TeaException>(() => client.SendSmsWithOptions(request, new())).Code);

        NameValueCollection form = HttpUtility.ParseQueryString(http.Requests.Single().Body);
        Assert.Equal(("SendSms", "2017-05-25", "ak"), (form["Action"], form["Version"], form["AccessKeyId"]));
        Assert.Equal(("签名", "T1", "13800000000", "{\"code\":\"1\"}"), (form["SignName"], form["TemplateCode"], form["PhoneNumbers"], form["TemplateParam"]));
        Assert.False(string.IsNullOrEmpty(form["Signature"]));
    }
}
