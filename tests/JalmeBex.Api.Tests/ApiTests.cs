using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using DeviceStandIn;
using HslCommunication;
using HslCommunication.MQTT;
using IxbeVex;
using JalmeBex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoftwareLicensing;

namespace JalmeBex.Api.Tests;

// The remote API as the program serves it (MyMqttServer.Start on a free port), over a box loaded
// behind the licence with LicenseType.IDE: an AB device on the stand-in device, an Inovance serial
// device on a socat pty to it, a Bot notifier, the device, channel, system-tag and notifier state
// machines started as MyDataSrc.Start starts them.
public sealed class ApiFixture : IDisposable
{
    public readonly Device Dev = new();
    public readonly int DevPort, ApiPort;
    public readonly MyBox Box;
    public readonly StateMachineNotifyBot Bot = new();
    readonly MyMqttServer server = new();
    readonly CancellationTokenSource cts = new();
    readonly List<Task> tasks = new();
    readonly string dir = Directory.CreateTempSubdirectory("jalmebex-api").FullName;
    readonly string link = Path.Combine(Path.GetTempPath(), "api-" + Guid.NewGuid().ToString("N")[..8]);
    readonly Process socat;

    public ApiFixture()
    {
        // Port 0 lets the system pick; the reported TCP port goes into the box file and the browse
        // cases.
        DevPort = Dev.Start(0, 0).Tcp;
        // Seeds what the tests expect: the OPC UA node T1 reads -5 typed Int16, Srv/Item1 reads
        // 2.5 as a Double because it has no type entry, and Str1 gives the text OK.
        foreach (var line in new[] { "W ns=2;s=Dev.T1 FFFB", "W ns=2;s=Dev.T1.type 496E743136", "W Srv/Item1 4004000000000000", "W Str1 4F4B" }) Assert.Equal("OK", Dev.Handle(line));
        // socat bridges a pty at this path to the device's TCP port; D2 opens that path as its Com
        // port. The loop waits up to 10 s (100 × 100 ms) for the link.
        socat = Process.Start("socat", $"pty,raw,echo=0,link={link} tcp:127.0.0.1:{DevPort}");
        for (int i = 0; i < 100 && !File.Exists(link); i++) Thread.Sleep(100);
        Directory.SetCurrentDirectory(dir); // as Program.Main: history.db next to box1.box
        MyConfig.dir = dir;
        MyConfig.fileName = "box1.box";
        MyConfig.filePathName = Path.Combine(dir, MyConfig.fileName);
        // D1's T1 lives at address Tag1 and S1 at Str1, D2's T1 at D300; tests read these
        // addresses back with Dev.Handle.
        File.WriteAllText(MyConfig.filePathName, $"""
            <project><BoxList><Box Name="box1" Enable="True" IP="127.0.0.1" NotifyIP="127.0.0.1">
              <Driver Name="D1" Enable="True" DriverType="PLC_AB_CIP"><Channel Name="C1" Enable="True">
                <Device Name="Dev1" Enable="True" IP="127.0.0.1" Port="{DevPort}" Slot="0">
                  <Group Name="G1" Enable="True"><Tag Name="T1" DataType="Int16" AddrValue="Tag1" Enable="True" /><Tag Name="S1" DataType="String" AddrValue="Str1" Enable="True" /></Group>
                </Device></Channel></Driver>
              <Driver Name="D2" Enable="True" DriverType="PLC_Inovance_Serial"><Channel Name="C1" Enable="True" Com="{link}-9600-8-N-1">
                <Device Name="Dev1" Enable="True"><Group Name="G1" Enable="True"><Tag Name="T1" DataType="Int16" AddrValue="D300" Enable="True" /></Group></Device>
              </Channel></Driver>
              <UserList /><UserGroupList /><SysTagGroup><Tag Name="$sn" DataType="String" Enable="True" /></SysTagGroup>
              <NotifyList><Notify Name="Bot" Enable="True" NotifyType="Bot" /></NotifyList>
            </Box></BoxList></project>
            """);
        Box = MyBox.LoadBox(MyConfig.filePathName, "", LicenseType.IDE);
        Box.SN = Hardware.GetHashedMotherboardSerial(32); // as MyDataSrc.Start
        // The history database lands in the current directory set above; the notifier test queries
        // it through GetHisoryData.
        HistoryEF.CreateDataBase();
        // The API finds boxes in Program._myDataSrc, so the loaded box is registered there before
        // UpdateBoxName.
        Program._myDataSrc = new MyDataSrc { BoxList = new() };
        Program._myDataSrc.BoxList.TryAdd(Box.Name, Box);
        Program.UpdateBoxName();
        // The AB device gets its own state machine, the serial channel D2/C1 one at channel level;
        // each is attached before its worker task starts.
        var device = Box.DriverList["D1"].ChannelList["C1"].DeviceList["Dev1"];
        var dsm = new StateMachineDataDevice();
        device.stateMachine = dsm;
        var channel = Box.DriverList["D2"].ChannelList["C1"];
        var csm = new StateMachineDataChannel();
        channel.stateMachine = csm;
        tasks.Add(Task.Factory.StartNew(() => csm.task_work(cts.Token, csm, channel)));
        var sys = new StateMachineDataSysTag();
        tasks.Add(Task.Factory.StartNew(() => sys.task_work(cts.Token, sys, Box.mySysTagGroup)));
        tasks.Add(Task.Factory.StartNew(() => dsm.task_work(cts.Token, dsm, device)));
        tasks.Add(Task.Factory.StartNew(() => Bot.task_work(cts.Token, Box.myNotifyList.NotifyList["Bot"])));
        // Binding port 0 and stopping again yields a free port number for the API server.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        ApiPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        server.Start(ApiPort);
    }

