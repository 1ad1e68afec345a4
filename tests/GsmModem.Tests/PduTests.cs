/*
 * Checks the GSM modem's PDU encoder and decoder against known SUBMIT and DELIVER hex strings,
 * round-trips one-part text in the 7-bit and UCS2 alphabets, and splits long text into parts that
 * GsmModem.AnalyzeAllLongMsg joins back into one message.
 */
using DotNet.GsmModem;

public class PduTests
{
    // 23.040 的示例：短信中心 +27381000015 发来 "hellohello"
    internal const string KnownDeliver = "07917283010010F5040BC87238880900F10000993092516195800AE8329BFD4697D9EC37";
    private static readonly PDUEncoder Pe = new PDUEncoder();

    [Fact]
    public void Encodes_known_7bit_submit_with_tpdu_length()
    {
        CodedMessage pdu = Assert.Single(Pe.PDUEncode("+46708251358", "hellohello"));
        Assert.Equal("0011000B916407281553F80000AA0AE8329BFD4697D9EC37", pdu.PduCode);
        // Length counts TPDU octets only: 48 hex characters are 24 octets, less the leading SMSC
        // length octet 00, which gives 23.
        Assert.Equal(23, pdu.Length);
    }

    [Fact]
    public void Decodes_known_deliver()
    {
        MsgModel m = Pe.PDUDecode("3", KnownDeliver, false);
        Assert.Equal(("+27381000015", "27838890001", "hellohello", (short)3, false), (m.ServiceCenterAddress, m.PhoneNumber, m.MsgContent, m.Index, m.IsLongMsg));
        Assert.Equal((3, 29, new TimeSpan(15, 16, 59)), (m.SendTime.Month, m.SendTime.Day, m.SendTime.TimeOfDay));
    }

    [Theory]
    [InlineData("Temp>80 [alarm] €5 {x}\\", "00", "")]
    [InlineData("1号锅炉温度过高", "08", "+8613800100500")]
    public void One_part_round_trips_in_the_right_alphabet(string text, string dcs, string sca)
    {
        CodedMessage pdu = Assert.Single(new PDUEncoder { ServiceCenterAddress = sca }.PDUEncode("13800138000", text));
        // The DCS octet is found by skipping the SMSC field, (n+1)*2 hex characters for an SMSC of
        // n octets (n is 0 for an empty sca), then 22 more: first octet, reference, address
        // length, address type, the 11-digit number packed into 6 octets (12 characters) and PID.
        Assert.Equal(dcs, pdu.PduCode.Substring((Convert.ToInt32(pdu.PduCode.Substring(0, 2), 16) + 1) * 2 + 22, 2));
        MsgModel m = Pe.PDUDecode("1", pdu.PduCode, false);
        Assert.Equal((sca, "13800138000", text), (m.ServiceCenterAddress, m.PhoneNumber, m.MsgContent));
    }

    [Theory]
    [InlineData("€", 200, 3)]     // 每个扩展字符两个7位字符，不能在段间拆开
    [InlineData("温度", 75, 3)]    // UCS2 每段 67 个字符
    public void Long_text_goes_in_parts_that_the_modem_combines(string unit, int repeat, int parts)
    {
        string text = string.Concat(Enumerable.Repeat(unit, repeat));
        List<CodedMessage> list = Pe.PDUEncode("+8613800138000", text);
        Assert.Equal(parts, list.Count);
        Assert.All(list, p => Assert.True(p.Length <= 155));   // 头 15 字节 + 用户数据最多 140 字节
        // Decoded with the flag true, each part's text is prefixed with its position, so after
        // Reverse the first entry is the last part, [3/3].
        List<MsgModel> msgs = list.Select((p, i) => Pe.PDUDecode((i + 1).ToString(), p.PduCode, true)).Reverse().ToList();
        Assert.All(msgs, m => Assert.Equal(parts, m.TotalMsgCount));
        Assert.Single(msgs.Select(m => m.LongMsgFlag).Distinct());
        Assert.StartsWith("[3/3]", msgs[0].MsgContent);
        // Decoded with false, the parts are handed over in reverse order, and AnalyzeAllLongMsg
        // must still rejoin them into exactly the original text.
        msgs = Pe.PDUEncode("+8613800138000", text).Select((p, i) => Pe.PDUDecode((i + 1).ToString(), p.PduCode, false)).Reverse().ToList();
        Assert.Equal(text, Assert.Single(new GsmModem("/dev/null", 115200).AnalyzeAllLongMsg(msgs)).MsgContent);
    }
}
