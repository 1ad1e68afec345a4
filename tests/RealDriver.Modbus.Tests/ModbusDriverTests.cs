using System.Diagnostics;
using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;
using IxbeVex;
using RealDriver.Invt;
using RealDriver.MegMeet;
using RealDriver.Modbus;
using RealDriver.WeCon;
using RealServer.ModbusServer;

// Modbus 系驱动（Modbus 及 WeCon/Invt/MegMeet）与 Modbus 转发服务，对替身设备和真实的 Modbus 服务端
public class ModbusDriverTests
{
    // 设备端的值及其在设备上的地址（Modbus 从 0 编号；行协议设备用驱动地址）
    static readonly (DataType Type, object Value, string At)[] Points =
    {
        (DataType.Bool, true, "5"), (DataType.Int16, (short)-1234, "100"), (DataType.UInt32, 3000000000u, "102"),
        (DataType.Float32, 2.5f, "104"), (DataType.Double64, -0.125, "106"), (DataType.String, "AB", "110"),
        (DataType.Byte, (byte)5, "112"), (DataType.SByte, (sbyte)-3, "113"),
    };

    /// <summary>驱动 → 通道 → 设备 → 组 → 点位，按 MyBox 装载的方式建模</summary>
    static MyDevice NewDevice(DriverType type, params (DataType Type, string AddrType, string Addr)[] tags)
    {
        // A null box parent is enough; the driver type set here decides which device class
        // FactoryProduct returns below.
        var driver = MyDriver.FactoryProduct(null, "D");
        driver.DriverType = type;
        var channel = MyChannel.FactoryProduct(driver, "C");
        driver.ChannelList.TryAdd(channel.Name, channel);
        var device = MyDevice.FactoryProduct(type, channel, "Dev");
        channel.DeviceList.TryAdd(device.Name, device);
        var group = MyGroup.FactoryProduct(device, "G");
        device.GroupList.TryAdd(group.Name, group);
        for (int i = 0; i < tags.Length; i++)
        {
            var tag = MyTag.FactoryProduct(group, "T" + i, tags[i].Type);
            tag.AddrType = tags[i].AddrType;
            tag.AddrValue = tags[i].Addr;
            group.TagList.TryAdd(tag.Name, tag);
        }
        return device;
    }

    /// <summary>
    /// Sorting by the number after T keeps T10 after T9; a plain string sort would put T10 before
    /// T2.
    /// </summary>
    static MyTag[] Tags(MyDevice device) => device.GroupList["G"].TagList.Values.OrderBy(t => int.Parse(t.Name[1..])).ToArray();
    /// <summary>
    /// Value is a generic OperateResult whose Content type depends on the data type, so reflection
    /// reads it without knowing the type.
    /// </summary>
    static object Content(MyTag tag) => tag.Value.GetType().GetProperty("Content").GetValue(tag.Value);
    /// <summary>
    /// Gives any HslCommunication client a TCP pipe to the given port and CDAB word order.
    /// </summary>
    static T Peer<T>(T peer, int port) where T : DeviceCommunication { peer.CommunicationPipe = new PipeTcpNet("127.0.0.1", port); peer.ByteTransform.DataFormat = DataFormat.CDAB; return peer; }

    /// <summary>socat 把一个伪终端接到本机 TCP 端口</summary>
    static Process Pty(int port, out string link)
    {
        link = "/tmp/rdmodbus_" + Guid.NewGuid().ToString("N")[..12];
        // socat creates a pseudo-terminal at link and copies its bytes to and from the TCP port,
        // so serial drivers can open the link as their port.
        var socat = Process.Start("socat", $"pty,raw,echo=0,link={link} tcp:127.0.0.1:{port}");
        // Waits up to about 10 s for the link to appear.
        for (int i = 0; i < 200 && !File.Exists(link); i++) Thread.Sleep(50);
        return socat;
    }