    public MqttSyncClient Client(string password = "MQTT_PASSWORD_PLACEHOLDER") =>
        new(new MqttConnectionOptions { IpAddress = "127.0.0.1", Port = ApiPort, Credentials = new MqttCredential("admin", password) });

    public void Dispose()
    {
        // Workers are cancelled and awaited up to 30 s before the server, pty bridge and device
        // shut down; socat is waited for before its link is deleted.
        cts.Cancel();
        Task.WaitAll(tasks.ToArray(), TimeSpan.FromSeconds(30));
        server.Stop();
        socat.Kill();
        socat.WaitForExit();
        File.Delete(link);
        Dev.Stop();
        Directory.Delete(dir, true);
    }
}

/// <summary>
/// Every test shares the one fixture, so device memory and notifier state written by one test stay
/// visible to the others.
/// </summary>
public class ApiTests : IClassFixture<ApiFixture>
{
    readonly ApiFixture f;
    readonly MqttSyncClient api;

    public ApiTests(ApiFixture fixture)
    {
        f = fixture;
        api = f.Client();
    }

    /// <summary>
    /// Fails the test with the server's message when the RPC does not succeed; otherwise returns
    /// the content as T.
    /// </summary>
    T Call<T>(string method, object args)
    {
        var r = api.ReadRpc<T>("MyMqttServer/" + method, args);
        Assert.True(r.IsSuccess, r.Message);
        return r.Content;
    }

    // Calls until the answer holds text (the state machines work in the background).
    string Await(string method, object args, string text)
    {
        // Up to 300 calls 100 ms apart, about 30 s; if the text never appears, the last answer is
        // returned and the caller's assertion shows it.
        string answer = "";
        for (int i = 0; i < 300 && !answer.Contains(text); i++, Thread.Sleep(100)) answer = Call<string>(method, args);
        return answer;
    }

    [Fact]
    public void Wrong_password_is_refused()
    {
        var r = f.Client("wrong").ReadRpc<string>("MyMqttServer/GetSN", new { boxName = "box1" });
        Assert.False(r.IsSuccess);
        Assert.Contains("BadUserNameOrPassword", r.Message);
    }

    [Fact]
    public void Live_tag_and_system_values_and_a_write_that_reaches_the_device()
    {
        var io = new { boxName = "box1", driverName = "D1", channelName = "C1", deviceName = "Dev1", groupName = "G1", tagNameList = new[] { "T1" } };
        // GetIOData answers indented JSON keyed by tag, with the fields joined by backticks; T1
        // starts at 0 with quality Good, and the device's CommStatus system value reaches 1.
        Assert.StartsWith("{\n  \"T1\": \"0`0`Good`", Await("GetIOData", io, "\"T1\": \"0`"));
        Assert.Contains("\"$D1.C1.Dev1.CommStatus\": \"1`", Await("GetSysData", new { boxName = "box1" }, "CommStatus\": \"1`"));

        var write = new { driverName = "D1", channelName = "C1", deviceName = "Dev1", groupName = "G1", tagName = "T1", dataType = "Int16", newValue = "300" };
        // A dataType other than the tag's Int16 gives false; the accepted write puts 300 big
        // endian (012C) into the 2 bytes at Tag1.
        Assert.False(Call<bool>("WriteValue", write with { dataType = "Int32" }));
        Assert.True(Call<bool>("WriteValue", write));
        Assert.Equal("OK 012C", f.Dev.Handle("R Tag1 2"));
        Assert.Contains("\"T1\": \"300`", Await("GetIOData", io, "\"T1\": \"300`"));
    }

