/*
 * Builds and parses SMS PDUs as hex strings for a modem in PDU mode. PDUEncode picks GSM 7-bit
 * when every character is in the default or extension table, and UCS2 otherwise. Text too long for
 * one message is split into parts, each given a concatenation header. Each part becomes one
 * SMS-SUBMIT hex string inside a CodedMessage. PDUDecode walks a received PDU with a moving byte
 * offset through the service centre, address, coding scheme, timestamp and optional header, then
 * decodes the text into a MsgModel. The Semi helpers swap the nibbles of phone digits, and Gsm7
 * unpacks septets with the same alphabet tables the encoder uses.
 */
using System.Text;

namespace DotNet.GsmModem
{
    /// <summary>
    /// 短信PDU编解码（3GPP 23.040）：编码 SMS-SUBMIT，解码 SMS-DELIVER（也可解 SMS-SUBMIT）
    /// </summary>
    public class PDUEncoder
    {
        // GSM 7位默认字母表（下标即编码，0x1B 为扩展转义）及扩展表
        private const string Gsm = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\uFFFFÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        /// <summary>
        /// Ext and ExtCodes pair up by index: the character Ext[k] is sent as escape 27 followed by
        /// the code of ExtCodes[k], so it costs two septets.
        /// </summary>
        private const string Ext = "\f^{}\\[~]|€", ExtCodes = "\n\u0014()/<=>@e";
        /// <summary>
        /// Shared by all instances; each encode call takes the next value, cut to a byte, as the
        /// concatenation reference, so it repeats every 256 calls.
        /// </summary>
        private static int _ref;

        /// <summary>
        /// 短信中心号码，为空时用SIM卡内的（编码为00）
        /// </summary>
        public string ServiceCenterAddress { get; set; }

        /// <summary>
        /// 编码短信，每条（长短信每段）一个 CodedMessage
        /// </summary>
        public List<CodedMessage> PDUEncode(string phone, string text)
        {
            // An empty text also counts as GSM and yields one part with an empty body.
            bool gsm = text.All(c => Gsm.IndexOf(c) >= 0 || Ext.IndexOf(c) >= 0);
            int n = 0, max = gsm ? 160 : 70;
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            // 超过一条的长度时按每段 153 个7位字符（UCS2 为 67 个字符）拆分，扩展字符与代理对不拆开
            if ((gsm ? text.Sum(c => Ext.IndexOf(c) >= 0 ? 2 : 1) : text.Length) > max) max = gsm ? 153 : 67;
            for (int i = 0; i < text.Length; i++)
            {
                // Counts septets for GSM and UTF-16 units for UCS2; a high surrogate followed by
                // another char costs 2 and is appended with it, so the pair stays in one part.
                int cost = (gsm ? Ext.IndexOf(text[i]) >= 0 : char.IsHighSurrogate(text[i]) && i + 1 < text.Length) ? 2 : 1;
                if (n + cost > max) { parts.Add(part.ToString()); part.Clear(); n = 0; }
                part.Append(text, i, !gsm && cost == 2 ? 2 : 1);
                i += !gsm && cost == 2 ? 1 : 0;
                n += cost;
            }
            parts.Add(part.ToString());

            byte refNo = (byte)Interlocked.Increment(ref _ref);
            string sca = (ServiceCenterAddress ?? "").TrimStart('+');
            // The length byte counts the type octet plus the digit octets: 13 digits give
            // (13+1)/2+1 = 8, so the field is 08, then 91 or 81, then seven swapped octets.
            sca = sca.Length == 0 ? "00" : string.Format("{0:X2}{1}{2}", (sca.Length + 1) / 2 + 1, ServiceCenterAddress.StartsWith("+") ? "91" : "81", Semi(sca));
            string da = phone.TrimStart('+');
            List<CodedMessage> list = new List<CodedMessage>();
            for (int k = 0; k < parts.Count; k++)
            {
                // Concatenation header: length 5, element 00 of 3 bytes, reference, part count,
                // 1-based part number; a single part gets no header.
                byte[] udh = parts.Count > 1 ? new byte[] { 5, 0, 3, refNo, (byte)parts.Count, (byte)(k + 1) } : new byte[0];
                byte[] body;
                int udl;
                if (gsm)
                {
                    List<int> septets = new List<int>();
                    foreach (char c in parts[k])
                    {
                        if (Gsm.IndexOf(c) >= 0) septets.Add(Gsm.IndexOf(c));
                        else { septets.Add(27); septets.Add(ExtCodes[Ext.IndexOf(c)]); }
                    }
                    // A 6-byte header fills 48 bits, rounded up to 7 septets (49 bits), so one
                    // fill bit comes before the text.
                    int headSeptets = (udh.Length * 8 + 6) / 7;
                    // Bytes for the fill bits plus the text septets: with a header and 153
                    // septets, (49-48+1071+7)/8 = 134.
                    body = new byte[(headSeptets * 7 - udh.Length * 8 + septets.Count * 7 + 7) / 8];
                    for (int i = 0; i < septets.Count * 7; i++)
                    {
                        // Septet bits are packed least significant bit first, starting right after
                        // the fill bits.
                        int q = headSeptets * 7 - udh.Length * 8 + i;
                        if ((septets[i / 7] >> i % 7 & 1) != 0) body[q / 8] |= (byte)(1 << q % 8);
                    }
                    // For GSM the UDL counts septets including those the header takes up; the UCS2
                    // branch counts octets instead.
                    udl = headSeptets + septets.Count;
                }
                else
                {
                    body = Encoding.BigEndianUnicode.GetBytes(parts[k]);
                    udl = udh.Length + body.Length;
                }
                // 首字节 11（有效期为相对格式，有头时加 40），MR 00，PID 00，有效期 AA（4天）
                list.Add(new CodedMessage(string.Format("{0}{1}00{2:X2}{3}{4}00{5}AA{6:X2}{7}{8}", sca, udh.Length > 0 ? "51" : "11",
                    da.Length, phone.StartsWith("+") ? "91" : "81", Semi(da), gsm ? "00" : "08", udl, Convert.ToHexString(udh), Convert.ToHexString(body))));
            }
            return list;
        }

