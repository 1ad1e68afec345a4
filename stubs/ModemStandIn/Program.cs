// 替身：供试用与测试的 GSM 短信猫（stand-in GSM modem for tries and tests）的命令行入口
// 用法：ModemStandIn <串口> [收到的PDU追加到的文件] [待读短信PDU文件（每行一条 SMS-DELIVER）]
ModemStandIn.Modem modem = new ModemStandIn.Modem { SentFile = args.Length > 1 ? args[1] : null };
if (args.Length > 2)
    foreach (string pdu in File.ReadAllLines(args[2]).Where(l => l.Trim().Length > 0)) modem.Stored[modem.Stored.Count + 1] = (0, pdu.Trim());
modem.Run(args[0]);