    // 串口设备的状态机在通道上：写任务经 MyTag.GetStateMachine 排进通道状态机
    [Fact]
    public void A_write_to_a_serial_device_goes_through_its_channel()
    {
        var io = new { boxName = "box1", driverName = "D2", channelName = "C1", deviceName = "Dev1", groupName = "G1", tagNameList = new[] { "T1" } };
        Assert.Contains("\"T1\": \"0`0`Good`", Await("GetIOData", io, "\"T1\": \"0`0`Good`"));
        // -2 reaches D300 through the channel's state machine as two's complement FFFE.
        Assert.True(Call<bool>("WriteValue", new { driverName = "D2", channelName = "C1", deviceName = "Dev1", groupName = "G1", tagName = "T1", dataType = "Int16", newValue = "-2" }));
        Assert.Equal("OK FFFE", f.Dev.Handle("R D300 2"));
        Assert.Contains("\"T1\": \"-2`", Await("GetIOData", io, "\"T1\": \"-2`"));
    }

    [Fact]
    public void String_tags_give_their_text_and_sn_the_box_serial()
    {
        var io = new { boxName = "box1", driverName = "D1", channelName = "C1", deviceName = "Dev1", groupName = "G1", tagNameList = new[] { "S1" } };
        // S1 gives the text OK seeded at Str1, and the $sn system tag reaches the serial that
        // GetSN returns.
        Assert.Contains("\"S1\": \"OK`0`Good`", Await("GetIOData", io, "\"S1\": \"OK`"));
        var sn = Call<string>("GetSN", new { boxName = "box1" });
        Assert.Contains($"\"$sn\": \"{sn}`0`Good`", Await("GetSysData", new { boxName = "box1" }, sn + "`"));
    }

    [Fact]
    public void A_notifier_message_of_the_day_is_in_its_list_and_in_the_history()
    {
        // Nothing listens on port 1, so sending fails; the message appears in the notifier's list
        // and in the history, and a SEND_SUCCESS query gives "{}".
        f.Bot.Enqueue(new MyMsgMsg { MsgId = "m1", Content = "hello", SendMethod = SendMethod.Bot, Dst = "http://127.0.0.1:1/" });
        Assert.Contains("\"m1\": \"SEND_FAILED`", Await("GetNotifyData", new { boxName = "box1", notify = "Bot" }, "\"m1\""));
        var query = new { boxName = "box1", msgid = "m1", sendstatus = "SEND_FAILED" };
        Assert.Contains("\"m1\": \"SEND_FAILED`", Call<string>("GetHisoryData", query));
        Assert.Equal("{}", Call<string>("GetHisoryData", query with { sendstatus = "SEND_SUCCESS" }));
    }

    /// <summary>
    /// PORT is replaced by the device port in args and expected, and expected need only be a
    /// substring of the compact answer. OPC UA without a uri, and a server on port 1, where nothing
    /// listens, give null.
    /// </summary>
    [Theory]
    [InlineData("BrowseItem", "{driverType:'PLC_AB_CIP',host:'127.0.0.1',port:PORT}", "{\"Name\":\"Srv/Item1\",\"DataType\":\"\",\"value\":null}")]
    [InlineData("BrowseItem", "{driverType:'OpcDaClient',host:'127.0.0.1:PORT',ProgID:'Srv'}", "[{\"Name\":\"Item1\",\"DataType\":\"Double\",\"value\":\"2.5\"}]")]
    [InlineData("BrowseItem", "{driverType:'OpcUaClient'}", "null")]
    [InlineData("BrowserOpcDaServer", "{node:'127.0.0.1:PORT'}", "[\"Srv\"]")]
    [InlineData("BrowserOpcUaItem", "{uri:'opc.tcp://127.0.0.1:PORT',nodeid:'ns=2;s=Dev'}", "[{\"NodeId\":{\"Text\":\"ns=2;s=Dev.T1\"},\"BrowseName\":\"T1\"}]")]
    [InlineData("ReadNodes", "{uri:'opc.tcp://127.0.0.1:PORT',nodeIds:['ns=2;s=Dev.T1']}", "[{\"Value\":-5,\"StatusCode\":{\"Code\":0}}]")]
    [InlineData("ReadOneNode5Attr", "{uri:'opc.tcp://127.0.0.1:PORT',nodeIds:['ns=2;s=Dev.T1']}", "{\"Value\":\"Int16\",\"StatusCode\":{\"Code\":0}},{\"Value\":-5,")]
    [InlineData("BrowserOpcUaServer", "{node:'127.0.0.1:PORT'}", "[\"opc.tcp://127.0.0.1:PORT\"]")]
    [InlineData("BrowserOpcUaServer", "{node:'127.0.0.1:1'}", "null")]
    [InlineData("BrowserABPLCItem", "{driverName:'D1',channelName:'C1',deviceName:'Dev1'}", "\"Srv/Item1\"")]
    [InlineData("BrowserAdapter", "{}", "\"IPList\":[\"127.0.0.1\"]")]
    [InlineData("BrowserCom", "{}", "[")]
    public void Browse_methods_answer_from_the_stand_in_device(string method, string args, string expected)
    {
        // Newtonsoft's JObject.Parse accepts the single quotes and unquoted names in args; a null
        // answer compares as the text null.
        var answer = Call<JToken>(method, JObject.Parse(args.Replace("PORT", f.DevPort.ToString())));
        Assert.Contains(expected.Replace("PORT", f.DevPort.ToString()), answer?.ToString(Formatting.None) ?? "null");
    }

