/*
 * For one driver per vendor family, builds the model from driver down to tags and seeds eight
 * typed values in a DeviceStandIn.Device in the byte order the device model requests. It reads
 * them back through the driver over TCP, over UDP when the DriverType name ends in "Udp", or
 * through a socat pty when the channel is serial. It then writes -7 to D10 and checks what the
 * reads report after the device stops.
 */
using System.Diagnostics;
using HslCommunication;
using HslCommunication.Core;
using IxbeVex;

// 各厂商驱动（每族一个）经模型设备读写替身设备：网口驱动直连 TCP（UDP 驱动走 UDP），串口驱动经 socat 伪终端
public class VendorDriverTests
{
    /// <summary>
    /// Each expected value has the exact runtime type the tag's Content yields, such as short for
    /// Int16, because the comparison is between boxed objects.
    /// </summary>
    static readonly (string Addr, DataType Type, object Value)[] Tags =
    {
        ("M1", DataType.Bool, true), ("D0", DataType.Int16, (short)-12), ("D10", DataType.Int32, 123456789),
        ("D20", DataType.Float32, 2.5f), ("D30", DataType.Double64, -1.25), ("D40", DataType.String, "AB"),
        ("D50", DataType.Byte, (byte)5), ("D60", DataType.SByte, (sbyte)-3),
    };

    /// <summary>
    /// Values are encoded with the same ByteTransform the device settings imply. bool takes one
    /// byte, and byte or sbyte are widened to Int16 so they fill a whole register word.
    /// </summary>
    static byte[] Bytes(ByteTransform t, object v) => v switch
    {
        bool b => new[] { (byte)(b ? 1 : 0) }, short s => t.TransByte(s), int i => t.TransByte(i),
        float f => t.TransByte(f), double d => t.TransByte(d), byte or sbyte => t.TransByte(Convert.ToInt16(v)), _ => t.TransByte((string)v),
    };

    /// <summary>Sets a device setting the device class has; false when it has none.</summary>
    static bool Set(object o, string name, object value)
    {
        // Reflection sets the property only when the device class has it; the return value tells
        // the caller whether it did.
        var p = o.GetType().GetProperty(name);
        p?.SetValue(o, value);
        return p != null;
    }

