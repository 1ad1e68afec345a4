using System.Diagnostics;
using DotNet.GsmModem;

// 每个测试一对 socat 伪终端：库在 A 端，替身短信猫在 B 端
public sealed class Rig : IDisposable
{
    public readonly ModemStandIn.Modem Modem = new ModemStandIn.Modem();
    private readonly Process _socat;
    private readonly Thread _thread;
    /// <summary>
    /// A random 12-character suffix keeps the links of different rigs apart; the two ends are this
    /// path with A and B appended.
    /// </summary>
    private readonly string _link = "/tmp/gsmtest-" + Guid.NewGuid().ToString("N").Substring(0, 12);
    private GsmModem _gsm;

    public Rig()
    {
        _socat = Process.Start("socat", $"pty,raw,echo=0,link={_link}A pty,raw,echo=0,link={_link}B");
        // Waits up to 200 × 50 ms, about 10 s, for socat to create both links; on timeout the loop
        // just ends, so a late socat shows up as a failed open.
        for (int i = 0; i < 200 && !(File.Exists(_link + "A") && File.Exists(_link + "B")); i++) Thread.Sleep(50);
        _thread = new Thread(() => Modem.Run(_link + "B")) { IsBackground = true };
        _thread.Start();
        for (int i = 0; i < 200 && !Modem.IsOpen; i++) Thread.Sleep(50);
    }

    public GsmModem Open(bool isAutoDelMsg = true)
    {
        // The third argument turns automatic deletion of read messages on or off; tests that
        // inspect Stored after reading pass false.
        _gsm = new GsmModem(_link + "A", 115200, isAutoDelMsg);
        _gsm.Open();
        return _gsm;
    }

    public void Dispose()
    {
        _gsm?.Close();
        Modem.Stop();
        _thread.Join(5000);
        _socat.Kill();
        _socat.WaitForExit();
        File.Delete(_link + "A");
        File.Delete(_link + "B");
    }
}

public class ModemTests
{
    [Fact]
    public void Open_identifies_modem_and_sim()
    {
        using Rig rig = new Rig();
        GsmModem gsm = rig.Open();
        Assert.Equal(("460001234567890", "861234567890123", "89860012345678901234"), (gsm.IMSI, gsm.IMEI, gsm.CCID));
        Assert.Equal("StandIn", gsm.GetMachineCode());
        Assert.True(gsm.GetActiveState());
    }

    [Fact]
    public void Reads_signal_quality()
    {
        using Rig rig = new Rig();
        rig.Open().GetSignalIntensity(out int rssi, out int ber);
        Assert.Equal((21, 99), (rssi, ber));
    }

    [Fact]
    public void Sends_sms_as_pdus_that_decode_back()
    {
        using Rig rig = new Rig();
        GsmModem gsm = rig.Open();
        gsm.SendMsg("+8613912345678", "Alarm: T>80");
        // No service centre is set before this line, so the first PDU carries an empty address;
        // reading the number back and setting it makes later PDUs carry it, which sent[2] checks.
        gsm.SetMsgCenterNo(gsm.GetMsgCenterNo());
        // Ten repeats of the phrase are too long for one message, so this send yields two PDUs,
        // three in total with the first.
        string longText = string.Concat(Enumerable.Repeat("1号锅炉温度过高，", 10));
        gsm.SendMsg("13912345678", longText);
        PDUEncoder pe = new PDUEncoder();
        List<MsgModel> sent = rig.Modem.Sent.Select(p => pe.PDUDecode("1", p, false)).ToList();
        Assert.Equal(3, sent.Count);
        Assert.Equal(("", "+8613912345678", "Alarm: T>80"), (sent[0].ServiceCenterAddress, sent[0].PhoneNumber, sent[0].MsgContent));
        Assert.Equal(("+8613800100500", "13912345678"), (sent[2].ServiceCenterAddress, sent[2].PhoneNumber));
        // Skipping the first PDU leaves the two parts, which must join into exactly one message
        // equal to the original text.
        Assert.Equal(longText, Assert.Single(gsm.AnalyzeAllLongMsg(sent.Skip(1).ToList())).MsgContent);
    }

    [Fact]
    public void Reads_lists_and_deletes_stored_messages()
    {
        using Rig rig = new Rig();
        rig.Modem.Stored[1] = (0, PduTests.KnownDeliver);
        rig.Modem.Stored[2] = (0, "07917283010010F504");   // 截断的 PDU
        GsmModem gsm = rig.Open(isAutoDelMsg: false);
        // With auto-delete off, reading index 1 leaves it stored; only the unreadable entry at 2
        // is removed, as the key check below shows.
        MsgModel m = gsm.ReadMsgByIndex(1);
        Assert.Equal(("27838890001", "hellohello"), (m.PhoneNumber, m.MsgContent));
        Assert.Null(gsm.ReadMsgByIndex(2));                   // 解不开的短信不论是否自动删除都删掉
        Assert.Equal(new[] { 1 }, rig.Modem.Stored.Keys);
        Assert.Equal("hellohello", Assert.Single(gsm.ReadAllMsgByPduMode(Convert.ToUInt32(GsmModemMsgType.SM_All))).MsgContent);
        Assert.Equal("hellohello", Assert.Single(gsm.ReadAllMsgByTextMode("REC READ")).MsgContent);
        Assert.Empty(gsm.ReadAllMsgByTextMode("REC UNREAD"));
        gsm.DeleteMsgByIndex(1);
        Assert.Empty(rig.Modem.Stored);
        // After deletion the index is empty and reading it throws instead of returning null.
        Assert.ThrowsAny<Exception>(() => gsm.ReadMsgByIndex(1));
    }

    [Fact]
    public void New_message_notices_arrive_also_after_a_failed_send()
    {
        using Rig rig = new Rig();
        GsmModem gsm = rig.Open();
        SemaphoreSlim notices = new SemaphoreSlim(0);
        // Each notice releases the semaphore once, so each Wait below consumes exactly one notice.
        gsm.MsgReceived += (sender, e, port) => notices.Release();
        rig.Modem.Deliver(PduTests.KnownDeliver);
        Assert.True(notices.Wait(20000));
        Assert.Equal("hellohello", gsm.ReadNewMsg().MsgContent);
        Assert.Empty(rig.Modem.Stored);
        rig.Modem.CmgsPrompt = false;                         // 不给 '>' 提示：16 秒后发送失败
        Assert.ThrowsAny<Exception>(() => gsm.SendMsg("13912345678", "x"));
        // Delivering again after the failed send checks that notices still reach the handler once
        // a send has timed out.
        rig.Modem.Deliver(PduTests.KnownDeliver);
        Assert.True(notices.Wait(20000));
        Assert.Equal("27838890001", gsm.ReadNewMsg().PhoneNumber);
    }

    [Theory]
    [InlineData("Boiler 1 over temperature")]
    [InlineData("1号锅炉温度过高")]
    public void Call_is_answered_and_the_text_spoken(string text)
    {
        using Rig rig = new Rig();
        rig.Open().Call("13912345678", text);
        Assert.Equal(text, Assert.Single(rig.Modem.Spoken));
    }
}