        /// <summary>
        /// 解码带有读取头的短信，PDU内没有短信中心号码时用 msgCenter
        /// </summary>
        public MsgModel PDUDecode(string index, string msgCenter, string header, string pdu, bool isAddPrefixOfMsgContent)
        {
            MsgModel msg = PDUDecode(index, pdu, isAddPrefixOfMsgContent);
            if (string.IsNullOrEmpty(msg.ServiceCenterAddress)) msg.ServiceCenterAddress = msgCenter;
            return msg;
        }

        /// <summary>
        /// 解码一条短信PDU；长短信的头为“总条数、当前序号、长短信标识”各两位十六进制
        /// </summary>
        public MsgModel PDUDecode(string index, string pdu, bool isAddPrefixOfMsgContent)
        {
            byte[] b = Convert.FromHexString(pdu.Trim());
            // p skips the SCA length byte and the SCA octets it counts.
            int p = b[0] + 1;
            // A length of 0 or 1 carries no number, so sca stays empty and the overload taking
            // msgCenter can fill it in.
            string sca = b[0] > 1 ? (b[1] == 0x91 ? "+" : "") + Semi(b, 2, b[0] - 1).TrimEnd('F') : "";
            int fo = b[p++];
            // Low two bits equal to 1 mark SMS-SUBMIT, which has a message reference byte to skip
            // and no timestamp, so its time stays the current local time.
            bool submit = (fo & 3) == 1;
            if (submit) p++;
            int len = b[p++], ton = b[p++];
            // The length is in digits; an alphanumeric type (0x50) holds 7-bit text of len*4/7
            // characters, e.g. 14 semi-octets give 8.
            string phone = (ton & 0x70) == 0x50 ? Gsm7(b, p, 0, len * 4 / 7) : ((ton & 0x70) == 0x10 ? "+" : "") + Semi(b, p, (len + 1) / 2).TrimEnd('F');
            // Skips the address octets and then the protocol identifier byte.
            p += (len + 1) / 2 + 1;
            int dcs = b[p++];
            string time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (submit)
            {
                // Validity period format comes from bits 3-4: 2 takes one byte, 0 takes none, any
                // other value takes 7 bytes.
                p += (fo >> 3 & 3) == 2 ? 1 : (fo >> 3 & 3) == 0 ? 0 : 7;
            }
            else
            {
                string t = Semi(b, p, 6);
                // Only six timestamp octets are read as digits and the year is taken as 20xx; the
                // seventh, time zone octet is stepped over.
                time = string.Format("20{0}-{1}-{2} {3}:{4}:{5}", t.Substring(0, 2), t.Substring(2, 2), t.Substring(4, 2), t.Substring(6, 2), t.Substring(8, 2), t.Substring(10, 2));
                p += 7;
            }
            // hl includes the header length byte itself, and is 0 when the 0x40 header flag is
            // clear.
            int udl = b[p++], hl = (fo & 0x40) != 0 ? b[p] + 1 : 0;
            // Used when no concatenation element is found: one part, part 1, reference 00.
            string head = "010100";
            // Walks the header elements; element 00 or 08 sets head to total, sequence and low
            // reference byte, e.g. 00 03 2A 02 01 gives 02012A.
            for (int i = p + 1; i < p + hl; i += b[i + 1] + 2)
            {
                int l = b[i + 1];
                if (b[i] == 0 || b[i] == 8) head = string.Format("{0:X2}{1:X2}{2:X2}", b[i + l], b[i + l + 1], b[i + l - 1]);
            }
            // Alphabet 0 is GSM 7-bit, 2 is UCS2 and any other value decodes as Latin1; coding
            // groups other than 00xx, 1110 and 1111 fall to 0.
            int alphabet = (dcs & 0xC0) == 0 ? dcs >> 2 & 3 : (dcs & 0xF0) == 0xF0 ? dcs >> 2 & 1 : (dcs & 0xF0) == 0xE0 ? 2 : 0;
            // For 7-bit text the header is skipped as whole septets: hl 6 gives 7 septets (49
            // bits), leaving udl minus 7 characters.
            string text = alphabet == 0 ? Gsm7(b, p, (hl * 8 + 6) / 7 * 7, udl - (hl * 8 + 6) / 7)
                : (alphabet == 2 ? Encoding.BigEndianUnicode : Encoding.Latin1).GetString(b, p + hl, udl - hl);
            return new MsgModel(head, sca, time, phone, text, index, isAddPrefixOfMsgContent, string.Empty);
        }

