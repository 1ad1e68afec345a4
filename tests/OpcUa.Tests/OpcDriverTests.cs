using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using DeviceStandIn;
using HslCommunication;
using IxbeVex;
using Opc.Ua;
using RealDriver.OpcDaClient;
using RealDriver.OpcUaClient;

public class OpcDriverTests
{
    static void Set(Device dev, string address, byte[] data) => Assert.Equal("OK", dev.Handle($"W {address} {Convert.ToHexString(data)}"));

    // A started stand-in device holding an Int16 (type entry) and a Double (no type entry: the default).
    static Device Device(string a1, string a2, out int port)
    {
        var dev = new Device();
        // The returned TCP port is what the drivers connect to.
        port = dev.Start(0, 0).Tcp;
        // FF FB read as a big-endian Int16 is -5, the value ReadWriteStop expects.
        Set(dev, a1, new byte[] { 0xFF, 0xFB });
        Set(dev, a1 + ".type", Encoding.ASCII.GetBytes("Int16"));
        // GetBytes gives host byte order; reversing it gives most significant byte first on a
        // little-endian host, like the Int16 above, and reads back as 2.5.
        Set(dev, a2, BitConverter.GetBytes(2.5).Reverse().ToArray());
        return dev;
    }

    // Group G1 with tag T1 at a1 and T2 at a2, configured UInt16 unless given (OPC drivers take the type from the value read).
    static T Model<T>(DriverType type, string a1, string a2, DataType t1 = DataType.UInt16, DataType t2 = DataType.UInt16) where T : MyDevice
    {
        // A null parent is enough because the drivers here are given the device itself.
        var device = MyDevice.FactoryProduct(type, null, "D1");
        var group = MyGroup.FactoryProduct(device, "G1");
        foreach (var (name, addr, dataType) in new[] { ("T1", a1, t1), ("T2", a2, t2) })
        {
            var tag = MyTag.FactoryProduct(group, name, dataType);
            tag.AddrValue = addr;
            group.TagList[name] = tag;
        }
        device.GroupList["G1"] = group;
        return (T)device;
    }

    static MyTag Tag(MyDevice d, string name) => d.GroupList["G1"].TagList[name];

    // Connect, read both types, write T1 (item at device address a1), then a stopped device fails the read.
    static void ReadWriteStop(RealDriverBase driver, MyDevice device, Device dev, string item, string a1)
    {
        driver.BulkInit(device);
        Assert.True(driver.Connect());
        Assert.True(driver.BulkReadDevice());
        // After the read the tag's DataType has changed from the configured UInt16 to the type of
        // the value read.
        Assert.Equal((DataType.Int16, (short)-5), (Tag(device, "T1").DataType, ((OperateResult<short>)Tag(device, "T1").Value).Content));
        Assert.Equal((DataType.Double64, 2.5), (Tag(device, "T2").DataType, ((OperateResult<double>)Tag(device, "T2").Value).Content));
        Assert.True(driver.Write2Device(DataType.Int16, new OperateResult<short> { Content = 300 }, "", item, false, 0).IsSuccess);
        Assert.Equal("OK 012C", dev.Handle($"R {a1} 2"));
        dev.Stop();
        Assert.False(driver.BulkReadDevice());
        // After the failed read the tag carries error code -1.
        Assert.Equal(-1, Tag(device, "T1").Value.ErrorCode);
    }

    [Fact]
    public void OpcUaDriverReadsWritesAndFailsOnStoppedDevice()
    {
        var dev = Device("ns=2;s=Dev.T1", "ns=2;s=Dev.T2", out int port);
        var device = Model<MyDeviceOpcUaClient>(DriverType.OpcUaClient, "ns=2;s=Dev.T1", "ns=2;s=Dev.T2");
        device.Uri = $"opc.tcp://127.0.0.1:{port}";
        ReadWriteStop(new RealDriverOpcUaClient(), device, dev, "ns=2;s=Dev.T1", "ns=2;s=Dev.T1");
    }

    [Fact]
    public void OpcUaReconnectReadsEachTagOnceAndCloseDisconnects()
    {
        var dev = Device("ns=2;s=Dev.T1", "ns=2;s=Dev.T2", out int port);
        var device = Model<MyDeviceOpcUaClient>(DriverType.OpcUaClient, "ns=2;s=Dev.T1", "ns=2;s=Dev.T2");
        device.Uri = $"opc.tcp://127.0.0.1:{port}";
        var driver = new RealDriverOpcUaClient();
        driver.BulkInit(device);
        // Connecting twice must succeed both times, and after one read T1 counts exactly one in
        // GoodTimes.
        Assert.True(driver.Connect() && driver.Connect());
        Assert.True(driver.BulkReadDevice());
        Assert.Equal(1, Tag(device, "T1").GoodTimes);
        // After Close the driver cannot read until it connects again.
        Assert.True(driver.Close());
        Assert.False(driver.BulkReadDevice());
        dev.Stop();
    }

