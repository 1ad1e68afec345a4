/*
 * Runs the box's gateways against real clients. HslCommunication ModbusTcpNet masters read and
 * write a Modbus TCP server gateway, an MQTTnet subscriber watches an MQTT client gateway publish
 * to a mosquitto process, and the discovery server answers UDP requests. Run starts an
 * HslCommunication ModbusTcpServer as the device, and LoadBox writes box1.box and registers it.
 * StartTasks then starts the machines MyDataSrc.Start would, and the test body runs before the
 * token is cancelled and all tasks are awaited. LoadBox also moves the working directory and
 * MyConfig's static paths, so every test replaces that shared state.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.ModBus;
using IxbeVex;
using JalmeBex;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SoftwareLicensing;

namespace JalmeBex.Gateway.Tests;

// One class: the tests share Program._myDataSrc and the working directory.
public class GatewayTests
{
    /// <summary>
    /// Binds port 0 so the system picks a free port, then releases it so the gateway or broker can
    /// bind it later.
    /// </summary>
    static int FreePort() { var l = new TcpListener(IPAddress.Loopback, 0); l.Start(); int p = ((IPEndPoint)l.LocalEndpoint).Port; l.Stop(); return p; }

    // box1.box: a Modbus TCP device with three tags, the system tags, a Modbus TCP gateway and an MQTT gateway.
    static MyBox LoadBox(int plc, int gateway, int broker, bool readOnly = false, string format = "ABCD", int intVal = 1, bool zero = false)
    {
        // Each load gets its own directory, and the working directory and MyConfig paths are moved
        // there before the file is written and loaded.
        var dir = Directory.CreateTempSubdirectory("gateway").FullName;
        Directory.SetCurrentDirectory(dir);
        MyConfig.dir = dir;
        MyConfig.fileName = "box1.box";
        MyConfig.filePathName = Path.Combine(dir, MyConfig.fileName);
        // One UInt16 tag per name, $Year through $Heart; $sn is added after them as a String.
        var sys = string.Concat("$Year $Month $Day $Hour $Minute $Second $Heart".Split(' ').Select(n => $"""<Tag Name="{n}" DataType="UInt16" Enable="True" />"""));
        // The device counts addresses from zero while the test masters count from 1. So device
        // register 100 (T1) is 101 to a master, coil 5 (B1) is 6, and registers 101, 110 and 112
        // become 102, 111 and 113. The Modbus gateway maps T1, B1, R1, F1 and L1 to register 10,
        // coil 3 and registers 11, 20 and 22, with R1 read-only. The MQTT gateway sends only T1,
        // under topic box1.
        File.WriteAllText(MyConfig.filePathName, $"""
            <project><BoxList><Box Name="box1" Enable="True" IP="127.0.0.1" NotifyIP="127.0.0.1" SN="SN-13">
              <Driver Name="D1" Enable="True" DriverType="ModbusTcp"><Channel Name="C1" Enable="True">
                <Device Name="Dev1" Enable="True" IP="127.0.0.1" Port="{plc}" Station="1" AddressStartWithZero="True">
                  <Group Name="G1" Enable="True"><Tag Name="T1" DataType="Int16" AddrValue="100" Enable="True" />
                    <Tag Name="B1" DataType="Bool" AddrValue="5" Enable="True" /><Tag Name="R1" DataType="Int16" AddrValue="101" Enable="True" />
                    <Tag Name="F1" DataType="Float32" AddrValue="110" Enable="True" /><Tag Name="L1" DataType="Int32" AddrValue="112" Enable="True" /></Group>
                </Device></Channel></Driver>
              <UserList /><UserGroupList /><SysTagGroup>{sys}<Tag Name="$sn" DataType="String" Enable="True" /></SysTagGroup>
              <ServerList>
                <Server Name="ModbusTcpServer" Enable="True" ServerType="ModbusTcpServer" Port="{gateway}" ReadOnly="{readOnly}" DataFormat="{format}" AddressStartWithZero="{zero}">
                  <ServerGroup Name="D1.C1.Dev1.G1"><ServerTag Name="T1" ServerAddrType="4" ServerAddrValue="10" />
                    <ServerTag Name="B1" ServerAddrType="0" ServerAddrValue="3" /><ServerTag Name="R1" ServerAddrType="4" ServerAddrValue="11" ReadOnly="True" />
                    <ServerTag Name="F1" ServerAddrType="4" ServerAddrValue="20" /><ServerTag Name="L1" ServerAddrType="4" ServerAddrValue="22" /></ServerGroup>
                </Server>
                <Server Name="MQTTClient" Enable="True" ServerType="MQTTClient" IP="127.0.0.1" Port="{broker}" Topic="box1" IntVal="{intVal}">
                  <ServerGroup Name="D1.C1.Dev1.G1"><ServerTag Name="T1" /></ServerGroup>
                </Server>
              </ServerList>
            </Box></BoxList></project>
            """);
        // The Box's SN attribute is what the $sn system tag is later checked against.
        var box = MyBox.LoadBox(MyConfig.filePathName, "", LicenseType.IDE);
        // The static source now holds only this box; the discovery test loads a box for this
        // alone.
        Program._myDataSrc = new MyDataSrc { BoxList = new() };
        Program._myDataSrc.BoxList.TryAdd(box.Name, box);
        return box;
    }

    // The tasks MyDataSrc.Start runs for this box: system tags, the device collector and the gateways.
    static List<Task> StartTasks(MyBox box, CancellationToken token)
    {
        var tasks = new List<Task>();
        var sys = new StateMachineDataSysTag();
        // LongRunning gives each loop its own thread rather than holding a pool thread for as long
        // as it runs.
        tasks.Add(Task.Factory.StartNew(() => sys.task_work(token, sys, box.mySysTagGroup), TaskCreationOptions.LongRunning));
        var device = box.DriverList["D1"].ChannelList["C1"].DeviceList["Dev1"];
        var dsm = new StateMachineDataDevice();
        // Stored on the device so the gateway's writes can be handed to this machine.
        device.stateMachine = dsm;
        tasks.Add(Task.Factory.StartNew(() => dsm.task_work(token, dsm, device), TaskCreationOptions.LongRunning));
        foreach (var server in box.myServerList.ServerList.Values)
        {
            // Any server that is not ModbusTcpServer gets the MQTT client machine; this box has
            // exactly these two servers.
            StateMachineServerBase sm = server.ServerType == ServerType.ModbusTcpServer ? new StateMachineServerModbusTcpServer() : new StateMachineServerMQTTClient();
            server.stateMachine = sm;
            tasks.Add(Task.Factory.StartNew(() => sm.task_work(token, sm, server), TaskCreationOptions.LongRunning));
        }
        return tasks;
    }

    /// <summary>
    /// Polls every 100 ms until the deadline, then asserts once more, so the test passes if the
    /// condition holds on that final check.
    /// </summary>
    static async Task Until(Func<bool> ok, int seconds = 30)
    {
        for (var end = DateTime.Now.AddSeconds(seconds); !ok() && DateTime.Now < end;) await Task.Delay(100);
        Assert.True(ok());
    }

    /// <summary>
    /// Station 1 with one-based addresses; tests that want zero-based numbering change it
    /// afterwards.
    /// </summary>
    static ModbusTcpNet Master(int port) => new() { Station = 1, AddressStartWithZero = false, CommunicationPipe = new HslCommunication.Core.Pipe.PipeTcpNet("127.0.0.1", port) };

    // Runs body while the box's tasks run against a stand-in PLC holding 1234 at register 100, coil 5 on
    // and 12.34375 at register 110 in the device's own byte order (CDAB).
    static async Task Run(Func<MyBox, ModbusTcpServer, int, int, Task> body, bool readOnly = false, string format = "ABCD", int intVal = 1, bool zero = false)
    {
        // CDAB swaps the two registers of a 32-bit value, and the device driver has to undo that.
        // 12.34375 is exact as a float, so equality comparisons on it hold.
        var plc = new ModbusTcpServer { DataFormat = DataFormat.CDAB };
        plc.ServerStart(0);
        plc.Write("100", (short)1234);
        plc.Write("5", true);
        plc.Write("110", 12.34375f);
        // Gateway and broker ports are chosen before the XML is written, because the box file
        // names them.
        int gateway = FreePort(), broker = FreePort();
        var box = LoadBox(plc.Port, gateway, broker, readOnly, format, intVal, zero);
        using var cts = new CancellationTokenSource();
        var tasks = StartTasks(box, cts.Token);
        // The body receives the box, the device, the gateway port and the broker port.
        try { await body(box, plc, gateway, broker); }
        finally
        {
            // The tasks are stopped before the device is closed.
            cts.Cancel();
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(60));
            plc.ServerClose();
        }
    }

    // 网关地址从 0 或从 1 编号；客户端按同样的编号访问
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public Task Modbus_gateway_serves_device_values_and_writes_through_to_the_device(bool zero) => Run(async (box, plc, gateway, _) =>
    {
        var master = Master(gateway);
        // Client and gateway use the same numbering, so register 10 and coil 3 mean the same point
        // whether counting starts at 0 or 1.
        master.AddressStartWithZero = zero;
        var device = Master(plc.Port);
        // Waits until the gateway serves both collected values.
        await Until(() => master.ReadInt16("10").Content == 1234 && master.ReadBool("3").Content);
        // The gateway answers a write once the device state machine has run the WriteVaue mission.
        Assert.True(master.Write("10", (short)77).IsSuccess);
        // T1's register 100 on the device, addressed as 101 by the one-based master.
        Assert.Equal(77, device.ReadInt16("101").Content);
        Assert.True(master.Write("3", false).IsSuccess);
        // B1's coil 5 on the device, addressed as 6.
        Assert.False(device.ReadBool("6").Content);
        Assert.True(master.Write("11", (short)55).IsSuccess);   // read-only server tag: kept away from the device
        // R1's register 101 on the device still holds 0.
        Assert.Equal(0, device.ReadInt16("102").Content);
    }, zero: zero);

    // 网关按自己的字节序发布 32 位值，也按它解码客户端写入；设备驱动再按设备的字节序写入
    [Theory]
    [InlineData("ABCD")]
    [InlineData("CDAB")]
    public Task Modbus_gateway_serves_and_takes_32_bit_values_in_its_own_byte_order(string format) => Run(async (box, plc, gateway, _) =>
    {
        var master = Master(gateway);
        // The client reads and writes in the gateway's byte order, whatever order the device uses.
        master.DataFormat = Enum.Parse<DataFormat>(format);
        var device = Master(plc.Port);
        // The device is read directly in its own CDAB order, to check what the driver wrote.
        device.DataFormat = DataFormat.CDAB;
        // The float reads correctly only if the gateway decoded it from the device and re-encoded
        // it in its own order.
        await Until(() => master.ReadFloat("20").Content == 12.34375f);
        Assert.True(master.Write("20", 3.5f).IsSuccess);
        // 70000 does not fit in 16 bits, so both of L1's registers carry data and a word swap
        // would show.
        Assert.True(master.Write("22", 70000).IsSuccess);
        // F1 and L1 sit at device registers 110 and 112, which are 111 and 113 to the one-based
        // master.
        Assert.Equal((3.5f, 70000), (device.ReadFloat("111").Content, device.ReadInt32("113").Content));
        // The gateway's own copies show the written values after a later collection cycle.
        await Until(() => master.ReadFloat("20").Content == 3.5f && master.ReadInt32("22").Content == 70000);
    }, format: format);

    [Fact]
    public Task Read_only_modbus_gateway_refuses_writes() => Run(async (box, plc, gateway, _) =>
    {
        var master = Master(gateway);
        await Until(() => master.ReadInt16("10").Content == 1234);
        // A read-only gateway makes the write fail at the client.
        Assert.False(master.Write("10", (short)77).IsSuccess);
        // The device register behind T1 keeps the seeded 1234.
        Assert.Equal(1234, Master(plc.Port).ReadInt16("101").Content);
    }, readOnly: true);

    /// <summary>
    /// The broker listens on the chosen port, with its output streams redirected instead of shared
    /// with the test's console.
    /// </summary>
    static Process Mosquitto(int port) => Process.Start(new ProcessStartInfo("mosquitto", $"-p {port}") { RedirectStandardError = true, RedirectStandardOutput = true });

    static async Task<IMqttClient> Subscribe(int port, ConcurrentQueue<JObject> got)
    {
        var c = new MqttClientFactory().CreateMqttClient();
        // Each message's payload is parsed as JSON and queued for the test to inspect.
        c.ApplicationMessageReceivedAsync += e => { got.Enqueue(JObject.Parse(e.ApplicationMessage.ConvertPayloadToString())); return Task.CompletedTask; };
        // Retries the connection every 200 ms while the broker starts. The exception filter lets
        // the failure after 50 caught ones escape.
        for (int i = 0; !c.IsConnected; i++)
            try { await c.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).Build()); }
            catch (Exception) when (i < 50) { await Task.Delay(200); }
        // box1/# matches every topic under box1.
        await c.SubscribeAsync("box1/#");
        return c;
    }

    [Fact]
    public Task Mqtt_gateway_publishes_each_group_and_reconnects_after_the_broker_returns() => Run(async (box, plc, _, port) =>
    {
        var got = new ConcurrentQueue<JObject>();
        // A match needs the group topic and T1 as the first payload entry with the given value;
        // topic and payload are fields inside the JSON message itself.
        bool Published(string value) => got.Any(j => (string)j["topic"] == "box1/D1.C1.Dev1.G1" && (string)j["payload"][0]["name"] == "T1" && (string)j["payload"][0]["value"] == value);
        var broker = Mosquitto(port);
        try
        {
            using var sub = await Subscribe(port, got);
            await Until(() => Published("1234"));
            // Killing the broker drops the gateway's connection; 2 seconds pass before the device
            // value changes.
            broker.Kill(); broker.WaitForExit();
            await Task.Delay(2000);
            // Changes T1 at the device while the broker is down; 101 to this master is register
            // 100.
            Master(plc.Port).Write("101", (short)4321);
            broker = Mosquitto(port);
            // The first subscriber lost its broker, so a new one is attached. got keeps the old
            // messages, but only a publish made after reconnecting can carry 4321.
            using var sub2 = await Subscribe(port, got);
            // Allows 60 seconds for the gateway to reconnect and publish the new value.
            await Until(() => Published("4321"), 60);
        }
        finally { broker.Kill(); broker.WaitForExit(); }
    });

    [Theory]
    [InlineData(1)]
    [InlineData(3)]
    public Task Mqtt_gateway_publishes_every_IntVal_seconds(int intVal) => Run(async (box, plc, _, port) =>
    {
        var got = new ConcurrentQueue<JObject>();
        var broker = Mosquitto(port);
        try
        {
            using var sub = await Subscribe(port, got);
            await Until(() => got.Count >= 3);
            // The first three messages in arrival order, each carrying the gateway's updatetime.
            var times = got.Take(3).Select(j => DateTime.Parse((string)j["updatetime"])).ToArray();
            // updatetime 精确到秒
            Assert.All(new[] { times[1] - times[0], times[2] - times[1] }, d => Assert.InRange(d.TotalSeconds, intVal - 1, intVal + 1));
        }
        finally { broker.Kill(); broker.WaitForExit(); }
    }, intVal: intVal);

    [Fact]
    public Task System_tags_are_updated_every_second_and_shown_by_GetSysData() => Run(async (box, plc, _, _) =>
    {
        // GetSysData returns a JSON object keyed by tag name; each value is a backtick-separated
        // string whose first field is the value.
        string Field(string tag) => ((string)JObject.Parse(MyMqttServer.GetSysData("box1"))[tag]).Split('`')[0];
        // Waits for the device's CommStatus to read 1 and for $Heart to leave 0.
        await Until(() => Field("$D1.C1.Dev1.CommStatus") == "1" && Field("$Heart") != "0");
        var heart = Field("$Heart");
        // The heart changing shows the system tags keep being updated.
        await Until(() => Field("$Heart") != heart);
        var clock = new DateTime(int.Parse(Field("$Year")), int.Parse(Field("$Month")), int.Parse(Field("$Day")), int.Parse(Field("$Hour")), int.Parse(Field("$Minute")), int.Parse(Field("$Second")));
        // The clock tags may be up to one second ahead of local time or five seconds behind it.
        Assert.InRange((DateTime.Now - clock).TotalSeconds, -1, 5);
        // $sn holds the Box's SN attribute as a string result.
        Assert.Equal("SN-13", ((OperateResult<string>)box.mySysTagGroup.TagList["$sn"].Value).Content);
        // Closing the device makes its CommStatus fall back to 0.
        plc.ServerClose();
        await Until(() => Field("$D1.C1.Dev1.CommStatus") == "0");
    });

    [Fact]
    public async Task Discovery_answers_a_DCPRequest_with_the_box_name_serial_and_address()
    {
        // The ports are unused here; the box is loaded only so the answer can name it.
        LoadBox(0, 0, 0);
        var dcp = new DCPServer();
        var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        // One card, on loopback: a broadcast sent from 127.0.0.1 stays on lo.
        var card = Activator.CreateInstance(typeof(DCPServer).GetNestedType("NetworkInterfaceInfo", flags));
        foreach (var (name, value) in new (string, object)[] { ("Name", "lo"), ("IpAddress", IPAddress.Loopback), ("MacAddress", "00-00-00-00-00-00"), ("SubnetMask", IPAddress.Parse("255.0.0.0")), ("Gateway", "无") })
            card.GetType().GetProperty(name).SetValue(card, value);
        // _allInterfaces is a static list; after clearing it, the loopback card is its only entry.
        var cards = (System.Collections.IList)typeof(DCPServer).GetField("_allInterfaces", flags).GetValue(null);
        cards.Clear();
        cards.Add(card);
        int port;
        // The probe socket finds a free UDP port and releases it for the server's listener.
        using (var probe = new UdpClient(0)) port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        // The private port field is set before StartMainListener runs, so the listener binds the
        // probed port.
        typeof(DCPServer).GetField("_port", flags).SetValue(dcp, port);
        typeof(DCPServer).GetMethod("StartMainListener", flags).Invoke(dcp, null);
        try
        {
            using var client = new UdpClient(new IPEndPoint(IPAddress.Any, 0));
            var server = new IPEndPoint(IPAddress.Loopback, port);
            // Invalid JSON and a message of another type go first. The first datagram received
            // must answer MSG_ID 42, so neither earlier request got a reply ahead of it.
            foreach (var request in new[] { "not json", """{"MSG_ID":"1","MSG_TYPE":"Other"}""", """{"MSG_ID":"42","MSG_TYPE":"DCPRequest"}""" })
                await client.SendAsync(Encoding.UTF8.GetBytes(request), server);
            // Waits at most 30 seconds for the answer.
            var answer = JsonConvert.DeserializeObject<DCPResponse>(Encoding.UTF8.GetString((await client.ReceiveAsync().WaitAsync(TimeSpan.FromSeconds(30))).Buffer));
            var info = answer.DCPTypeInfo;
            // The answer echoes MSG_ID and names the box, its SN and the loopback address, with
            // box type Virtual.
            Assert.Equal(("42", "DCPResponse", "box1", "SN-13", "127.0.0.1", BoxType.Virtual), (answer.MSG_ID, answer.MSG_TYPE, info.DeviceName, info.DeviceSn, info.IpAddress, info.BoxType));
        }
        finally { dcp.Stop(); }
    }
}