    [Theory]
    [InlineData(DriverType.ModbusTcp, typeof(RealDriverModbusTcp))]
    [InlineData(DriverType.PLC_WeCon_Net, typeof(RealDriverPLCWeConNet))]
    [InlineData(DriverType.PLC_Invt_Net, typeof(RealDriverPLCInvtNet))]
    [InlineData(DriverType.PLC_MegMeet_Net, typeof(RealDriverPLCMegMeetNet))]
    [InlineData(DriverType.PLC_MegMeet_Serial_OverTcp, typeof(RealDriverPLCMegMeetSerialOverTcp))]
    [InlineData(DriverType.ModbusRtu, typeof(RealDriverModbusRtuBatch))]
    [InlineData(DriverType.PLC_WeCon_Serial, typeof(RealDriverPLCWeConSerial))]
    [InlineData(DriverType.PLC_Invt_Serial, typeof(RealDriverPLCInvtSerial))]
    [InlineData(DriverType.PLC_MegMeet_Serial, typeof(RealDriverPLCMegMeetSerial))]
    public void DriverReadsTheDeviceWritesItAndFailsWhenItStops(DriverType type, Type driverClass)
    {
        var driver = (RealDriverBase)Activator.CreateInstance(driverClass);
        // plain is Modbus TCP, batch is Modbus RTU, plc covers the vendor drivers.
        string style = type == DriverType.ModbusTcp ? "plain" : type == DriverType.ModbusRtu ? "batch" : "plc";
        // MegMeet drivers speak a line protocol, so their peer is DeviceLineProtocol addressed
        // with driver addresses.
        bool line = type.ToString().Contains("MegMeet");
        // 批量驱动用区域 + 从 1 编号的地址，不解码字符串；plain 同样从 1 编号；plc 用 PLC 地址
        var points = style == "batch" ? Points[..5] : Points;
        // Example: point 1 at "100" becomes "101" for plain and batch and "D100" for plc; the Bool
        // point becomes "M5" on a PLC.
        string Addr(int i) => style == "plc" ? (i == 0 ? "M5" : "D" + points[i].At) : (int.Parse(points[i].At) + 1).ToString();
        // 逐点读的驱动末尾加一个空地址的点位：读为失败，不影响同设备的其它点位
        var tagList = points.Select((p, i) => (p.Type, i == 0 ? "0" : "4", Addr(i)));
        var device = NewDevice(type, (style == "batch" ? tagList : tagList.Append((DataType.Int16, "4", ""))).ToArray());
        var channel = (MyChannel)device.MyParent;
        // The channel type comes from the driver and decides whether a pseudo-terminal is needed.
        bool serial = ((MyDriver)channel.MyParent).ChannelType == ChannelType.Com;

        var stand = new DeviceStandIn.Device { ModbusRtuOverTcp = serial };
        int port = stand.Start(0, 0).Tcp;
        DeviceCommunication peer = line ? Peer(new DeviceLineProtocol(), port) : serial ? Peer(new ModbusRtuOverTcp(), port) : Peer(new ModbusTcpNet(), port);
        // Seeds each point through the peer; dynamic picks the Write overload for the value's
        // runtime type.
        for (int i = 0; i < points.Length; i++)
            Assert.True((bool)peer.Write(line ? Addr(i) : points[i].At, (dynamic)points[i].Value).IsSuccess);
        Process socat = null;
        string link = null;
        if (serial)
        {
            socat = Pty(port, out link);
            ((MyChannelCom)channel).Com = link + "-9600-8-N-1";
        }
        else
        {
            // The net device classes differ, so IP and Port are set through dynamic.
            dynamic net = device;
            net.IP = "127.0.0.1";
            net.Port = port;
        }
        // Serial drivers are bound to the channel and read it whole; net drivers read their
        // device.
        bool Read() => serial ? driver.BulkReadChannel() : driver.BulkReadDevice();
        try
        {
            Assert.True(serial ? driver.BulkInit(channel) : driver.BulkInit(device));
            Assert.True(driver.Connect());
            Assert.True(Read());
            var tags = Tags(device);
            for (int i = 0; i < points.Length; i++)
            {
                Assert.Equal(0, tags[i].Value.ErrorCode);
                Assert.Equal(points[i].Value, Content(tags[i]));
            }
            // The extra empty-address point must fail without spoiling the others.
            if (style != "batch") Assert.NotEqual(0, tags[^1].Value.ErrorCode);

            var w = tags[1];
            // 4321 goes to the Int16 point at 100 and is then read back through the peer at the
            // device address.
            Assert.True(driver.Write2Device(w.DataType, new OperateResult<short> { Content = 4321 }, w.AddrType, w.AddrValue, w.BitEnable, w.BitMask).IsSuccess);
            Assert.Equal((short)4321, peer.ReadInt16(line ? w.AddrValue : points[1].At).Content);

            peer.ConnectClose();
            stand.Stop();
            bool ok = Read();
            // Only net and batch drivers must report the failure in the return value; for serial
            // per-point drivers only the tags are checked.
            if (!serial || style == "batch") Assert.False(ok);
            Assert.All(tags, t => Assert.Equal(-1, t.Value.ErrorCode));
        }
        finally
        {
            // Close runs only when BulkInit created an inner driver; stand.Stop runs again in case
            // the test failed earlier.
            if (driver.InnerDriverBase != null) driver.Close();
            stand.Stop();
            if (socat != null)
            {
                // socat may already have exited when its TCP side closed, so it is killed only if
                // still running, then its link is removed.
                if (!socat.HasExited) socat.Kill();
                socat.WaitForExit();
                File.Delete(link);
            }
        }
    }

