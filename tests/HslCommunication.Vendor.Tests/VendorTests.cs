using System.Diagnostics;
using HslCommunication.Core;
using HslCommunication.Core.Device;
using HslCommunication.Core.Pipe;
using HslCommunication.Profinet.AllenBradley;
using HslCommunication.Profinet.Delta;
using HslCommunication.Profinet.Melsec;
using HslCommunication.Profinet.Omron;

// 厂商类经替身设备写入再读回：TCP、UDP、伪终端串口各一
public class VendorTests
{
    static void WriteAndReadBack(DeviceCommunication plc)
    {
        Assert.True(plc.Write("D100", 123456789).IsSuccess);
        Assert.True(plc.Write("D110", -2.5).IsSuccess);
        Assert.True(plc.Write("D120", "AB").IsSuccess);
        Assert.True(plc.Write("M5", true).IsSuccess);
        Assert.Equal(123456789, plc.ReadInt32("D100").Content);
        Assert.Equal(-2.5, plc.ReadDouble("D110").Content);
        Assert.Equal("AB", plc.ReadString("D120", 1).Content);
        Assert.True(plc.ReadBool("M5").Content);
        Assert.False(plc.ReadBool("M6").Content);
    }

    [Fact]
    public void TcpClassReadsBackWhatItWrote()
    {
        var device = new DeviceStandIn.Device();
        var plc = new MelsecMcNet { CommunicationPipe = new PipeTcpNet("127.0.0.1", device.Start(0, 0).Tcp) };
        plc.ByteTransform.DataFormat = DataFormat.CDAB;
        try { Assert.True(plc.ConnectServer().IsSuccess); WriteAndReadBack(plc); }
        finally { plc.ConnectClose(); device.Stop(); }
    }

    [Fact]
    public void UdpClassReadsBackWhatItWrote()
    {
        var device = new DeviceStandIn.Device();
        var plc = new OmronFinsUdp { CommunicationPipe = new PipeUdpNet("127.0.0.1", device.Start(0, 0).Udp) { ReceiveTimeOut = 10000 } };
        try { WriteAndReadBack(plc); }
        finally { device.Stop(); }
    }

    [Fact]
    public void SerialClassReadsBackWhatItWroteOverPty()
    {
        var device = new DeviceStandIn.Device();
        int port = device.Start(0, 0).Tcp;
        var link = "/tmp/hslvendor-" + Guid.NewGuid().ToString("N")[..12] + "A";
        var socat = Process.Start("socat", $"pty,raw,echo=0,link={link} tcp:127.0.0.1:{port}");
        var pipe = new PipeSerialPort { ReceiveTimeOut = 10000 };
        pipe.SerialPortInni(link + "-9600-8-N-1");
        var plc = new DeltaSerial { CommunicationPipe = pipe, Station = 1, Series = DeltaSeries.Dvp, DataFormat = DataFormat.DCBA };
        try
        {
            for (int i = 0; i < 200 && !File.Exists(link); i++) Thread.Sleep(50);
            Assert.True(plc.Open().IsSuccess);
            WriteAndReadBack(plc);
        }
        finally { plc.Close(); socat.Kill(); socat.WaitForExit(); File.Delete(link); device.Stop(); }
    }

    [Fact]
    public void TagEnumeratorListsTheDeviceTagsAndFailsWithoutDevice()
    {
        var device = new DeviceStandIn.Device();
        int port = device.Start(0, 0).Tcp;
        var writer = new DeviceLineProtocol("127.0.0.1", port);
        writer.Write("Program:Main.Speed", (short)1);
        writer.Write("Motor", 2.0f);
        var plc = new AllenBradleyNet { CommunicationPipe = new PipeTcpNet("127.0.0.1", port), Slot = 0 };
        var tags = plc.TagEnumerator();
        Assert.True(tags.IsSuccess, tags.Message);
        Assert.Equal(new[] { "Motor", "Program:Main.Speed" }, tags.Content.Select(t => t.Name));
        writer.ConnectClose(); plc.ConnectClose(); device.Stop();
        Assert.False(plc.TagEnumerator().IsSuccess);
    }
}
