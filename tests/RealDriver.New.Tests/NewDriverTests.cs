/*
 * Seeds a DeviceStandIn.Device with four values, then points each driver at it over TCP or, for
 * serial drivers, over a socat pseudo-terminal bridged to its TCP port. Each test checks that bulk
 * reads see the seeded values and that writing 1234 to D10 lands in the device. For network
 * drivers it also checks that every tag reports ErrorCode -1 once the device stops. The AB browser
 * test checks the tag listing against the same seeded device, and that the listing is null once
 * the device stops.
 */
using System.Diagnostics;
using DeviceStandIn;
using HslCommunication;
using IxbeVex;
using RealDriver.PLC.AB;

// NewRealDriver 新增的驱动：经替身设备读多种类型的点、写一个点、设备停止后读失败
public class NewDriverTests
{
    // Bool M1, Int16 D0, Int32 D2 (equal words: any word order reads the same), String D6.
    static MyTag[] Tags(MyDevice device)
    {
        // The group is registered on the device, so the driver finds the tags through
        // device.GroupList.
        var group = MyGroup.FactoryProduct(device, "G1");
        device.GroupList["G1"] = group;
        // Each address is also the tag name. The order Bool, Int16, Int32, String is the one
        // AssertReadAndWrite indexes by position.
        return new[] { ("M1", DataType.Bool), ("D0", DataType.Int16), ("D2", DataType.Int32), ("D6", DataType.String) }.Select(t =>
        {
            var tag = MyTag.FactoryProduct(group, t.Item1, t.Item2);
            tag.AddrValue = t.Item1;
            return group.TagList[t.Item1] = tag;
        }).ToArray();
    }

    static Device Seeded(out int port)
    {
        var dev = new Device();
        // Start(0, 0) returns the chosen ports; only the TCP one is used here.
        port = dev.Start(0, 0).Tcp;
        // Each "W addr hex" command must return "OK". FF38 is -200 as an Int16, and 00070007 has
        // equal halves, so it reads as 0x70007 in either word order. The D6 bytes are expected to
        // read back as "OK".
        foreach (var w in new[] { "W M1 01", "W D0 FF38", "W D2 00070007", "W D6 4F4B" }) Assert.Equal("OK", dev.Handle(w));
        return dev;
    }

    static void AssertReadAndWrite(MyTag[] tags, RealDriverBase driver, Device dev)
    {
        // The casts assume each Value is an OperateResult of the type matching the tag's DataType.
        Assert.Equal((true, (short)-200, 0x70007, "OK"), (((OperateResult<bool>)tags[0].Value).Content, ((OperateResult<short>)tags[1].Value).Content,
            ((OperateResult<int>)tags[2].Value).Content, ((OperateResult<string>)tags[3].Value).Content));
        Assert.All(tags, t => Assert.Equal(0, t.Value.ErrorCode));
        // 1234 is 0x04D2, so reading 2 bytes from D10 must return "OK 04D2", high byte first.
        Assert.True(driver.Write2Device(DataType.Int16, new OperateResult<short> { Content = 1234 }, "", "D10", false, 0).IsSuccess);
        Assert.Equal("OK 04D2", dev.Handle("R D10 2"));
    }