    [Theory]
    [InlineData(DriverType.ModbusRtu_OverTcp)]
    [InlineData(DriverType.ModbusAscii_OverTcp)]
    public void BatchDriverReadsBlocksAndBitMasksFromAModbusServer(DriverType type)
    {
        // Addresses start at 1 and RTU frames are taken over TCP, as the batch drivers send them;
        // the server's x=3 addresses match the driver's area 4 tags and its x=4 address the area 3
        // tag.
        var server = new ModbusTcpServer { UseModbusRtuOverTcp = true, AddressStartWithZero = false, DataFormat = DataFormat.CDAB };
        server.ServerStart(0);
        server.Write("x=3;101", (short)0x1234);
        server.Write("x=3;102", 0x77881234);
        server.Write("x=3;110", (short)0x1020);
        server.Write("x=3;112", 2.5f);
        server.Write("x=3;300", (short)-7);
        server.Write("x=4;5", (ushort)777);
        server.Write("x=1;1", true);
        server.Write("x=1;200", true);
        server.Write("x=2;2", true);
        server.Write("x=3;400", 1234567890123L);
        int requests = 0;
        // Counts frames received, one per read request.
        server.OnDataReceived += (s, session, frame) => Interlocked.Increment(ref requests);
        // 区域 "4" 保持寄存器、"3" 输入寄存器、"0" 线圈、"1" 离散输入；"110.5" 为寄存器 110 的第 5 位
        var device = NewDevice(type, (DataType.Int16, "4", "101"), (DataType.Int32, "4", "102"), (DataType.Bool, "4", "110.5"),
            (DataType.Bool, "4", "110.12"), (DataType.Bool, "4", "110.4"), (DataType.Float32, "4", "112"), (DataType.Int16, "4", "300"),
            (DataType.UInt16, "3", "5"), (DataType.Bool, "0", "1"), (DataType.Bool, "0", "3"), (DataType.Bool, "0", "200"), (DataType.Bool, "1", "2"),
            (DataType.Int64, "4", "400"), (DataType.Int16, "4", "401"));
        var tags = Tags(device);
        // Masked reads: (0x1234 & 0x00F0) shifted down gives 3, and (0x77881234 & 0xFF00) shifted
        // down gives 0x12, the first two expected values.
        tags[0].BitEnable = tags[1].BitEnable = true;
        tags[0].BitMask = 0x00F0;
        tags[1].BitMask = 0xFF00;
        dynamic net = device;
        net.IP = "127.0.0.1";
        net.Port = server.Port;
        RealDriverBase driver = type == DriverType.ModbusRtu_OverTcp ? new RealDriverModbusRtuOverTcpBatch() : new RealDriverModbusAsciiOverTcpBatch();
        var peer = Peer(new ModbusRtuOverTcp { AddressStartWithZero = false }, server.Port);
        try
        {
            Assert.True(driver.BulkInit(device));
            Assert.True(driver.Connect());
            Assert.True(driver.BulkReadDevice());
            // 两段保持寄存器（101..113 与 300..403，401 落在 400 的 Long 之内）、一段输入寄存器、两段线圈（1..3 与 200）、一段离散输入
            Assert.Equal(6, requests);
            // Coil 3 was never written so it reads false; the last value is whatever the server
            // holds at 401, inside the Long at 400.
            Assert.Equal(new object[] { (short)3, 0x12, true, true, false, 2.5f, (short)-7, (ushort)777, true, false, true, true, 1234567890123L, peer.ReadInt16("x=3;401").Content }, tags.Select(Content));
            Assert.All(tags, t => Assert.Equal(0, t.Value.ErrorCode));

            // 按位写：只改掩码内的位；线圈写
            Assert.True(driver.Write2Device(DataType.Int16, new OperateResult<short> { Content = 7 }, "4", "101", true, 0x00F0).IsSuccess);
            // Masked write: 7 goes into bits 4 to 7 of 0x1234, giving 0x1274 with the other bits
            // untouched.
            Assert.Equal((ushort)0x1274, peer.ReadUInt16("x=3;101").Content);
            Assert.True(driver.Write2Device(DataType.Int32, new OperateResult<int> { Content = 0x56 }, "4", "102", true, 0xFF00).IsSuccess);
            // Likewise 0x56 replaces the 0x12 byte of 0x77881234, giving 0x77885634.
            Assert.Equal(0x77885634, peer.ReadInt32("x=3;102").Content);
            Assert.True(driver.Write2Device(DataType.Bool, new OperateResult<bool> { Content = false }, "0", "1", false, 0).IsSuccess);
            Assert.False(peer.ReadBool("x=1;1").Content);

            peer.ConnectClose();
            server.ServerClose();
            // With the server closed the read fails and every tag gets error code -1.
            Assert.False(driver.BulkReadDevice());
            Assert.All(tags, t => Assert.Equal(-1, t.Value.ErrorCode));
        }
        finally { server.ServerClose(); if (driver.InnerDriverBase != null) driver.Close(); }
    }