    [Theory]
    [InlineData(typeof(RealDriver.Yokogawa.RealDriverPLCYokogawaLinkTcp), DriverType.PLC_Yokogawa_Link_Tcp)]
    [InlineData(typeof(RealDriver.XinJE.RealDriverPLCXinJENet), DriverType.PLC_XinJE_Net)]
    [InlineData(typeof(RealDriver.Yaskawa.RealDriverPLCYaskawaMemobusTcp), DriverType.PLC_Yaskawa_Memobus_Tcp)]
    [InlineData(typeof(RealDriver.PLCOmron.RealDriverPLCOmronFinsUdp), DriverType.PLC_Omron_FinsUdp)]
    [InlineData(typeof(RealDriver.Melsec.RealDriverPLCMelsecA3CSerialOverTcp), DriverType.PLC_Melsec_A3C_Serial_OverTcp)]
    [InlineData(typeof(RealDriver.Keyence.RealDriverPLCKeyenceNanoAsciiSerial), DriverType.PLC_Keyence_Nano_Ascii_Serial)]
    [InlineData(typeof(RealDriver.Vigor.RealDriverPLCVigorSerial), DriverType.PLC_Vigor_Serial)]
    [InlineData(typeof(RealDriver.PLCOmron.RealDrivePLCOmronHostLink), DriverType.PLC_Omron_HostLink_Serial)]
    [InlineData(typeof(RealDriver.Panasonic.RealDriverPLCPanasonicMewtocolSerial), DriverType.PLC_Panasonic_Mewtocol_Serial)]
    [InlineData(typeof(RealDriver.Delta.RealDriverPLCDeltaSerial), DriverType.PLC_Delta_Serial)]
    [InlineData(typeof(RealDriver.Inovance.RealDriverPLCInovanceSerial), DriverType.PLC_Inovance_Serial)]
    public void DriverReadsWritesAndFailsWhenDeviceStops(Type driverClass, DriverType type)
    {
        // 模型按 MyBox 加载的方式搭建：驱动 → 通道 → 设备 → 组 → 标签
        var myDriver = MyDriver.FactoryProduct(null, "drv");
        // DriverType is set before the channel is created; the serial check later looks only at
        // which channel class the factory returned.
        myDriver.DriverType = type;
        var channel = MyChannel.FactoryProduct(myDriver, "ch");
        var device = MyDevice.FactoryProduct(type, channel, "dev");
        channel.DeviceList.TryAdd(device.Name, device);
        var group = MyGroup.FactoryProduct(device, "g");
        device.GroupList.TryAdd(group.Name, group);
        foreach (var t in Tags)
        {
            var tag = MyTag.FactoryProduct(group, t.Addr, t.Type);
            tag.AddrValue = t.Addr;
            group.TagList.TryAdd(tag.Name, tag);
        }
        // 设备有的字节序、字符串颠倒设置须交给驱动：替身里的数据按这些设置存放
        var format = new ByteTransform
        {
            DataFormat = Set(device, "DataFormat", DataFormat.CDAB) ? DataFormat.CDAB : DataFormat.ABCD,
            IsStringReverseByteWord = Set(device, "IsStringReverse", true),
        };
        // format mirrors what Set just applied: CDAB when the device has DataFormat, ABCD
        // otherwise, and string byte reversal only when it has IsStringReverse.
        var plc = new DeviceStandIn.Device();
        var (tcp, udp) = plc.Start(0, 0);
        // UDP drivers, for example PLC_Omron_FinsUdp, get the UDP port; all others use TCP,
        // directly or through socat.
        int port = type.ToString().EndsWith("Udp") ? udp : tcp;
        // The Handle results are not checked here; the read assertions below catch a bad seed.
        foreach (var t in Tags) plc.Handle($"W {t.Addr} {Convert.ToHexString(Bytes(format, t.Value))}");

        var driver = (RealDriverBase)Activator.CreateInstance(driverClass);
        bool serial = channel is MyChannelCom;
        // The link name is built even for network drivers; File.Delete in finally does not throw
        // for a path that does not exist.
        string link = "/tmp/rdtest-" + Guid.NewGuid().ToString("N")[..12];
        Process socat = null;
        try
        {
            if (serial)
            {
                socat = Process.Start("socat", $"pty,raw,echo=0,link={link} tcp:127.0.0.1:{port}");
                // Waits up to 10 s for the pty symlink before the channel path is set.
                for (int i = 0; i < 200 && !File.Exists(link); i++) Thread.Sleep(50);
                ((MyChannelCom)channel).Com = link + "-9600-8-N-1";
                driver.BulkInit(channel);
            }
            else
            {
                Set(device, "IP", "127.0.0.1");
                Set(device, "Port", port);
                driver.BulkInit(device);
            }
            // Serial drivers read the whole channel and network drivers the single device; the
            // same delegate is reused after the stop.
            Func<bool> read = serial ? driver.BulkReadChannel : driver.BulkReadDevice;
            Assert.True(driver.Connect());
            Assert.True(read());
            foreach (var t in Tags)
            {
                var value = group.TagList[t.Addr].Value;
                Assert.Equal(0, value.ErrorCode);
                // Casting the dynamic Content to object makes Assert.Equal compare by Equals, so
                // (short)-12 matches only an Int16 Content.
                Assert.Equal(t.Value, (object)((dynamic)value).Content);
            }

            // 写入走状态机的调用形式
            var d10 = group.TagList["D10"];
            // The arguments come from the tag's own metadata, as the state machine passes them.
            var write = driver.Write2Device(d10.DataType, new OperateResult<int> { Content = -7 }, d10.AddrType, d10.AddrValue, d10.BitEnable, d10.BitMask);
            Assert.True(write.IsSuccess, write.Message);
            // Four bytes of D10 must equal -7 encoded in the same format used for seeding.
            Assert.Equal("OK " + Convert.ToHexString(format.TransByte(-7)), plc.Handle("R D10 4"));

            // 设备停止：每个标签 ErrorCode -1；单设备读返回 false，通道读照旧返回 true
            plc.Stop();
            // Stopping the device closes socat's TCP side, which ends socat; this waits up to 10 s
            // for it to exit before the next read.
            socat?.WaitForExit(10000);
            // After the stop, a channel read still returns true and a device read returns false.
            Assert.Equal(serial, read());
            Assert.All(group.TagList.Values, t => Assert.Equal(-1, t.Value.ErrorCode));
        }
        finally
        {
            driver.Close();
            plc.Stop();
            // socat is killed only if it is still running.
            if (socat != null && !socat.HasExited) socat.Kill();
            socat?.WaitForExit();
            File.Delete(link);
        }
    }
}
