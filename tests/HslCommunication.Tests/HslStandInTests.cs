using HslCommunication;
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.ModBus;

public class HslStandInTests
{
    [Theory]
    [InlineData(DataFormat.ABCD, "11223344", "1122334455667788")]
    [InlineData(DataFormat.BADC, "22114433", "2211443366558877")]
    [InlineData(DataFormat.CDAB, "33441122", "7788556633441122")]
    [InlineData(DataFormat.DCBA, "44332211", "8877665544332211")]
    public void ByteTransformOrdersValues(DataFormat format, string int32Hex, string int64Hex)
    {
        var t = new ByteTransform { DataFormat = format };
        Assert.Equal(int32Hex, Convert.ToHexString(t.TransByte(0x11223344)));
        Assert.Equal(0x11223344, t.TransInt32(Convert.FromHexString("00" + int32Hex), 1));
        Assert.Equal(int64Hex, Convert.ToHexString(t.TransByte(0x1122334455667788L)));
        Assert.Equal(0x1122334455667788UL, t.TransUInt64(Convert.FromHexString(int64Hex), 0));
        Assert.Equal(-1.5f, t.TransSingle(t.TransByte(-1.5f), 0));
    }

    static ModbusDeviceBase Master(string framing, int port, int timeout = 5000)
    {
        ModbusDeviceBase m = framing switch { "tcp" => new ModbusTcpNet(), "rtu" => new ModbusRtuOverTcp(), _ => new ModbusAsciiOverTcp() };
        m.CommunicationPipe = new PipeTcpNet("127.0.0.1", port) { ReceiveTimeOut = timeout };
        m.DataFormat = DataFormat.CDAB;
        Assert.True(m.ConnectServer().IsSuccess);
        return m;
    }

    static ModbusTcpServer Server(string framing, bool startWithZero = true)
    {
        var s = new ModbusTcpServer { UseModbusRtuOverTcp = framing != "tcp", DataFormat = DataFormat.CDAB, AddressStartWithZero = startWithZero };
        s.ServerStart(0);
        return s;
    }

    [Theory]
    [InlineData("tcp", false)]
    [InlineData("rtu", false)]
    [InlineData("ascii", false)]
    [InlineData("tcp", true)]
    [InlineData("ascii", true)]
    public void ModbusMasterReadsAndWritesAllAreas(string framing, bool onDevice)
    {
        var device = new DeviceStandIn.Device();
        var server = onDevice ? device.Modbus : Server(framing);
        server.DataFormat = DataFormat.CDAB;
        int port = onDevice ? device.Start(0, 0).Tcp : server.Port;
        server.Write("x=4;7", 123456789);
        server.Write("x=2;3", true);
        var m = Master(framing, port);
        try
        {
            Assert.True(m.Write("100", 2.5f).IsSuccess);
            Assert.True(m.Write("x=3;102", (short)-7).IsSuccess);
            Assert.True(m.Write("x=16;103", "AB").IsSuccess);
            Assert.Equal(2.5f, m.ReadFloat("100").Content);
            Assert.Equal(-7, m.ReadInt16("102").Content);
            Assert.Equal("AB", m.ReadString("103", 1).Content);
            Assert.Equal(123456789, m.ReadInt32("x=4;7").Content);
            Assert.True(m.Write("5", true).IsSuccess);
            Assert.True(m.Write("8", new[] { true, false, true }).IsSuccess);
            Assert.Equal(new[] { true, false, false, true, false, true }, m.ReadBool("5", 6).Content);
            Assert.True(m.ReadBool("x=2;3").Content);
            Assert.True(m.ReadBool("102.0").Content); // -7 = 0xFFF9: bit 0 set, bit 1 clear
            Assert.False(m.ReadBool("102.1").Content);
        }
        finally { m.ConnectClose(); server.ServerClose(); device.Stop(); }
    }

    [Theory]
    [InlineData("tcp", "s=3;x=3;10", false)]   // exception 0B from the TCP server
    [InlineData("rtu", "s=3;10", false)]       // no answer: timeout
    [InlineData("rtu", "s=2;10", true)]
    public void ModbusStationPrefixSelectsTheSlave(string framing, string address, bool ok)
    {
        var server = Server(framing);
        server.Station = 2;
        var m = Master(framing, server.Port, 800);
        try
        {
            var r = m.ReadInt16(address);
            Assert.Equal(ok, r.IsSuccess);
            if (!ok) Assert.False(string.IsNullOrEmpty(r.Message));
        }
        finally { m.ConnectClose(); server.ServerClose(); }
    }