    [Fact]
    public async Task GatewayServesTagValuesAndPassesMasterWritesToTheMonitor()
    {
        var server = (MyServerModbus)MyServerBase.FactoryProduct(ServerType.ModbusTcpServer, null, "ModbusTcpServer");
        // Port 0 lets the system choose; the master takes the real port from InnerServer.
        server.Port = 0;
        server.DataFormat = DataFormat.CDAB;
        var group = MyServerGroup.FactoryProduct(server, "D.C.Dev.G");
        server.ServerGroupList.TryAdd(group.Name, group);
        // Each value carries the area and address the master uses: holding registers 10 and 20,
        // coil 3.
        var values = new (string Area, string Addr, DataType Type, object Value)[] { ("4", "10", DataType.Int32, 123456), ("4", "20", DataType.Float32, 1.5f), ("0", "3", DataType.Bool, true) };
        foreach (var v in values)
        {
            var tag = MyTag.FactoryProduct(null, "T" + v.Addr, v.Type);
            tag.NewValue(v.Value);
            group.ServerTagList.TryAdd(tag.Name, new MyServerTag { Name = tag.Name, MyParent = group, myTag = tag, ServerAddrType = v.Area, ServerAddrValue = v.Addr });
        }
        var written4X = new TaskCompletionSource<(MonitorWriteAddress, byte[])>();
        var written0X = new TaskCompletionSource<(MonitorWriteAddress, bool)>();
        var real = new RealServerModbusTcp();
        // The first callback gets register writes as raw bytes, the second coil writes as a bool;
        // TrySetResult keeps only the first write of each kind.
        Assert.True(real.BulkInit(server, (m, b) => written4X.TrySetResult((m, b)), (m, b) => written0X.TrySetResult((m, b))));
        // 主站按从 1 编号的地址访问
        var master = Peer(new ModbusTcpNet { AddressStartWithZero = false }, real.InnerServer.Port);
        try
        {
            // Tag values are pushed into the server before the master reads them.
            foreach (var t in group.ServerTagList.Values)
                Assert.True(real.Write2Server(t.myTag.DataType, t.myTag.Value, t.ServerAddrType, t.ServerAddrValue).IsSuccess);
            Assert.Equal(123456, master.ReadInt32("10").Content);
            Assert.Equal(1.5f, master.ReadFloat("20").Content);
            Assert.True(master.ReadBool("3").Content);

            Assert.True(master.Write("10", 654321).IsSuccess);
            var (monitor, data) = await written4X.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Same(group.ServerTagList["T10"], monitor.myServerTag);
            // The raw bytes are decoded with the master's CDAB transform to get 654321 back.
            Assert.Equal(654321, master.ByteTransform.TransInt32(data, 0));
            Assert.True(master.Write("3", false).IsSuccess);
            var (coil, on) = await written0X.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Same(group.ServerTagList["T3"], coil.myServerTag);
            Assert.False(on);
        }
        finally { master.ConnectClose(); real.Close(); }
    }
}