    [Fact]
    public void OpcUaConnectFailsWhenTheServerDoesNotAnswerInTime()
    {
        // A listener whose one-place accept queue is full leaves further connects unanswered.
        using var listener = new Socket(SocketType.Stream, ProtocolType.Tcp);
        listener.Bind(new IPEndPoint(IPAddress.Loopback, 0));
        // Backlog 0 and no Accept call, so the two fillers take up the queue.
        listener.Listen(0);
        int port = ((IPEndPoint)listener.LocalEndPoint!).Port;
        var fillers = Enumerable.Range(0, 2).Select(_ => new TcpClient()).ToList();
        fillers.ForEach(f => f.ConnectAsync("127.0.0.1", port));
        // Gives the filler connects time to land before the driver tries.
        Thread.Sleep(200);
        var device = Model<MyDeviceOpcUaClient>(DriverType.OpcUaClient, "ns=2;s=Dev.T1", "ns=2;s=Dev.T2");
        device.Uri = $"opc.tcp://127.0.0.1:{port}";
        var driver = new RealDriverOpcUaClient();
        driver.BulkInit(device);
        // Connect must return false rather than hang or throw.
        Assert.False(driver.Connect());
        fillers.ForEach(f => f.Dispose());
    }

    [Fact]
    public void OpcUaBrowseAndReadStaticsAnswerFromTheDevice()
    {
        var dev = Device("ns=2;s=Dev.T1", "ns=2;s=Dev.T2", out int port);
        string uri = $"opc.tcp://127.0.0.1:{port}";
        // Order sorts the ids so the check does not depend on browse order.
        Assert.Equal(new[] { "ns=2;s=Dev.T1", "ns=2;s=Dev.T2" }, RealDriverOpcUaClient.BrowserOpcUaItem(uri, null).Select(r => r.NodeId.ToString()).Order());
        var nodes = new[] { new NodeId("ns=2;s=Dev.T1"), new NodeId("ns=2;s=Dev.T2") };
        Assert.Equal(new object[] { (short)-5, 2.5 }, RealDriverOpcUaClient.ReadNodes(uri, nodes).Select(v => v.Value));
        // Five values per node: the node id, the name twice, the type name and the value.
        Assert.Equal(new object[] { "ns=2;s=Dev.T1", "T1", "T1", "Int16", (short)-5 }, RealDriverOpcUaClient.ReadOneNode5Attr(uri, nodes.Take(1).ToArray()).Select(v => v.Value));
        // Each call disconnects its own session at the end.
        Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections(), c => c.RemoteEndPoint.Port == port && c.State == TcpState.Established);
        dev.Stop();
    }

    [Fact]
    public void OpcDaDriverReadsWritesAndFailsOnStoppedDevice()
    {
        var dev = Device("Sim.Server.1/Dev.T1", "Sim.Server.1/Dev.T2", out int port);
        var device = Model<MyDeviceOpcDaClient>(DriverType.OpcDaClient, "Dev.T1", "Dev.T2");
        (device.Node, device.ProgID) = ($"127.0.0.1:{port}", "Sim.Server.1");
        ReadWriteStop(new RealDriverOpcDaClient(), device, dev, "Dev.T1", "Sim.Server.1/Dev.T1");
    }

    [Fact]
    public void OpcDaBrowseStaticsListTheDeviceServersAndItems()
    {
        var dev = Device("Sim.Server.1/Dev.T1", "Other.Server/Dev.T2", out int port);
        string node = $"127.0.0.1:{port}";
        Assert.Equal(new[] { "Other.Server", "Sim.Server.1" }, RealDriverOpcDaClient.BrowserOpcDaServer(node).Order());
        // Only Sim.Server.1's item is listed, with its type and value as text.
        var item = Assert.Single(RealDriverOpcDaClient.BrowseItem(node, "Sim.Server.1"));
        Assert.Equal(("Dev.T1", "Int16", "-5"), (item.Name, item.DataType, item.value));
        dev.Stop();
    }

    [Fact]
    public void DdeDriverReadsWritesAndFailsOnStoppedDevice()
    {
        var dev = new Device();
        Dde.DdeClient.Port = dev.Start(0, 0).Tcp;
        // DDE values are stored as UTF-8 text under App|Topic!Item.
        Set(dev, "Excel|Sheet1!R1C1", Encoding.UTF8.GetBytes("-5"));
        Set(dev, "Excel|Sheet1!R1C2", Encoding.UTF8.GetBytes("2.5"));
        var device = Model<MyDeviceDdeClient>(DriverType.DdeClient, "R1C1", "R1C2", DataType.Int16, DataType.Double64);
        (device.App, device.Topic) = ("Excel", "Sheet1");
        var driver = new RealDriverDdeClient.RealDriverDdeClient();
        driver.BulkInit(device);
        Assert.True(driver.Connect());
        Assert.True(driver.BulkReadDevice());
        Assert.Equal((short)-5, ((OperateResult<short>)Tag(device, "T1").Value).Content);
        Assert.Equal(2.5, ((OperateResult<double>)Tag(device, "T2").Value).Content);
        Assert.True(driver.Write2Device(DataType.Int16, new OperateResult<short> { Content = 300 }, "", "R1C1", false, 0).IsSuccess);
        // The written 300 is stored as its three-character text, so three bytes are read back.
        Assert.Equal("OK " + Convert.ToHexString(Encoding.UTF8.GetBytes("300")), dev.Handle("R Excel|Sheet1!R1C1 3"));
        dev.Stop();
        Assert.False(driver.BulkReadDevice());
        Assert.Equal(-1, Tag(device, "T1").Value.ErrorCode);
    }
}