    // SetBoxFile restarts the data source: this test runs one started as Program starts it.
    [Fact]
    public async Task SetBoxFile_checks_md5_and_box_type_then_backs_up_writes_and_restarts()
    {
        // Keeps the fixture's source, writes a minimal box1 file and starts a fresh data source;
        // finally stops it, restores the fixture's source and refreshes the box names.
        var keep = Program._myDataSrc;
        File.WriteAllText(MyConfig.filePathName, "<project><BoxList><Box Name=\"box1\" Enable=\"True\"><UserList /><UserGroupList /><SysTagGroup /></Box></BoxList></project>");
        Program._myDataSrc = new MyDataSrc();
        await Program._myDataSrc.Start();
        try
        {
            var before = File.ReadAllText(MyConfig.filePathName);
            Assert.Equal(before, Call<string>("GetBoxFile", new { filename = "box1.box" }));
            var content = "<project><BoxList><Box Name=\"box2\" Enable=\"True\"><UserList /><UserGroupList /><SysTagGroup /></Box></BoxList></project>";
            // The hash is over the content's ASCII bytes as lowercase hex; the first call sends it
            // with its first digit set to 0.
            var md5 = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(content))).ToLowerInvariant();
            var set = new { filename = "box1.box", filecontent = content, md5string = "0" + md5[1..], boxtype = BoxType.Virtual };

            // Both refusals, for the checksum and for the box type PS101, leave the file unchanged
            // and create no backup, so box1.box stays the only match.
            Assert.Equal((-1, "md5 calc failed"), Response(Call<MyResponse>("SetBoxFile", set)));
            Assert.Equal((-1, "box型号不匹配"), Response(Call<MyResponse>("SetBoxFile", set with { md5string = md5, boxtype = BoxType.PS101 })));
            Assert.Equal(before, File.ReadAllText(MyConfig.filePathName));
            Assert.Single(Directory.GetFiles(MyConfig.dir, "box1.box*"));

            var sn = Hardware.GetHashedMotherboardSerial(32);
            // Success answers code 0 with the serial as data and keeps the old content in one
            // box1.box-* backup; the restarted source knows only box2, so GetSN for box1 gives -1.
            Assert.Equal((0, sn), Response(Call<MyResponse>("SetBoxFile", set with { md5string = md5 })));
            Assert.Equal(before, File.ReadAllText(Assert.Single(Directory.GetFiles(MyConfig.dir, "box1.box-*"))));
            Assert.Equal(sn, Call<string>("GetSN", new { boxName = "box2" }));
            Assert.Equal("-1", Call<string>("GetSN", new { boxName = "box1" }));
            Assert.Contains("<Box Name=\"box2\"", Call<string>("GetBoxFile", new { filename = "box1.box" }));
            Assert.Equal("[]", Call<JToken>("GetLicense", new { boxName = "box2" }).ToString());
        }
        finally
        {
            Program._myDataSrc.Stop();
            Program._myDataSrc = keep;
            Program.UpdateBoxName();
        }
    }

    /// <summary>
    /// Success gives (0, Data); a refusal gives (Code, Msg).
    /// </summary>
    static (int, object) Response(MyResponse r) => (r.Code, r.Code == 0 ? r.Data : r.Msg);
}