    class Watch : ModbusMonitorAddressBase
    {
        public List<object> Values = new();
        public override void SetValue(bool value) => Values.Add(value);
        public override void SetValue(byte[] value) => Values.Add(Convert.ToHexString(value));
    }

    [Fact]
    public void ServerReportsMasterWritesAndHonoursEnableWrite()
    {
        var server = Server("tcp", startWithZero: false);
        Watch coil = new() { ServerAddress = 9 }, register = new() { ServerAddress = 20 };
        server.AddSubcription_0X(coil);
        server.AddSubcription_4X(register);
        var m = Master("tcp", server.Port);
        m.AddressStartWithZero = false;
        try
        {
            Assert.True(m.Write("10", true).IsSuccess);
            Assert.True(m.Write("x=3;20", 0x11223344).IsSuccess);  // offsets 19..20: CDAB puts 3344 first
            Assert.True(m.Write("21", (short)5).IsSuccess);
            Assert.Equal(new object[] { true }, coil.Values);
            Assert.Equal(new object[] { "1122", "0005" }, register.Values);
            server.EnableWrite = false;
            var refused = m.Write("21", (short)6);
            Assert.False(refused.IsSuccess);
            Assert.Equal(1, refused.ErrorCode);
            Assert.Equal(5, m.ReadInt16("21").Content);
        }
        finally { m.ConnectClose(); server.ServerClose(); }
    }

    [Fact]
    public void MappedAddressesIgnoreAddressStartWithZero()
    {
        var server = Server("tcp");
        var m = Master("tcp", server.Port);
        m.AddressStartWithZero = false;
        m.RegisteredAddressMapping(ModbusMappingAddress.WeCon_Lx5v);
        try
        {
            Assert.True(m.Write("D10", (short)42).IsSuccess);
            Assert.True(m.Write("M3", true).IsSuccess);
            m.RegisteredAddressMapping(null);
            Assert.Equal(42, m.ReadInt16("11").Content);
            Assert.True(m.ReadBool("4").Content);
            Assert.False(m.Write("mx0.0", true).IsSuccess);
        }
        finally { m.ConnectClose(); server.ServerClose(); }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LineProtocolRoundTripThroughTheDevice(bool udp)
    {
        var device = new DeviceStandIn.Device();
        var (tcp, udpPort) = device.Start(0, 0);
        var plc = new DeviceLineProtocol { CommunicationPipe = udp ? new PipeUdpNet("127.0.0.1", udpPort) : new PipeTcpNet("127.0.0.1", tcp) };
        plc.ByteTransform.DataFormat = DataFormat.DCBA;
        try
        {
            Assert.True(plc.Write("D100", 1234567890123L).IsSuccess);
            Assert.True(plc.Write("M1", true).IsSuccess);
            Assert.True(plc.Write("Tag.Name", "hello").IsSuccess);
            Assert.Equal(1234567890123L, plc.ReadInt64("D100").Content);
            Assert.Equal(1234567890123L & 0xFFFF, plc.ReadUInt16("D100").Content);
            Assert.Equal(0, plc.ReadInt32("D999").Content);
            Assert.True(plc.ReadBool("M1").Content);
            Assert.Equal("hello", plc.ReadString("Tag.Name", 4).Content);
            Assert.Equal(new[] { "D100" }, plc.Browse("D").Content);
            Assert.Equal("bad hex", plc.Command("W D1 zz").Message);
        }
        finally { plc.ConnectClose(); device.Stop(); }
    }

    [Fact]
    public void ClosedPortGivesFailedResult()
    {
        var server = Server("tcp");
        int port = server.Port;
        server.ServerClose();
        var m = new ModbusTcpNet { CommunicationPipe = new PipeTcpNet("127.0.0.1", port) { ConnectTimeOut = 2000 } };
        Assert.False(m.ConnectServer().IsSuccess);
        Assert.False(m.ReadInt16("0").IsSuccess);
    }
}