        // 号码等的半字节互换："13800" → "3108F0"
        private static string Semi(string digits)
        {
            StringBuilder sb = new StringBuilder();
            digits += digits.Length % 2 == 1 ? "F" : "";
            for (int i = 0; i < digits.Length; i += 2) sb.Append(digits[i + 1]).Append(digits[i]);
            return sb.ToString();
        }

        private static string Semi(byte[] b, int start, int octets)
        {
            StringBuilder sb = new StringBuilder();
            // Low nibble first, so byte 0x31 gives "13"; callers trim the F padding.
            for (int i = start; i < start + octets; i++) sb.AppendFormat("{0:X}{1:X}", b[i] & 15, b[i] >> 4);
            return sb.ToString();
        }

        // 从 start 字节起第 bit 位开始读 count 个7位字符
        private static string Gsm7(byte[] b, int start, int bit, int count)
        {
            StringBuilder sb = new StringBuilder();
            bool esc = false;
            for (int i = 0; i < count; i++)
            {
                int v = 0;
                for (int j = 0; j < 7; j++)
                {
                    int q = bit + i * 7 + j;
                    v |= (b[start + q / 8] >> q % 8 & 1) << j;
                }
                // An escape marks only the next septet; after an escape, a code not in ExtCodes, a
                // second 27 included, falls back to the default table.
                if (v == 27 && !esc) { esc = true; continue; }
                sb.Append(esc && ExtCodes.IndexOf((char)v) >= 0 ? Ext[ExtCodes.IndexOf((char)v)] : Gsm[v]);
                esc = false;
            }
            return sb.ToString();
        }
    }
}