    [Theory]
    [InlineData(typeof(RealDriver.PLCSiemens.RealDriverPLCSiemensS7NetBatch), DriverType.PLC_Siemens_S7NET)]
    [InlineData(typeof(RealDriverPLCSiemensS7Net200), DriverType.PLC_Siemens_S7NET200)]
    [InlineData(typeof(RealDriverPLCSiemensS7Net200Smart), DriverType.PLC_Siemens_S7NET200Smart)]
    [InlineData(typeof(RealDriverPLCAB), DriverType.PLC_AB_CIP)]
    [InlineData(typeof(RealDriver.PLC.GE.RealDriverPLCGESRTP), DriverType.PLC_GE_SRTP)]
    [InlineData(typeof(RealDriver.Beckhoff.RealDriverPLCBeckhoffAds), DriverType.PLC_Beckhoff_Ads)]
    [InlineData(typeof(RealDriver.Toyota.RealDriverPLCToyotaToyoPuc), DriverType.PLC_Toyota_ToyoPuc)]
    [InlineData(typeof(RealDriver.Fuji.RealDriverPLCFujiSPHNet), DriverType.PLC_Fuji_SPH_NET)]
    [InlineData(typeof(RealDriver.Fuji.RealDriverPLCFujiSPBSerialOverTcp), DriverType.PLC_Fuji_SPB_Serial_OverTcp)]
    [InlineData(typeof(RealDriver.Fatek.RealDriverPLCFatekSerialOverTcp), DriverType.PLC_Fatek_Serial_OverTcp)]
    [InlineData(typeof(RealDriver.Keyence.RealDriverPLCKyenceMC3EBinaryTcp), DriverType.PLC_Keyence_MC3E_Binary_Tcp)]
    [InlineData(typeof(RealDriver.Melsec.RealDriverPLCMelsecMCAsciiTcp), DriverType.PLC_Melsec_MC_Ascii_Tcp)]
    public void DeviceDriverReadsWritesAndFailsOnStoppedDevice(Type driverType, DriverType type)
    {
        var dev = Seeded(out int port);
        // dynamic lets IP and Port be set on whatever concrete class the factory returns for this
        // type.
        dynamic device = MyDevice.FactoryProduct(type, null, "D1");
        device.IP = "127.0.0.1";
        device.Port = port;
        MyTag[] tags = Tags(device);
        var driver = (RealDriverBase)Activator.CreateInstance(driverType);
        try
        {
            Assert.True(driver.BulkInit((MyDevice)device));
            Assert.True(driver.Connect());
            Assert.True(driver.BulkReadDevice());
            AssertReadAndWrite(tags, driver, dev);
            // Once the device stops, BulkReadDevice must return false and mark every tag with
            // ErrorCode -1.
            dev.Stop();
            Assert.False(driver.BulkReadDevice());
            Assert.All(tags, t => Assert.Equal(-1, t.Value.ErrorCode));
        }
        finally { driver.Close(); dev.Stop(); }
    }

    [Theory]
    [InlineData(typeof(RealDriver.Fuji.RealDriverPLCFujiSPBSerial), DriverType.PLC_Fuji_SPB_Serial)]
    [InlineData(typeof(RealDriver.Fatek.RealDriverPLCFatekSerial), DriverType.PLC_Fatek_Serial)]
    [InlineData(typeof(RealDriver.XinJE.RealDriverPLCXinJESerial), DriverType.PLC_XinJE_Serial)]
    public void SerialChannelDriverReadsAndWritesOverPty(Type driverType, DriverType type)
    {
        var dev = Seeded(out int port);
        var link = "/tmp/newdriver-" + Guid.NewGuid().ToString("N")[..12];
        // socat bridges a pty at link to the device's TCP port, so bytes the serial driver writes
        // to the pty reach the device.
        var socat = Process.Start("socat", $"pty,raw,echo=0,link={link} tcp:127.0.0.1:{port}");
        // The Com string is the pty path followed by 9600 baud, 8 data bits, no parity and 1 stop
        // bit.
        var channel = new MyChannelCom { Name = "COM", Com = link + "-9600-8-N-1", DeviceList = new() };
        var device = channel.DeviceList["D1"] = MyDevice.FactoryProduct(type, channel, "D1");
        var tags = Tags(device);
        var driver = (RealDriverBase)Activator.CreateInstance(driverType);
        try
        {
            // Waits up to 10 s for socat's symlink before the driver opens it.
            for (int i = 0; i < 200 && !File.Exists(link); i++) Thread.Sleep(50);
            // Serial drivers are set up from the channel and read through BulkReadChannel, not per
            // device.
            Assert.True(driver.BulkInit(channel));
            Assert.True(driver.Connect());
            Assert.True(driver.BulkReadChannel());
            AssertReadAndWrite(tags, driver, dev);
        }
        finally { driver.Close(); socat.Kill(); socat.WaitForExit(); File.Delete(link); dev.Stop(); }
    }

    [Fact]
    public void AbBrowserItemListsTheDeviceTags()
    {
        var dev = Seeded(out int port);
        // Assert.Equal compares sequences in order, so the names must come back sorted as D0, D2,
        // D6, M1. Once the device stops, the result must be null.
        Assert.Equal(new[] { "D0", "D2", "D6", "M1" }, RealDriverPLCAB.BrowserItem("127.0.0.1", port).Select(i => i.Name));
        dev.Stop();
        Assert.Null(RealDriverPLCAB.BrowserItem("127.0.0.1", port));
    }
}
