/*
 * Checks the collection path end to end. A box is built from XML and loaded with an IDE licence
 * into Program._myDataSrc, and its state machines are started the way MyDataSrc.Start dispatches
 * them. Drivers then read, write and raise alarms on an in-process device, reached over TCP or,
 * for serial drivers, over a socat pseudo-terminal. Each test seeds the device, loads the box,
 * starts the tasks with one cancellation token and polls tag counters with Until. Every finally
 * block cancels the token before stopping the device, then waits up to 60 seconds for all tasks to
 * end.
 */
using System.Diagnostics;
using DeviceStandIn;
using IxbeVex;
using JalmeBex;
using SoftwareLicensing;

namespace JalmeBex.Collect.Tests;

// 采集：box 从 XML 按 IDE 许可装入 MyDataSrc，状态机按 MyDataSrc.Start 的分派启动，经驱动读写替身设备
public class CollectTests
{
    // Int16（上限报警 >1000）、Int32（两字相同，任何字序读出一样）、Bool（配了上限报警，只许等值报警）
    static string DeviceXml(string name, string attrs, int at = 100) => $$"""
        <Device Name="{{name}}" Enable="True" IP="127.0.0.1" {{attrs}}><Group Name="G" Enable="True">
          <Tag Name="I16" DataType="Int16" AddrType="4" AddrValue="{{at}}" Enable="True"><AlarmH Enable="True" SV="1000" AlmExp="{PV}&gt;{SV}" RstExp="{PV}&lt;={SV}" /></Tag>
          <Tag Name="I32" DataType="Int32" AddrType="4" AddrValue="{{at + 2}}" Enable="True" />
          <Tag Name="B" DataType="Bool" AddrType="0" AddrValue="{{at + 5}}" Enable="True"><AlarmH Enable="True" SV="0" AlmExp="{PV}&gt;{SV}" /><AlarmEQ Enable="True" SV="1" AlmExp="{PV}=={SV}" RstExp="{PV}!={SV}" /></Tag>
        </Group></Device>
        """;

    /// <summary>
    /// Every driver gets exactly one channel, named C, which the tests look up by that name.
    /// channelAttrs carries the Com setting for serial drivers and is empty for network ones.
    /// </summary>
    static string DriverXml(string name, DriverType type, string channelAttrs, string devices) =>
        $"""<Driver Name="{name}" Enable="True" DriverType="{type}"><Channel Name="C" Enable="True" {channelAttrs}>{devices}</Channel></Driver>""";

    static MyBox LoadBox(string drivers)
    {
        // A fresh temp subdirectory per call keeps the box files of different tests apart.
        var path = Path.Combine(Directory.CreateTempSubdirectory("collect").FullName, "box1.box");
        File.WriteAllText(path, $"""<project><BoxList><Box Name="box1" Enable="True" IP="127.0.0.1" NotifyIP="127.0.0.1">{drivers}<UserList /><UserGroupList /><SysTagGroup /></Box></BoxList></project>""");
        var box = MyBox.LoadBox(path, "", LicenseType.IDE);
        // The directory is removed right after loading; from here on the tests work only with the
        // returned box.
        Directory.Delete(Path.GetDirectoryName(path), true);
        // Program._myDataSrc is static, so each call replaces the whole source and leaves exactly
        // this one box in BoxList, keyed by its Name.
        Program._myDataSrc = new MyDataSrc { BoxList = new() };
        Program._myDataSrc.BoxList.TryAdd(box.Name, box);
        return box;
    }

