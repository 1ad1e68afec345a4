/*
 * Round-trips IxbeVex configuration models through their save and load paths and exercises tag
 * values, alarms and cloning. Each test gets a fresh temporary directory assigned to the static
 * MyConfig.dir, where SaveBox writes the box file and LoadBox reads it back. SampleBox builds a
 * box through FactoryProduct calls and the TryAdd lists, and the tests find its parts again by
 * name, mostly by the dotted tag path made from the D- and C-prefixed driver and channel names.
 * Load tests compare against what SampleBox set and check which parts a license type leaves out.
 */
using System.Collections.Concurrent;
using System.Globalization;
using IxbeVex;
using SoftwareLicensing;

namespace IxbeVex.Tests;

// MyConfig.dir is static: the tests of this class run one after another.
public class IxbeVexTests : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("ixbevex").FullName;

    public IxbeVexTests()
    {
        // Invariant culture makes values such as 1.5 and 2.25 parse and print with a dot whatever
        // the machine's settings.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        MyConfig.dir = dir;
    }

    /// <summary>
    /// The recursive delete removes the box and project files the test wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(dir, true);

    static MyDevice AddDevice(MyBox box, DriverType type, string name)
    {
        // Driver and channel take the device name with a D or C prefix, so device Dev1 sits at
        // DDev1.CDev1.Dev1 and its tags below that, as in DDev1.CDev1.Dev1.G1.T1.
        var driver = MyDriver.FactoryProduct(box, "D" + name);
        driver.DriverType = type;
        box.DriverList.TryAdd(driver.Name, driver);
        var channel = MyChannel.FactoryProduct(driver, "C" + name);
        driver.ChannelList.TryAdd(channel.Name, channel);
        // The device class is picked from the driver type; callers cast the result to the concrete
        // class they expect.
        var device = MyDevice.FactoryProduct(type, channel, name);
        channel.DeviceList.TryAdd(device.Name, device);
        return device;
    }

    static MyTag AddTag(MyDevice device, string group, string name, DataType type)
    {
        // GetOrAdd reuses a group of the same name, so several tags can share one group.
        var g = device.GroupList.GetOrAdd(group, n => MyGroup.FactoryProduct(device, n));
        var tag = MyTag.FactoryProduct(g, name, type);
        g.TagList.TryAdd(tag.Name, tag);
        return tag;
    }

    // A box as the configuration tool builds it: 3 drivers (net, serial, serial over TCP), tags with
    // an alarm destination, 2 users in a group, Email settings and a Modbus gateway.
    static MyBox SampleBox()
    {
        var box = MyBox.FactoryProduct(null, "box1");
        box.FileName = "box1.box";
        box.SN = "SN-1";
        // Users are created under the all-users group and the same instances go into the duty
        // group below; the load and clone tests check that both lists still share one object.
        var u1 = MyUser.FactoryProduct(box.myAllUserGroup, "张三");
        u1.Phone = "13800000000"; u1.OpenID = "oid-1"; u1.EnableWeChat = true; u1.EnableSMS = true;
        var u2 = MyUser.FactoryProduct(box.myAllUserGroup, "李四");
        u2.Email = "li@example.com"; u2.EnableEmail = true; u2.NotSendIntVal = 15;
        var ug = MyUserGroup.FactoryProduct(box.myUserGroupList, "值班");
        foreach (var u in new[] { u1, u2 })
        {
            box.myAllUserGroup.UserList.TryAdd(u.Name, u);
            ug.UserList.TryAdd(u.Name, u);
        }
        box.myUserGroupList.UserGroupList.TryAdd(ug.Name, ug);

        // Dev1 is Modbus TCP with address, port and station on the device; Dev2 is Modbus RTU,
        // whose channel is serial, so its port setting goes on the channel.
        var tcp = (MyDeviceModbusTcp)AddDevice(box, DriverType.ModbusTcp, "Dev1");
        tcp.IP = "127.0.0.1"; tcp.Port = 1502; tcp.Station = 3;
        var rtu = (MyDeviceModbusRtu)AddDevice(box, DriverType.ModbusRtu, "Dev2");
        rtu.Station = 7;
        ((MyChannelCom)rtu.MyParent).Com = "/dev/ttyS1-9600-8-N-1";
        ((MyDevicePLCInovenceSerialOverTcp)AddDevice(box, DriverType.PLC_Inovance_Serial_OverTcp, "Dev3")).Port = 2000;

        var t1 = AddTag(tcp, "G1", "T1", DataType.Int16);
        t1.AddrValue = "100";
        t1.Deadband = "5";
        // One destination on the high alarm sends by all four methods to the duty group; the 5 s
        // delays are what the alarm test skips by moving StartSeconds back.
        var dest = MyDest.FactoryProduct(t1.AlarmH);
        dest.UserGroup = ug;
        dest.EnableWeChat = dest.EnableSMS = dest.EnableEmail = dest.EnableCall = true;
        dest.AlmMsgDelay = 5; dest.RstMsgDelay = 5;
        t1.AlarmH.DestArray[0] = dest;
        AddTag(rtu, "G2", "T2", DataType.Float32).AddrValue = "x=4;0";
        box.ProcessSysTagGroup();

        var email = (MyEmail)box.myNotifyList.NotifyList["Email"];
        email.Host = "127.0.0.1"; email.Port = 2525; email.UserEmail = "box@example.com"; email.Subject = "报警";

        // The gateway group is named after the tag's group path and its server tag is keyed by the
        // tag's full name, which is how the load and clone tests find it again.
        var server = (MyServerModbus)box.myServerList.ServerList["ModbusTcpServer"];
        server.Enable = true; server.Port = 1503; server.ReadOnly = true; server.DataFormat = HslCommunication.Core.DataFormat.CDAB; server.AddressStartWithZero = true;
        var sg = MyServerGroup.FactoryProduct(server, "DDev1.CDev1.Dev1.G1");
        var st = MyServerTag.FactoryProduct(sg, "T1");
        st.myTag = t1; st.ServerAddrValue = "10"; st.ServerAddrType = "0"; st.ReadOnly = true;
        sg.ServerTagList.TryAdd(t1.GetFullName(), st);
        server.ServerGroupList.TryAdd(sg.Name, sg);
        return box;
    }

    /// <summary>
    /// Looks up T1 by its path without the box name, so it works on saved, loaded and cloned boxes
    /// alike.
    /// </summary>
    static MyTag T1(MyBox box) => MyTag.GetOneTagByFullNameWithoutBox(box, "DDev1.CDev1.Dev1.G1.T1");

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SaveBox_LoadBox_Ide_KeepsTheWholeBox(bool fromString)
    {
        Assert.True(MyBox.SaveBox(SampleBox()));
        string file = Path.Combine(dir, "box1.box");
        // An empty path with file text loads from the string; a path with empty text loads from
        // the file; both must give the same box.
        var box = fromString ? MyBox.LoadBox("", File.ReadAllText(file), LicenseType.IDE) : MyBox.LoadBox(file, "", LicenseType.IDE);

        Assert.Equal(("box1", "SN-1"), (box.Name, box.SN));
        Assert.Equal(3, box.DriverList.Count);
        var tcp = Assert.IsType<MyDeviceModbusTcp>(box.GetDriver("DDev1").GetChannel("CDev1").GetDevice("Dev1"));
        Assert.Equal(("127.0.0.1", 1502, (byte)3), (tcp.IP, tcp.Port, tcp.Station));
        var com = Assert.IsType<MyChannelCom>(box.GetDriver("DDev2").GetChannel("CDev2"));
        Assert.Equal("/dev/ttyS1-9600-8-N-1", com.Com);
        Assert.Equal(7, Assert.IsType<MyDeviceModbusRtu>(com.GetDevice("Dev2")).Station);
        Assert.Equal(2000, Assert.IsType<MyDevicePLCInovenceSerialOverTcp>(box.GetDriver("DDev3").GetChannel("CDev3").GetDevice("Dev3")).Port);

        var t1 = T1(box);
        // SampleBox never sets the high alarm's SV, so the 80 checked here is what the alarm holds
        // unset, and it must survive the file.
        Assert.Equal((DataType.Int16, "100", "5", "80"), (t1.DataType, t1.AddrValue, t1.Deadband, t1.AlarmH.SV));
        var dest = t1.AlarmH.DestArray[0];
        // Assert.Same shows the destination is relinked to the loaded group object rather than to
        // a separate copy.
        Assert.Same(box.myUserGroupList.UserGroupList["值班"], dest.UserGroup);
        // EnableBot was never set, so it must load as false beside the four methods that were.
        Assert.True(dest.EnableWeChat && dest.EnableCall && !dest.EnableBot);
        Assert.Equal(DataType.Float32, MyTag.GetOneTagByFullNameWithoutBox(box, "DDev2.CDev2.Dev2.G2.T2").DataType);

        Assert.Equal(2, box.myAllUserGroup.UserList.Count);
        var u2 = box.myAllUserGroup.UserList["李四"];
        Assert.Equal(("li@example.com", true, 15), (u2.Email, u2.EnableEmail, u2.NotSendIntVal));
        Assert.Same(u2, box.myUserGroupList.UserGroupList["值班"].UserList["李四"]);

        Assert.Equal("SN-1", MyTag.GetSysTag(box, "$sn").GetValueContentAsString());
        Assert.NotNull(MyTag.GetSysTag(box, "$DDev2.CDev2.Dev2.CommStatus"));
        // Seven notify entries come back although only Email was configured; MQTTClient below
        // likewise exists without setup.
        Assert.Equal(7, box.myNotifyList.NotifyList.Count);
        var email = (MyEmail)box.myNotifyList.NotifyList["Email"];
        Assert.Equal(("127.0.0.1", 2525, "box@example.com", "报警"), (email.Host, email.Port, email.UserEmail, email.Subject));

        var server = Assert.IsType<MyServerModbus>(box.myServerList.ServerList["ModbusTcpServer"]);
        Assert.Equal((true, 1503, true, HslCommunication.Core.DataFormat.CDAB, true), (server.Enable, server.Port, server.ReadOnly, server.DataFormat, server.AddressStartWithZero));
        var st = server.ServerGroupList["DDev1.CDev1.Dev1.G1"].ServerTagList["DDev1.CDev1.Dev1.G1.T1"];
        Assert.Equal(("10", "0", true), (st.ServerAddrValue, st.ServerAddrType, st.ReadOnly));
        Assert.Same(t1, st.myTag);
        Assert.IsType<MyMQTTClient>(box.myServerList.ServerList["MQTTClient"]);
    }

    [Fact]
    public void LoadBox_HardwareLocking_LicenceLoadsNoTagsAndNoUsers()
    {
        MyBox.SaveBox(SampleBox());
        // With the hardware-locking license the drivers and system tags load, but no driver tags,
        // no users and no gateway tag links.
        var box = MyBox.LoadBox(Path.Combine(dir, "box1.box"), "", LicenseType.HardwareLocking);

        Assert.Equal(3, box.DriverList.Count);
        Assert.Equal(0, MyConfig.GetTagCountWithoutSysTag(box));
        Assert.Empty(box.myAllUserGroup.UserList);
        Assert.Empty(box.myUserGroupList.UserGroupList["值班"].UserList);
        Assert.NotNull(MyTag.GetSysTag(box, "$sn"));
        Assert.Empty(box.myServerList.ServerList["ModbusTcpServer"].ServerGroupList.Values.SelectMany(g => g.ServerTagList.Values));
    }

    // Every driver type survives the file with its own device class, and every *_Serial type (not
    // *_Serial_OverTcp) gets a serial channel.
    [Fact]
    public void SaveBox_LoadBox_EveryDriverType()
    {
        var box = MyBox.FactoryProduct(null, "all");
        box.FileName = "all.box";
        // One device per enum value, each in its own driver and channel named after the value.
        foreach (DriverType type in Enum.GetValues<DriverType>())
        {
            AddDevice(box, type, type.ToString());
        }
        MyBox.SaveBox(box);
        var loaded = MyBox.LoadBox(Path.Combine(dir, "all.box"), "", LicenseType.IDE);

        foreach (DriverType type in Enum.GetValues<DriverType>())
        {
            string name = type.ToString();
            var driver = loaded.GetDriver("D" + name);
            bool serial = name.EndsWith("_Serial") || type is DriverType.ModbusRtu or DriverType.ModbusAscii;
            Assert.Equal(serial ? ChannelType.Com : ChannelType.Net, driver.ChannelType);
            var channel = driver.GetChannel("C" + name);
            Assert.IsType(serial ? typeof(MyChannelCom) : typeof(MyChannelNet), channel);
            var device = channel.GetDevice(name);
            // The expected class is taken from the box before saving, so no class per driver type
            // is hard-coded.
            Assert.Equal(box.GetDriver("D" + name).GetChannel("C" + name).GetDevice(name).GetType(), device.GetType());
            Assert.Equal(name.EndsWith("_OverTcp"), device.GetType().Name.EndsWith("OverTcp"));
        }
    }

    [Fact]
    public void MyConfig_SaveBoxList_LoadBoxList()
    {
        string prj = Path.Combine(dir, "p1.prj");
        // SaveBoxList writes the project with its boxes; loading must restore each box with its
        // name and file name.
        Assert.True(MyConfig.SaveBoxList(prj, new ConcurrentDictionary<string, MyBox> { ["box1"] = SampleBox() }));

        var boxes = MyConfig.LoadBoxList(prj);
        var box = Assert.Single(boxes.Values);
        Assert.Equal(("box1", "box1.box"), (box.Name, box.FileName));
        // 2 driver tags + 8 system tags + 3 CommStatus tags; the user count is filled too.
        Assert.Equal(13, box.TotalCount);
        // TotalCount on the all-users group counts its two users.
        Assert.Equal(2, box.myAllUserGroup.TotalCount);
    }

    [Theory]
    [InlineData(DataType.Bool, "1", true, "1")]
    [InlineData(DataType.Bool, "true", false, "0")]
    [InlineData(DataType.Byte, "200", true, "200")]
    [InlineData(DataType.Byte, "300", false, "0")]
    [InlineData(DataType.SByte, "-5", true, "-5")]
    [InlineData(DataType.Int16, "-300", true, "-300")]
    [InlineData(DataType.UInt16, "60000", true, "60000")]
    [InlineData(DataType.Int32, "-70000", true, "-70000")]
    [InlineData(DataType.UInt32, "4000000000", true, "4000000000")]
    [InlineData(DataType.Int64, "-5000000000", true, "-5000000000")]
    [InlineData(DataType.UInt64, "18000000000000000000", true, "18000000000000000000")]
    [InlineData(DataType.Float32, "1.5", true, "1.5")]
    [InlineData(DataType.Double64, "2.25", true, "2.25")]
    [InlineData(DataType.String, "abc", true, "abc")]
    public void TagValue_FromString_AsString(DataType type, string text, bool parsed, string shown)
    {
        // The type name comes back from the file in any case.
        var tag = MyTag.FactoryProduct(null, "T", DataTypeHelper.GetDataTypeFromString(type.ToString().ToUpper()));
        // A new tag shows its default; a new String tag holds no text yet.
        Assert.Equal(type == DataType.String ? "" : "0", tag.GetValueContentAsString());
        // For a fresh tag, including a Bool at 0, the text form with bool text equals the plain
        // text form.
        Assert.Equal(tag.GetValueContentAsString(), tag.GetValueContentAsStringWithBoolText());
        // A failed parse leaves the value unchanged: "true" is not accepted for Bool and 300
        // exceeds a Byte's 255, so both still show 0; 18000000000000000000 is below the UInt64
        // maximum of about 1.8447 × 10^19 and parses.
        Assert.Equal(parsed, tag.GetValueContentFromString(text));
        Assert.Equal(shown, tag.GetValueContentAsString());
    }

    [Fact]
    public void Alarm_RaisesLatchesAndResets_PostingPerEnabledMethod()
    {
        var box = SampleBox();
        var tag = T1(box);
        var alarm = tag.AlarmH;
        var dest = alarm.DestArray[0];
        var posts = new List<ToPostItem>();

        // 85 is above the set value 80, so the first scan raises the alarm; each scan calls
        // IsAlarmed, IsFirst and Send in that order.
        tag.GetValueContentFromString("85");
        alarm.CheckAlarm_IsAlarmed();
        alarm.CheckAlarm_IsFirst();
        // Alm is the alarm state, OnAlm marks the first scan in it, and AlmTimes counts the raise.
        Assert.True(alarm.Alm && alarm.OnAlm);
        Assert.Equal(1, alarm.AlmTimes);
        alarm.CheckAlarm_Send(posts);
        Assert.Empty(posts); // AlmMsgDelay 5 s not reached
        // Moving the destination's start time back by 5 s lets the 5 s AlmMsgDelay elapse without
        // waiting.
        dest.StartSeconds -= 5;
        alarm.CheckAlarm_Send(posts);
        // 张三: WeChat and SMS, 李四: Email; no user allows CALL.
        Assert.Equal(new[] { ("张三", SendMethod.WeChat), ("张三", SendMethod.SMS), ("李四", SendMethod.Email) }.OrderBy(x => x.Item2),
                     posts.Select(p => (p.myUser.Name, p.sendMethod)).OrderBy(x => x.Item2));
        Assert.All(posts, p => Assert.Equal(AlmMsgType.Alm, p.AlmMsgType));
        // The message names the tag by its full path joined with dashes, starting with the box
        // name.
        Assert.Contains("box1-DDev1-CDev1-Dev1-G1-T1", posts[0].content);
        Assert.Contains("当前值:85", posts[0].content);
        // The list comes back empty, so Send keeps no earlier entries and adds none for an alarm
        // already sent.
        alarm.CheckAlarm_Send(posts);
        Assert.Empty(posts); // sent once per alarm

        tag.GetValueContentFromString("78"); // inside the deadband: 78 < 80-5 is false
        alarm.CheckAlarm_IsAlarmed();
        alarm.CheckAlarm_IsFirst();
        Assert.True(alarm.Alm && !alarm.OnAlm);

        // 70 is below 80 − 5 = 75, so the alarm clears and OnRst marks the reset; reset posts wait
        // for RstMsgDelay the same way.
        tag.GetValueContentFromString("70");
        alarm.CheckAlarm_IsAlarmed();
        alarm.CheckAlarm_IsFirst();
        Assert.True(!alarm.Alm && alarm.OnRst);
        alarm.CheckAlarm_Send(posts);
        Assert.Empty(posts);
        dest.StartSeconds -= 5;
        alarm.CheckAlarm_Send(posts);
        // The same three user and method pairs get the reset message.
        Assert.Equal(3, posts.Count);
        Assert.All(posts, p => Assert.Equal(AlmMsgType.Rst, p.AlmMsgType));

        tag.Value.ErrorCode = -1; // a bad read never alarms
        // 95 is above the limit, so only the error code keeps Alm false.
        tag.GetValueContentFromString("95");
        alarm.CheckAlarm_IsAlarmed();
        Assert.False(alarm.Alm);
    }

    [Fact]
    public void Clone_And_CloneWithNewParent_GiveIndependentTrees()
    {
        var box = SampleBox();
        var t1 = T1(box);
        var device = (MyDevice)t1.GetDevice();

        // CloneWithNewParent copies the device together with a new box of the same name, so the
        // copy answers GetBox without reaching the original tree.
        var copy = device.CloneWithNewParent();
        Assert.IsType<MyDeviceModbusTcp>(copy);
        Assert.Equal("box1", copy.GetBox().Name);
        Assert.NotSame(box, copy.GetBox());
        var ct = copy.GetGroup("G1").GetTag("T1");
        Assert.NotSame(t1, ct);
        // The copied alarm points at the copied tag, not at the original.
        Assert.Same(ct, ct.AlarmH.MyParent);
        Assert.Same(copy, ct.GetDevice());
        ct.GetValueContentFromString("42");
        // Writing to the copy leaves the original at its default 0.
        Assert.Equal("0", t1.GetValueContentAsString());

        // Cloning the whole box must relink every reference inside the clone: the alarm's box, the
        // shared user objects, the gateway's tag and the notify settings.
        var bc = box.Clone(null);
        var bt = T1(bc);
        Assert.NotSame(t1, bt);
        Assert.Same(bc, bt.GetBox());
        Assert.Same(bc, bt.AlarmH.GetBox());
        var user = bc.myAllUserGroup.UserList["张三"];
        Assert.NotSame(box.myAllUserGroup.UserList["张三"], user);
        Assert.Same(user, bc.myUserGroupList.UserGroupList["值班"].UserList["张三"]);
        var server = bc.myServerList.ServerList["ModbusTcpServer"];
        Assert.Same(bc, server.GetBox());
        Assert.Same(bt, server.ServerGroupList["DDev1.CDev1.Dev1.G1"].ServerTagList["DDev1.CDev1.Dev1.G1.T1"].myTag);
        var email = (MyEmail)bc.myNotifyList.NotifyList["Email"];
        Assert.Equal(2525, email.Port);
        Assert.NotSame(box.myNotifyList.NotifyList["Email"], email);
    }
}
