/*
 * Test fixtures for the notification tests: Web answers HTTP on a loopback port, Smtp holds one
 * SMTP session per connection, ModemRig joins a modem object to a socat pseudo-terminal pair, and
 * Env ties them together. Env adds a temporary working directory, an MQTT server with Program's
 * sync client, and a box file whose notifiers all point at these servers. Each server records what
 * it receives in its Got queue. LoadBox clears those queues so a test sees only its own traffic.
 * Env changes process-wide state (current directory, PATH, the certificate callback, Program
 * statics), so every test using it shares that state, and it must be disposed to stop the servers
 * and remove the directory.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IxbeVex;
using JalmeBex;
using SoftwareLicensing;

namespace JalmeBex.Notify.Tests;

// Local HTTP listener playing the WeChat token proxy and template API, the WeCom API, the SMS platform and a bot webhook.
// A request naming "fail" gets an error answer, one naming "badtoken" a token error.
public sealed class Web : IDisposable
{
    readonly HttpListener listener = new();
    /// <summary>
    /// Env.FreePort picks the port; the trailing slash is required for an HttpListener prefix.
    /// </summary>
    public readonly string Url = $"http://127.0.0.1:{Env.FreePort()}/";
    /// <summary>
    /// One entry per request, "METHOD path?query decoded-body", for tests to check what each
    /// notifier sent.
    /// </summary>
    public readonly ConcurrentQueue<string> Got = new();

    public Web()
    {
        listener.Prefixes.Add(Url);
        listener.Start();
        // Requests are handled one at a time on this single loop, so a slow handler delays the
        // next request.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                // Once Dispose closes the listener the pending GetContextAsync throws, and
                // returning ends the loop.
                try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
                // The body is URL-decoded so form-encoded and JSON bodies can both be searched as
                // plain text for the "fail" and "badtoken" markers; only the body is searched, not
                // the query.
                string path = c.Request.Url.AbsolutePath, body = WebUtility.UrlDecode(new StreamReader(c.Request.InputStream).ReadToEnd());
                Got.Enqueue($"{c.Request.HttpMethod} {c.Request.Url.PathAndQuery} {body}");
                // /wx/send reports errcode 42001 unless the access_token query equals tok2, the
                // token the /wx/token/ route returns, so a sender must fetch a token first. /sms/
                // signals failure with HTTP 400, the other routes with a nonzero errcode inside a
                // 200. Paths not listed get 500.
                bool fail = body.Contains("fail");
                (int status, string answer) = path switch
                {
                    "/wx/send" => (200, c.Request.QueryString["access_token"] != "tok2" || body.Contains("badtoken") ? "{\"errcode\":42001}" : fail ? "{\"errcode\":45009}" : "{\"errcode\":0}"),
                    "/cgi-bin/gettoken" => (200, "{\"errcode\":0,\"access_token\":\"wc\",\"expires_in\":7200}"),
                    "/cgi-bin/message/send" => (200, body.Contains("badtoken") ? "{\"errcode\":42001,\"errmsg\":\"expired\"}" : fail ? "{\"errcode\":45009,\"errmsg\":\"limit\"}" : "{\"errcode\":0}"),
                    "/sms/" => fail ? (400, "{\"Code\":\"isv.MOBILE_NUMBER_ILLEGAL\",\"Message\":\"bad number\"}") : (200, "{\"Code\":\"OK\",\"Message\":\"OK\"}"),
                    "/hook" => (200, "{}"),
                    _ when path.StartsWith("/wx/token/") => (200, "[{\"token\":\"tok2\"}]"),
                    _ => (500, "{}"),
                };
                // The status is set before any output is written, because the response headers go
                // out with the first body bytes; Close completes the response.
                c.Response.StatusCode = status;
                byte[] bytes = Encoding.UTF8.GetBytes(answer);
                c.Response.OutputStream.Write(bytes);
                c.Response.Close();
            }
        });
    }

    /// <summary>
    /// Closing the listener makes the accept loop's await throw, which ends that task.
    /// </summary>
    public void Dispose() => listener.Close();
}

// Local SMTP server: STARTTLS with the test's self-signed certificate, AUTH LOGIN, and 550 for nobody@; keeps a transcript per connection.
public sealed class Smtp : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose; Port reads the chosen number from the endpoint, which is
    /// valid once Start has run in the constructor.
    /// </summary>
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public readonly X509Certificate2 Cert;
    /// <summary>
    /// One transcript per connection, enqueued only when that connection ends.
    /// </summary>
    public readonly ConcurrentQueue<string> Got = new();
    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    public Smtp()
    {
        using var key = RSA.Create(2048);
        var req = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var san = new SubjectAlternativeNameBuilder();
        san.AddIpAddress(IPAddress.Loopback);
        req.CertificateExtensions.Add(san.Build());
        // Validity runs from one day back to one day ahead, so small clock differences cannot make
        // the certificate not yet valid.
        using var made = req.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        // The PKCS#12 round trip gives a certificate carrying its own private key, independent of
        // key and made, which are disposed when the constructor returns.
        Cert = X509CertificateLoader.LoadPkcs12(made.Export(X509ContentType.Pfx), null);
        listener.Start();
        // Each accepted client is served on its own task, so several sessions can run at once.
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient c;
                // Stop makes AcceptTcpClientAsync throw, which ends the accept loop.
                try { c = await listener.AcceptTcpClientAsync(); } catch (Exception) { return; }
                _ = Task.Run(() => Serve(c));
            }
        });
    }

    /// <summary>
    /// Handles EHLO, STARTTLS, AUTH, DATA and QUIT. Any other command, such as MAIL FROM or RCPT
    /// TO, is logged and answered 250, or 550 when the line contains nobody@, so tests can provoke
    /// a rejected recipient.
    /// </summary>
    void Serve(TcpClient client)
    {
        var log = new StringBuilder();
        Stream s = client.GetStream();
        StreamReader r = null;
        StreamWriter w = null;
        // After STARTTLS the reader and writer must be rebuilt over the TLS stream, or later lines
        // would bypass encryption. CRLF endings are what SMTP requires, and AutoFlush sends each
        // reply before the next read blocks.
        void Use(Stream x) { s = x; r = new StreamReader(x); w = new StreamWriter(x) { AutoFlush = true, NewLine = "\r\n" }; }
        // Decodes AUTH LOGIN credentials as UTF-8 text for the transcript.
        string B64(string t) => Encoding.UTF8.GetString(Convert.FromBase64String(t));
        try
        {
            Use(s);
            w.WriteLine("220 stand-in");
            // The session ends when the client disconnects (ReadLine returns null) or sends QUIT.
            for (string line; (line = r.ReadLine()) != null;)
            {
                string[] a = line.Split(' ');
                string cmd = a[0].ToUpperInvariant();
                // STARTTLS is offered only on the plain stream and AUTH LOGIN only after the
                // upgrade, so a client must switch to TLS before it can authenticate. Every line
                // but the last uses "250-".
                if (cmd == "EHLO") w.Write(s is SslStream ? "250-stand-in\r\n250 AUTH LOGIN\r\n" : "250-stand-in\r\n250 STARTTLS\r\n");
                else if (cmd == "STARTTLS")
                {
                    // This reply still goes out in plain text, because the writer is bound to the
                    // raw stream until Use runs below.
                    w.WriteLine("220 go ahead");
                    var tls = new SslStream(s);
                    tls.AuthenticateAsServer(Cert);
                    Use(tls);
                    // A "TLS" line in the transcript lets tests check that the upgrade happened.
                    log.AppendLine("TLS");
                }
                else if (cmd == "AUTH")
                {
                    // The username comes either on the AUTH line itself or, after a bare "AUTH
                    // LOGIN", on the next line after a prompt; the array is rebuilt so that a[2]
                    // holds it in both cases.
                    if (a.Length < 3) { w.WriteLine("334 VXNlcm5hbWU6"); a = new[] { "", "", r.ReadLine() }; }
                    w.WriteLine("334 UGFzc3dvcmQ6");
                    // Logs "AUTH user password" in decoded form; any credentials are accepted.
                    log.AppendLine($"AUTH {B64(a[2])} {B64(r.ReadLine())}");
                    w.WriteLine("235 ok");
                }
                else if (cmd == "DATA")
                {
                    w.WriteLine("354 go ahead");
                    // Message lines up to the lone "." go into the transcript exactly as sent.
                    for (string d; (d = r.ReadLine()) != "." && d != null;) log.AppendLine(d);
                    w.WriteLine("250 queued");
                }
                else if (cmd == "QUIT") { w.WriteLine("221 bye"); break; }
                else
                {
                    // Logging these lines lets tests see the sender and recipient commands.
                    log.AppendLine(line);
                    w.WriteLine(line.Contains("nobody@") ? "550 no such user" : "250 ok");
                }
            }
        }
        catch (Exception ex) { log.AppendLine(ex.Message); }
        finally
        {
            // The transcript is queued only after the session ends, so a test must let the client
            // close before it reads Got.
            Got.Enqueue(log.ToString());
            client.Dispose();
        }
    }

    /// <summary>
    /// Stopping the listener ends the accept loop; sessions already running go on until their
    /// clients leave.
    /// </summary>
    public void Dispose() => listener.Stop();
}

// The stand-in modem on one end of a socat pseudo-terminal pair; the box's Modem notifier opens the other end (Port).
public sealed class ModemRig : IDisposable
{
    public readonly ModemStandIn.Modem Modem = new();
    public readonly string Port;
    /// <summary>
    /// A random suffix keeps rigs from colliding under /tmp; "A" and "B" are appended for the two
    /// ends.
    /// </summary>
    readonly string link = "/tmp/notifytest-" + Guid.NewGuid().ToString("N")[..12];
    readonly Process socat;
    readonly Thread thread;

    public ModemRig()
    {
        Port = link + "A";
        // socat creates two raw pseudo-terminals without echo, linked to each other, and exposes
        // them as symlinks; bytes written to one end come out of the other.
        socat = Process.Start("socat", $"pty,raw,echo=0,link={link}A pty,raw,echo=0,link={link}B");
        // Waits up to 200 × 50 ms = 10 s for both symlinks, and goes on even if they never appear.
        for (int i = 0; i < 200 && !(File.Exists(link + "A") && File.Exists(link + "B")); i++) Thread.Sleep(50);
        // The modem works on the B end on a background thread, so the thread cannot keep the test
        // process alive.
        thread = new Thread(() => Modem.Run(link + "B")) { IsBackground = true };
        thread.Start();
        // Waits up to 10 s for Modem.IsOpen, so the notifier on the A end does not write before
        // anything is reading.
        for (int i = 0; i < 200 && !Modem.IsOpen; i++) Thread.Sleep(50);
    }

    public void Dispose()
    {
        // The modem is stopped and its thread given 5 s before socat goes away. Process.Kill ends
        // socat without any cleanup, so the symlinks are deleted here.
        Modem.Stop();
        thread.Join(5000);
        socat.Kill();
        socat.WaitForExit();
        File.Delete(link + "A");
        File.Delete(link + "B");
    }
}

// One working directory (history.db, box1.box), the stand-ins, and the remote API server with the sync client, as Program.StartWork sets them up.
public sealed class Env : IDisposable
{
    /// <summary>
    /// A fresh temporary directory for each Env; it also becomes the current directory.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("notify").FullName;
    public readonly Web Web = new();
    public readonly Smtp Smtp = new();
    /// <summary>
    /// Path of the file that collects every text passed to espeak-ng.
    /// </summary>
    public readonly string Spoken;
    readonly MyMqttServer server = new();

    /// <summary>
    /// Binds port 0 so the system picks a port, reads the number, then releases the port for the
    /// caller to use.
    /// </summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public Env()
    {
        // Must come before CreateDataBase, so that the database and the other relative files land
        // in Dir.
        Directory.SetCurrentDirectory(Dir);
        HistoryEF.CreateDataBase();
        // Sends WeCom API calls to Web, whose /cgi-bin/gettoken and /cgi-bin/message/send routes
        // answer them.
        global::Notify.WeCom.Model.WeChatCommonPara.ApiBase = Web.Url;
        // The mail client checks the server certificate: trust exactly the stand-in's one.
        ServicePointManager.ServerCertificateValidationCallback = (_, cert, _, errors) =>
            (errors & ~SslPolicyErrors.RemoteCertificateChainErrors) == 0 && cert?.GetCertHashString() == Smtp.Cert.Thumbprint;
        // espeak-ng is reached through PATH; a wrapper ahead of it keeps a copy of what it is given.
        string real = Environment.GetEnvironmentVariable("PATH").Split(':').Select(p => Path.Combine(p, "espeak-ng")).First(File.Exists);
        Spoken = Path.Combine(Dir, "spoken.txt");
        string bin = Directory.CreateDirectory(Path.Combine(Dir, "bin")).FullName;
        // real was looked up before PATH is changed below, so the wrapper calls the real
        // espeak-ng, not itself. If no espeak-ng is on PATH, First throws and construction fails.
        File.WriteAllText(Path.Combine(bin, "espeak-ng"), $"#!/bin/sh\ntee -a '{Spoken}' | '{real}' \"$@\"\n");
        // 0b111_101_101 is rwxr-xr-x, which makes the wrapper executable.
        File.SetUnixFileMode(Path.Combine(bin, "espeak-ng"), (UnixFileMode)0b111_101_101);
        // The wrapper directory goes first, so the process and any child it starts find the
        // wrapper before the real program.
        Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
        int port = FreePort();
        server.Start(port);
        // Program's static sync client is replaced with one connected to this server, so Program
        // code reading _myMqttSyncClient uses it.
        Program._myMqttSyncClient = new MyMqttSyncClient();
        Program._myMqttSyncClient.Start("127.0.0.1", port);
    }

    // box1.box: a Modbus TCP device with tag T1 (alarm H over 80 to user group duty by e-mail), user ops, and every notifier pointed at a stand-in.
    public MyBox LoadBox(int retry = 1, string com = "none", int plcPort = 1)
    {
        // The Got queues and the Spoken file are reset on each load, so a test sees only what this
        // box sends.
        string file = Path.Combine(Dir, "box1.box");
        Web.Got.Clear();
        Smtp.Got.Clear();
        File.Delete(Spoken);
        // The $$ raw string keeps single braces literal, such as {PV}, {SV}, {0} and {1}, and
        // interpolates only double-braced values. retry sets ReTryTimes on every notifier, com is
        // the Modem notifier's port ("none" unless a test passes a ModemRig.Port), and plcPort is
        // the Modbus device port.
        File.WriteAllText(file, $$"""
            <project><BoxList><Box Name="box1" Enable="True" IP="127.0.0.1" NotifyIP="127.0.0.1">
              <Driver Name="D1" Enable="True" DriverType="ModbusTcp"><Channel Name="C1" Enable="True">
                <Device Name="Dev1" Enable="True" IP="127.0.0.1" Port="{{plcPort}}" Station="1" AddressStartWithZero="True"><Group Name="G1" Enable="True">
                  <Tag Name="T1" DataType="Int16" AddrValue="100" Enable="True">
                    <AlarmH Enable="True" SV="80" AlmMsgEnable="True" AlmExp="{PV}&gt;{SV}" AlmContent="T1 high {PV}" RstExp="{PV}&lt;{SV}">
                      <Dest UserGroup="duty" AlmMsgDelay="0" EnableEmail="True" />
                    </AlarmH>
                  </Tag></Group></Device></Channel></Driver>
              <UserList><User Name="ops" Enable="True" Phone="13800138000" Email="ops@example.com" OpenID="oid-1" WeCom="wc-1" WebHook="{{Web.Url}}hook" EnableEmail="True" /></UserList>
              <UserGroupList><UserGroup Name="duty" Enable="True"><User Name="ops" /></UserGroup></UserGroupList>
              <SysTagGroup />
              <NotifyList>
                <Notify NotifyType="Modem" Enable="True" ReTryTimes="{{retry}}" Com="{{com}}" Baudrate="115200" />
                <Notify NotifyType="Email" Enable="True" ReTryTimes="{{retry}}" Host="127.0.0.1" Port="{{Smtp.Port}}" UserName="Box 1" UserEmail="box@example.com" UserPassword="pw1" Subject="Alarm from box1" />
                <Notify NotifyType="Wechat" Enable="True" ReTryTimes="{{retry}}" AppID="app" Secret="sec" WxTokenUrl="{{Web.Url}}wx/token/{0}/{1}" WxPostUrl="{{Web.Url}}wx/send?access_token={0}" />
                <Notify NotifyType="WeCom" Enable="True" ReTryTimes="{{retry}}" CorpID="corp" Secret="csec" AgentID="7" />
                <Notify NotifyType="SP" Enable="True" ReTryTimes="{{retry}}" Endpoint="{{Web.Url}}sms" AccessKeyId="ak" AccessKeySecret="sk" SignName="box1" TemplateCode="SMS_1" TemplateParam="{&quot;name&quot;:&quot;T1&quot;}" />
                <Notify NotifyType="Bot" Enable="True" ReTryTimes="{{retry}}" />
                <Notify NotifyType="Speech" Enable="True" ReTryTimes="{{retry}}" />
              </NotifyList>
            </Box></BoxList></project>
            """);
        // LicenseType.IDE with an empty second argument is the same load that StartTests shows
        // keeping the tag list.
        MyBox box = MyBox.LoadBox(file, "", LicenseType.IDE);
        // A new data source holding only this box replaces Program's, so Program code that looks
        // boxes up by name finds it. UpdateBoxName runs after the list is filled.
        Program._myDataSrc = new MyDataSrc { BoxList = new() };
        Program._myDataSrc.BoxList.TryAdd(box.Name, box);
        Program.UpdateBoxName();
        return box;
    }

    public void Dispose()
    {
        // The sync client is stopped before its server.
        Program._myMqttSyncClient.Stop();
        server.Stop();
        Web.Dispose();
        Smtp.Dispose();
        // The current directory is moved out of Dir before Dir is deleted, so the process is not
        // left in a removed directory.
        Directory.SetCurrentDirectory(Path.GetTempPath());
        Directory.Delete(Dir, true);
    }
}