    // MyDataSrc.Start 的分派：系统标签一个任务；Net 驱动每个设备一个状态机，Com 驱动每个通道一个
    static List<Task> Start(MyBox box, CancellationToken token)
    {
        // The system tag machine is started once per box, whatever drivers the box holds.
        var sys = new StateMachineDataSysTag();
        var tasks = new List<Task> { Task.Factory.StartNew(() => sys.task_work(token, sys, box.mySysTagGroup)) };
        // Example: in the ModbusRtu case the channel type is not Net, so the single channel gets
        // one channel machine, and the test later finds that machine through a tag. The network
        // cases get one device machine instead.
        foreach (var driver in box.DriverList.Values)
            foreach (var channel in driver.ChannelList.Values)
                if (driver.ChannelType == ChannelType.Net)
                    foreach (var device in channel.DeviceList.Values)
                    {
                        var sm = new StateMachineDataDevice();
                        // Stored on the device so that a tag's GetStateMachine can return it; the
                        // device test asserts it gets this exact instance.
                        device.stateMachine = sm;
                        // sm and device are declared inside the loop body, so each task captures
                        // its own pair.
                        tasks.Add(Task.Factory.StartNew(() => sm.task_work(token, sm, device)));
                    }
                else
                {
                    var sm = new StateMachineDataChannel();
                    // Stored on the channel so tags of every device in the channel resolve to this
                    // one machine.
                    channel.stateMachine = sm;
                    tasks.Add(Task.Factory.StartNew(() => sm.task_work(token, sm, channel)));
                }
        return tasks;
    }

    /// <summary>
    /// Checks the condition before each 100 ms pause, so a condition that is already true returns
    /// at once. Once the stopwatch passes the limit, the next false check fails the test with
    /// "timeout" and the label.
    /// </summary>
    static async Task Until(Func<bool> ok, string what, int seconds = 40)
    {
        var sw = Stopwatch.StartNew();
        while (!ok()) { Assert.True(sw.Elapsed.TotalSeconds < seconds, "timeout: " + what); await Task.Delay(100); }
    }

    /// <summary>
    /// Tag values are result objects whose Content type follows the tag's DataType. dynamic reaches
    /// Content without naming the generic type, and the boxed value keeps its type, so patterns
    /// such as is (short)77 work.
    /// </summary>
    static object V(MyTag t) => ((dynamic)t.Value).Content;

    // 串口：socat 把伪终端接到替身设备的 TCP 口
    static async Task<Process> Socat(string link, int port)
    {
        // raw and echo=0 stop the pseudo-terminal from altering or echoing the binary frames
        // exchanged over it.
        var p = Process.Start("socat", $"pty,raw,echo=0,link={link} tcp:127.0.0.1:{port}");
        // Waits up to 10 seconds for socat to create the link path, which the channel's Com
        // setting names.
        await Until(() => File.Exists(link), "pty " + link, 10);
        return p;
    }

    /// <summary>
    /// p is null in the network cases. WaitForExit ensures the old socat is gone before a new one
    /// is started on the same link.
    /// </summary>
    static void Kill(Process p) { if (p == null) return; if (!p.HasExited) p.Kill(); p.WaitForExit(); }

    /// <summary>
    /// Puts 1234 at at, 0x70007 in the two registers from at+2 and true at at+5. This goes either
    /// through Modbus writes or through text W commands, which carry the same values in hex (04D2
    /// is 1234) and must each answer OK. With at=200 a second device's block is seeded without
    /// touching the first.
    /// </summary>
    static void Seed(Device plc, bool modbus, int at = 100)
    {
        if (modbus) { plc.Modbus.Write($"{at}", (short)1234); plc.Modbus.Write($"{at + 2}", 0x70007); plc.Modbus.Write($"{at + 5}", true); }
        else foreach (var w in new[] { $"W {at} 04D2", $"W {at + 2} 00070007", $"W {at + 5} 01" }) Assert.Equal("OK", plc.Handle(w));
    }

    [Theory]
    [InlineData(DriverType.ModbusTcp)]
    [InlineData(DriverType.PLC_Melsec_MC_Binary_Tcp)]
    [InlineData(DriverType.ModbusRtu)]
    public async Task Device_is_read_written_alarmed_and_reconnected(DriverType type)
    {
        // modbus covers ModbusTcp and ModbusRtu. Only ModbusRtu is serial: it reaches the device
        // through the pseudo-terminal, while the device itself speaks RTU over TCP.
        bool modbus = type != DriverType.PLC_Melsec_MC_Binary_Tcp, serial = type == DriverType.ModbusRtu;
        var plc = new Device { ModbusRtuOverTcp = serial };
        plc.Modbus.AddressStartWithZero = false; // 驱动的 Modbus 地址从 1 起
        // Port 0 lets the device pick a free TCP port, which the box and socat then use.
        int port = plc.Start(0, 0).Tcp;
        Seed(plc, modbus);
        // A random eight-character suffix keeps the pseudo-terminal links of different runs apart.
        var link = Path.Combine(Path.GetTempPath(), "collect-" + Guid.NewGuid().ToString("N")[..8]);
        var socat = serial ? await Socat(link, port) : null;
        // A serial channel names the link with 9600-8-N-1 framing appended; network channels get
        // no Com attribute.
        var box = LoadBox(DriverXml("D", type, serial ? $"Com=\"{link}-9600-8-N-1\"" : "", DeviceXml("Dev", $"Port=\"{port}\"")));
        var device = box.DriverList["D"].ChannelList["C"].DeviceList["Dev"];
        var tags = device.GroupList["G"].TagList;
        using var cts = new CancellationTokenSource();
        var tasks = Start(box, cts.Token);
        try
        {
            // Every tag must have one good read, and the device must report error code 0, before
            // any value is compared.
            await Until(() => tags.Values.All(t => t.GoodTimes > 0) && device.DeviceErrorCode == 0, "first read");
            Assert.Equal(((short)1234, 0x70007, true), ((short)V(tags["I16"]), (int)V(tags["I32"]), (bool)V(tags["B"])));
            Assert.NotEmpty(tags["I16"].UpdateTime);
            // 报警在采集周期里判断：Int16 越上限报警；Bool 只有等值报警，上限报警被关掉
            await Until(() => tags["I16"].AlarmH.Alm && tags["B"].AlarmEQ.Alm, "high alarm, equality alarm");
            // The XML enables B's high alarm, yet after loading it is off, so the Bool tag keeps
            // only its equality alarm.
            Assert.False(tags["B"].AlarmH.Enable);
            Assert.False(tags["B"].AlarmH.Alm);

            // 输出副本，状态机由点找到（设备的或通道的）
            var sm = (StateMachineDataBase)tags["I16"].GetStateMachine();
            // In the ModbusRtu case the tag resolves to its channel's machine; in the network
            // cases it resolves to its device's machine.
            Assert.Same(serial ? ((MyChannel)device.MyParent).stateMachine : device.stateMachine, sm);
            // GetValue reads the machine's output copy by channel, device, group and tag name,
            // from whichever machine kind was found.
            MyTag Out(string n) => sm is StateMachineDataDevice d ? d.GetValue("C", "Dev", "G", n) : ((StateMachineDataChannel)sm).GetValue("C", "Dev", "G", n);
            // The output copy can lag the live tags, so it is polled until it shows the Int32
            // value and the high alarm.
            await Until(() => V(Out("I32")) is 0x70007 && Out("I16").AlarmH.Alm, "output copy");

            // 写：任务排进状态机，由 Write2Device 写到设备，下一周期读回
            var w = new MyTag { DataType = DataType.Int16, AddrType = "4", AddrValue = "100" };
            w.NewValue(77);
            // The mission is only queued here. The result tells whether queueing succeeded, and
            // its Message explains a refusal.
            var r = sm.EnqueueMission(new Mission { Type = MissionType.WriteVaue, WriteTag = w });
            Assert.True(r.IsSuccess, r.Message);
            // 77 is not above SV 1000, so RstExp {PV}<={SV} holds and the high alarm clears on the
            // read that brings 77 back.
            await Until(() => V(tags["I16"]) is (short)77 && !tags["I16"].AlarmH.Alm, "written value read back, alarm restored");
            // For the Melsec device, the raw memory is read back through a text command; 004D is
            // 77 in hex.
            if (!modbus) Assert.Equal("OK 004D", plc.Handle("R 100 2"));

            // 设备不再应答：-1；回来后重连：0
            long bad = tags["I16"].BadTimes;
            plc.Stop();
            // Both the live tag and the output copy must count new failures, and the device must
            // report -1.
            await Until(() => device.DeviceErrorCode == -1 && tags["I16"].BadTimes > bad && Out("I16").BadTimes > bad, "device lost");
            long good = tags["I16"].GoodTimes;
            // The device restarts on the port the box still has in its configuration; the assert
            // confirms that port was taken again.
            Assert.Equal(port, plc.Start(port, 0).Tcp);
            // In the serial case a new socat rebuilds the pseudo-terminal path to the restarted
            // device on the same link.
            if (serial) { Kill(socat); socat = await Socat(link, port); }
            // Allowed 60 seconds; GoodTimes must grow past the count taken while the device was
            // down.
            await Until(() => device.DeviceErrorCode == 0 && tags["I16"].GoodTimes > good, "reconnected", 60);
        }
        finally
        {
            // Cancelling first lets the state machines leave their loops. WaitAsync turns a task
            // that never ends into a TimeoutException instead of a hang.
            cts.Cancel();
            plc.Stop();
            Kill(socat);
            // File.Delete does nothing when the link is already gone.
            File.Delete(link);
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(60));
        }
    }

    [Fact]
    public async Task Box1_with_modbus_network_and_serial_devices_gives_live_values()
    {
        // One device serves all three drivers: its Modbus memory for Mb, its other memory for Mc,
        // and, through socat, the serial driver.
        var plc = new Device();
        plc.Modbus.AddressStartWithZero = false;
        int port = plc.Start(0, 0).Tcp;
        // Modbus block for Mb, the other memory at 100 for Mc and the serial Dev, and at 200 for
        // Dev2.
        Seed(plc, true);
        Seed(plc, false);
        Seed(plc, false, 200);
        var link = Path.Combine(Path.GetTempPath(), "collect-" + Guid.NewGuid().ToString("N")[..8]);
        var socat = await Socat(link, port);
        // Two network drivers point at the device port. The serial driver's channel holds Dev and
        // Dev2, addressed from 100 and from 200.
        var box = LoadBox(DriverXml("Mb", DriverType.ModbusTcp, "", DeviceXml("Dev", $"Port=\"{port}\""))
            + DriverXml("Mc", DriverType.PLC_Melsec_MC_Binary_Tcp, "", DeviceXml("Dev", $"Port=\"{port}\""))
            + DriverXml("Com", DriverType.PLC_Inovance_Serial, $"Com=\"{link}-9600-8-N-1\"", DeviceXml("Dev", "") + DeviceXml("Dev2", "", 200)));
        // Four devices with three tags each give the twelve tags asserted below.
        var tags = box.DriverList.Values.SelectMany(d => d.ChannelList["C"].DeviceList.Values).SelectMany(d => d.GroupList["G"].TagList.Values).ToList();
        // The system group is expected to hold one CommStatus tag per device, four here.
        var commStatus = box.mySysTagGroup.TagList.Values.Where(t => t.Name.EndsWith(".CommStatus")).ToList();
        using var cts = new CancellationTokenSource();
        var tasks = Start(box, cts.Token);
        try
        {
            Assert.Equal(12, tags.Count);
            Assert.Equal(4, commStatus.Count);
            // Each CommStatus tag must read true and each tag must have a good read within 15
            // seconds.
            await Until(() => tags.All(t => t.GoodTimes > 0) && commStatus.All(t => V(t) is true), "live values and comm status", 15);
            // Each tag must hold its seeded value, whichever driver read it.
            Assert.All(tags, t => Assert.Equal(t.Name switch { "I16" => (short)1234, "I32" => 0x70007, _ => (object)true }, V(t)));
        }
        finally
        {
            cts.Cancel();
            plc.Stop();
            Kill(socat);
            File.Delete(link);
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(60));
        }
    }

    // 串口设备（伪终端）与 Modbus RTU/ASCII over TCP 设备同在一个 box：三者都读写
    [Fact]
    public async Task Serial_device_beside_modbus_over_tcp_devices_reads_and_writes()
    {
        // rtu speaks Modbus RTU over TCP on its own port. The serial and Ascii drivers are both
        // pointed at plc.
        var plc = new Device();
        var rtu = new Device { ModbusRtuOverTcp = true };
        // Both devices number Modbus addresses from 1, like the drivers.
        plc.Modbus.AddressStartWithZero = rtu.Modbus.AddressStartWithZero = false;
        int port = plc.Start(0, 0).Tcp, rtuPort = rtu.Start(0, 0).Tcp;
        Seed(plc, true);
        Seed(plc, false);
        Seed(rtu, true);
        var link = Path.Combine(Path.GetTempPath(), "collect-" + Guid.NewGuid().ToString("N")[..8]);
        var socat = await Socat(link, port);
        var box = LoadBox(DriverXml("Com", DriverType.PLC_Delta_Serial, $"Com=\"{link}-9600-8-N-1\"", DeviceXml("Dev", ""))
            + DriverXml("Rtu", DriverType.ModbusRtu_OverTcp, "", DeviceXml("Dev", $"Port=\"{rtuPort}\""))
            + DriverXml("Ascii", DriverType.ModbusAscii_OverTcp, "", DeviceXml("Dev", $"Port=\"{port}\"")));
        // The I16 tag of each of the three drivers, each in a device named Dev.
        var i16 = box.DriverList.Values.Select(d => d.ChannelList["C"].DeviceList["Dev"].GroupList["G"].TagList["I16"]).ToList();
        using var cts = new CancellationTokenSource();
        var tasks = Start(box, cts.Token);
        try
        {
            await Until(() => i16.All(t => V(t) is (short)1234), "first read", 20);
            foreach (var tag in i16)
            {
                var w = new MyTag { DataType = DataType.Int16, AddrType = "4", AddrValue = "100" };
                w.NewValue(77);
                // TimeoutSeconds 20 gives each queued write its own time limit.
                var r = ((StateMachineDataBase)tag.GetStateMachine()).EnqueueMission(new Mission { Type = MissionType.WriteVaue, WriteTag = w, TimeoutSeconds = 20 });
                Assert.True(r.IsSuccess, r.Message);
            }
            await Until(() => i16.All(t => V(t) is (short)77), "written values read back", 20);
            // Reading plc's text memory checks the serial driver's write; 004D is 77 in hex.
            Assert.Equal("OK 004D", plc.Handle("R 100 2"));
        }
        finally
        {
            cts.Cancel();
            plc.Stop();
            rtu.Stop();
            Kill(socat);
            File.Delete(link);
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(60));
        }
    }

    [Fact]
    public void Every_driver_type_goes_to_the_state_machine_its_driver_serves()
    {
        foreach (var type in Enum.GetValues<DriverType>())
        {
            // Types for which NewRealDriver returns null are skipped.
            var driver = MyDataSrc.NewRealDriver(type)?.GetType();
            if (driver == null) continue;
            // Net：每设备状态机调 BulkInit(MyDevice)/BulkReadDevice()；Com：每通道状态机调 BulkInit(MyChannel)/BulkReadChannel()
            bool net = new MyDriver { DriverType = type }.ChannelType == ChannelType.Net;
            // GetMethod picks the overload by parameter type, which tells the Net and Com BulkInit
            // overloads apart.
            var init = driver.GetMethod("BulkInit", new[] { net ? typeof(MyDevice) : typeof(MyChannel) });
            var read = driver.GetMethod(net ? "BulkReadDevice" : "BulkReadChannel", Type.EmptyTypes);
            // Both methods must be overridden by the concrete driver. One still declared on
            // RealDriverBase fails the test, with the type and driver class named.
            Assert.True(init.DeclaringType != typeof(RealDriverBase) && read.DeclaringType != typeof(RealDriverBase), $"{type} -> {driver.Name}");
        }
    }
}
