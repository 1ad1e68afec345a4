/*
 * Exercises the alarm notifiers. Each notifier's state machine takes queued messages, sends them
 * to a receiver kept by the Env fixture (an SMTP server, a modem rig, a web server or a speech
 * file) and stores every attempt in history, queried through HistoryEF. Machine picks the state
 * machine per NotifyType, Send runs its task until the last message has the expected number of
 * history rows, and Got gathers what the receiver recorded. Unique alarm names keep each test's
 * history rows apart. The fixture, the working directory and the notifiers' statics are shared, so
 * the tests stay in one class.
 */
using DotNet.GsmModem;
using HslCommunication.ModBus;
using IxbeVex;
using JalmeBex;

namespace JalmeBex.Notify.Tests;

// The working directory, the notifiers' static Instance and Program's statics are shared: one class, run in order.
public class NotifyTests(Env env) : IClassFixture<Env>
{
    /// <summary>
    /// The alarm text every message carries; the end-to-end test expects the box to produce this
    /// same text for T1 at 85.
    /// </summary>
    const string Text = "T1 high 85";

    // StateMachineDataBase as a collector has it: the box is the one the tag belongs to.
    class Collector(MyBox box) : StateMachineDataBase
    {
        /// <summary>
        /// Only GetBox is overridden, so PostMessage runs against the given box.
        /// </summary>
        public override MyBox GetBox() => box;
    }

    // As MyDataSrc.Start: one state machine per enabled notifier, by its NotifyType.
    static StateMachineNotifyBase Machine(NotifyType type) => type switch
    {
        NotifyType.Modem => new StateMachineNotifyModem(),
        NotifyType.Email => new StateMachineNotifyEmail(),
        NotifyType.Wechat => new StateMachineNotifyWeChat(),
        NotifyType.WeCom => new StateMachineNotifyWeCom(),
        NotifyType.SP => new StateMachineNotifySP(),
        NotifyType.Bot => new StateMachineNotifyBot(),
        _ => new StateMachineNotifySpeech(),
    };

    /// <summary>
    /// SMS and CALL share the Modem notifier; every other method's notifier has the method's name,
    /// for example WeChat.
    /// </summary>
    static string NotifierOf(SendMethod m) => m switch { SendMethod.SMS or SendMethod.CALL => "Modem", _ => m.ToString() };

    static MyMsgMsg Msg(SendMethod method, string dst, string content, string alarm = null, bool notSend = false, int minutes = 0)
    {
        // A Guid makes the alarm name unique unless one is passed in, so a repeat can share it on
        // purpose.
        var msg = new MyMsgMsg
        {
            AlmFullName = alarm ?? "box1`T" + Guid.NewGuid().ToString("N"), DstUserName = "ops", SendMethod = method, Dst = dst, Content = content,
            AlmTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Src = "box1", SendStatus = SendStatus.NotSend, NotSendEnable = notSend, NotSendIntVal = minutes,
        };
        // MsgId is derived only after the other fields are set.
        msg.MsgId = msg.CreatMsgId();
        return msg;
    }

    /// <summary>
    /// The alarm name, with its backticks turned into dots, goes in the message id filter. Nulls
    /// and zero status and method filter nothing, as the QueryHistory test's all-null case shows.
    /// </summary>
    static List<MyMsgMsg> History(MyMsgMsg msg) =>
        HistoryEF.QueryHistory("box1", null, null, null, null, null, null, msg.AlmFullName.Replace("`", "."), 0, 0);

    static async Task<List<MyMsgMsg>> Rows(MyMsgMsg msg, int count)
    {
        // Polls up to 600 times at 100 ms, about a minute, then returns whatever is stored.
        for (int i = 0; i < 600 && History(msg).Count < count; i++) await Task.Delay(100);
        return History(msg);
    }

    // Runs the notifier's task as MyDataSrc.Start does, with msgs already queued, until the last one has count rows.
    static async Task<List<MyMsgMsg>> Send(MyNotify notify, int count, params MyMsgMsg[] msgs)
    {
        StateMachineNotifyBase sm = Machine(notify.NotifyType);
        // Messages are queued before the task starts, so they are already waiting when its loop
        // begins.
        foreach (var m in msgs) sm.Enqueue(m);
        using var cts = new CancellationTokenSource();
        // dynamic calls task_work on the concrete machine with the token and the notifier.
        var task = Task.Factory.StartNew(() => { ((dynamic)sm).task_work(cts.Token, notify); }, TaskCreationOptions.LongRunning);
        try
        {
            return await Rows(msgs[^1], count);
        }
        finally
        {
            // Cancelling ends the loop; a task still running after 60 seconds fails the test.
            cts.Cancel();
            await task.WaitAsync(TimeSpan.FromSeconds(60));
        }
    }

    string Got(SendMethod method, ModemRig modem) => method switch
    {
        SendMethod.Email => string.Join("\n", env.Smtp.Got),
        SendMethod.SMS => string.Join("\n", modem.Modem.Sent.Select(p => new PDUEncoder().PDUDecode("1", p, false)).Select(m => m.PhoneNumber + " " + m.MsgContent)),
        SendMethod.CALL => string.Join("\n", modem.Modem.Spoken),
        SendMethod.Speech => File.ReadAllText(env.Spoken),
        _ => string.Join("\n", env.Web.Got),
    };

    [Theory]
    [InlineData(SendMethod.Email, "ops@example.com", "TLS", "AUTH box@example.com pw1", "MAIL FROM:<box@example.com>", "RCPT TO:<ops@example.com>", "Subject: Alarm from box1", Text)]
    [InlineData(SendMethod.SMS, "13800138000", "13800138000 " + Text)]
    [InlineData(SendMethod.CALL, "13800138000", Text)]
    [InlineData(SendMethod.WeChat, "oid-1", "GET /wx/token/app/sec", "/wx/send?access_token=tok2", "\"touser\":\"oid-1\"", "\"first\":{\"value\":\"" + Text)]
    [InlineData(SendMethod.WeCom, "wc-1", "\"touser\":\"wc-1\"", "\"agentid\":7", "\"content\":\"" + Text)]
    [InlineData(SendMethod.SP, "13800138000", "PhoneNumbers=13800138000", "SignName=box1", "TemplateCode=SMS_1", "TemplateParam={\"name\":\"T1\"}")]
    [InlineData(SendMethod.Bot, "hook", "POST /hook {\"msg_type\":\"text\",\"content\":{\"text\":\"" + Text)]
    [InlineData(SendMethod.Speech, "", Text)]
    public async Task Notifier_sends_a_queued_message_to_its_stand_in_and_stores_the_row(SendMethod method, string dst, params string[] expected)
    {
        // Only SMS and CALL need a modem; the other cases give the Com port as none.
        using var modem = method is SendMethod.SMS or SendMethod.CALL ? new ModemRig() : null;
        MyBox box = env.LoadBox(com: modem?.Port ?? "none");
        // For Bot the destination is the web server's URL plus the path, so hook becomes a URL on
        // that server.
        var msg = Msg(method, method == SendMethod.Bot ? env.Web.Url + dst : dst, Text);
        // One successful send stores exactly one row.
        var row = Assert.Single(await Send(box.myNotifyList.NotifyList[NotifierOf(method)], 1, msg));
        Assert.Equal((msg.MsgId, SendStatus.SEND_SUCCESS, method, msg.Dst, "box1", Text), (row.MsgId, row.SendStatus, row.SendMethod, row.Dst, row.Src, row.Content));
        string got = Got(method, modem);
        // Each expected fragment must appear in what the receiver recorded.
        Assert.All(expected, e => Assert.Contains(e, got));
    }

    [Theory]
    [InlineData(SendMethod.Email, "nobody@example.com", Text)]
    [InlineData(SendMethod.WeChat, "fail", Text)]
    [InlineData(SendMethod.WeCom, "fail", Text)]
    [InlineData(SendMethod.WeChat, "badtoken", Text)]
    [InlineData(SendMethod.WeCom, "badtoken", Text)]
    [InlineData(SendMethod.SP, "fail", Text)]
    [InlineData(SendMethod.Bot, "fail", Text)]
    [InlineData(SendMethod.Speech, "", null)]
    public async Task A_failed_send_is_retried_ReTryTimes_times_and_every_attempt_is_stored(SendMethod method, string dst, string content)
    {
        // retry: 1 allows one retry after the first failure.
        MyBox box = env.LoadBox(retry: 1);
        var msg = Msg(method, method == SendMethod.Bot ? env.Web.Url + dst : dst, content);
        // Two rows are awaited: the first attempt and the retry.
        await Send(box.myNotifyList.NotifyList[NotifierOf(method)], 2, msg);
        var rows = History(msg);
        // The retry's row id is the original id with -Retry1 appended; sorting makes the storage
        // order irrelevant.
        Assert.Equal(new[] { msg.MsgId, msg.MsgId + "-Retry1" }, rows.Select(r => r.MsgId).Order());
        // Both attempts are stored as failed.
        Assert.All(rows, r => Assert.Equal(SendStatus.SEND_FAILED, r.SendStatus));
    }

    [Theory]
    [InlineData(SendMethod.WeChat, "oid-1", typeof(StateMachineNotifyWeChat))]
    [InlineData(SendMethod.WeCom, "wc-1", typeof(StateMachineNotifyWeCom))]
    [InlineData(SendMethod.SMS, "13800138000", typeof(StateMachineNotifyModem))]
    [InlineData(SendMethod.CALL, "13800138000", typeof(StateMachineNotifyModem))]
    [InlineData(SendMethod.Speech, null, typeof(StateMachineNotifySpeech))]
    [InlineData(SendMethod.Bot, "hook", typeof(StateMachineNotifyBot))]
    [InlineData(SendMethod.Email, "ops@example.com", typeof(StateMachineNotifyEmail))]
    [InlineData(SendMethod.SP, "13800138000", typeof(StateMachineNotifySP))]
    public void PostMessage_takes_the_users_address_and_PostAlmMsg_queues_it_at_its_notifier(SendMethod method, string dst, Type machine)
    {
        MyBox box = env.LoadBox();
        // A machine for every NotifyType exists before the post, so each notifier has somewhere to
        // queue.
        var machines = Enum.GetValues<NotifyType>().Select(Machine).ToList();
        // The item names user ops and the high alarm of T1, found by its full name without the
        // box.
        var item = new ToPostItem { sendMethod = method, myUser = box.myAllUserGroup.UserList["ops"], content = Text, alarmitem = MyTag.GetOneTagByFullNameWithoutBox(box, "D1.C1.Dev1.G1.T1").AlarmH, AlmMsgType = AlmMsgType.Alm };
        Assert.True(new Collector(box).PostMessage(item)); // through MyMqttSyncClient and the remote API
        // Exactly one machine's queue must be non-empty, and it must be the type expected for the
        // method.
        var queued = Assert.Single(machines, m => !m.ppQueue.IsEmpty);
        Assert.IsType(machine, queued);
        var msg = Assert.Single(queued.ppQueue);
        // Dst is taken from the user's address for the method, and the message waits with
        // SEND_WAITING.
        Assert.Equal((method, method == SendMethod.Bot ? env.Web.Url + dst : dst, Text, "ops", "box1", SendStatus.SEND_WAITING), (msg.SendMethod, msg.Dst, msg.Content, msg.DstUserName, msg.Src, msg.SendStatus));
    }

    /// <summary>
    /// Worked cases: suppression on with 10 minutes lets only the first of two same-alarm messages
    /// out (1 row). With 0 minutes, or with suppression off, both are sent (2 rows).
    /// </summary>
    [Theory]
    [InlineData(true, 10, 1)]
    [InlineData(true, 0, 2)]
    [InlineData(false, 10, 2)]
    public async Task A_repeat_to_the_same_user_within_NotSendIntVal_minutes_is_suppressed(bool notSend, int minutes, int sent)
    {
        MyBox box = env.LoadBox();
        string hook = env.Web.Url + "hook";
        var first = Msg(SendMethod.Bot, hook, Text, null, notSend, minutes);
        var repeat = Msg(SendMethod.Bot, hook, Text, first.AlmFullName, notSend, minutes);
        // The third, unrelated message is the one awaited, so the first two have been handled by
        // the time it has its row.
        await Send(box.myNotifyList.NotifyList["Bot"], 1, first, repeat, Msg(SendMethod.Bot, hook, Text));
        Assert.Equal(sent, History(first).Count);
        // The web server also counts the third message, hence one more request than rows.
        Assert.Equal(sent + 1, env.Web.Got.Count);
    }

    [Fact]
    public void The_daily_clear_empties_the_days_list_and_forgets_pairs_older_than_a_day()
    {
        MyBox box = env.LoadBox();
        var sm = Machine(NotifyType.Bot);
        sm.myNotify = box.myNotifyList.NotifyList["Bot"];
        var recent = Msg(SendMethod.Bot, "hook", Text);
        var old = Msg(SendMethod.Bot, "hook", Text);
        recent.SendTime = DateTime.Now.AddHours(-1).ToString("yyyy-MM-dd HH:mm:ss");
        old.SendTime = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss");
        // Each success is listed for the day and remembered as a user-alarm pair.
        sm.SetSendSuccess(recent);
        sm.SetSendSuccess(old);
        Assert.Equal(2, sm.myNotify.MsgList.Count);
        // LastDay set to yesterday's day of the month makes the day look changed to
        // ClearForNewDay.
        sm.LastDay = DateTime.Now.AddDays(-1).Day;
        sm.ClearForNewDay();
        Assert.Empty(sm.myNotify.MsgList);
        // Only the pair sent an hour ago survives; the one from two days ago is dropped.
        Assert.Equal(sm.GetUserAlarmPair(recent.AlmFullName, "ops"), Assert.Single(sm.SendedMsgMsgList.Keys));
    }

    [Theory]
    [InlineData(null, null, null, null, 0, 0, null, null, "qc qb qa")]
    [InlineData("qb", null, null, null, 0, 0, null, null, "qb")]
    [InlineData(null, "stop", null, null, 0, 0, null, null, "qc qa")]
    [InlineData(null, null, "13", null, 0, 0, null, null, "qc qb")]
    [InlineData(null, null, null, "ops", 0, 0, null, null, "qc qa")]
    [InlineData(null, null, null, null, (int)SendStatus.SEND_FAILED, 0, null, null, "qb")]
    [InlineData(null, null, null, null, 0, (int)SendMethod.SMS, null, null, "qc qb")]
    [InlineData(null, null, null, null, 0, 0, "2024-01-01 12:00:00", "2024-01-03 00:00:00", "qb")]
    public void QueryHistory_finds_messages_by_each_field_newest_first(string msgid, string content, string dst, string user, int status, int method, string start, string stop, string expected)
    {
        // A unique Src keeps rows from other runs out of the results.
        string src = "box" + Guid.NewGuid().ToString("N");
        // Rows qa, qb and qc are sent on days 1, 2 and 3, so newest first lists qc qb qa.
        foreach (var (id, text, to, name, st, m, day) in new[] {
            ("qa", "pump stop", "a@example.com", "ops", SendStatus.SEND_SUCCESS, SendMethod.Email, 1),
            ("qb", "pump start", "13900000000", "li", SendStatus.SEND_FAILED, SendMethod.SMS, 2),
            ("qc", "fan stop", "13800000000", "ops", SendStatus.SEND_SUCCESS, SendMethod.SMS, 3) })
            HistoryEF.InsertHisory(new MyMsgMsg { MsgId = id, Content = text, Src = src, Dst = to, DstUserName = name, SendStatus = st, SendMethod = m, SendTime = $"2024-01-0{day} 08:00:00" });
        // Worked filters: content stop matches qa and qc, dst 13 matches qb and qc, and user ops
        // matches qa and qc. The window from midday of day 1 to the start of day 3 keeps only qb.
        var rows = HistoryEF.QueryHistory("box1", start, stop, content, src, dst, user, msgid, (SendStatus)status, (SendMethod)method);
        Assert.Equal(expected, string.Join(" ", rows.Select(r => r.MsgId)));
    }

    [Fact]
    public async Task A_tag_over_its_limit_ends_as_mail_at_the_smtp_stand_in_and_in_history()
    {
        var plc = new ModbusTcpServer();
        plc.ServerStart(0);
        // T1 starts at 10; it is raised to 85 once both tasks run.
        plc.Write("100", (short)10);
        MyBox box = env.LoadBox(plcPort: plc.Port);
        var device = box.DriverList["D1"].ChannelList["C1"].DeviceList["Dev1"];
        // As MyDataSrc.Start: the e-mail notifier's task and the device's collector task (an internal class).
        var email = new StateMachineNotifyEmail();
        // StateMachineDataDevice is internal, so it is found by name and created through
        // reflection.
        Type type = typeof(StateMachineDataBase).Assembly.GetType("JalmeBex.StateMachineDataDevice");
        object collector = Activator.CreateInstance(type, true);
        // Stored on the device as MyDataSrc.Start does.
        device.stateMachine = collector;
        using var cts = new CancellationTokenSource();
        var tasks = new[]
        {
            Task.Factory.StartNew(() => email.task_work(cts.Token, box.myNotifyList.NotifyList["Email"]), TaskCreationOptions.LongRunning),
            Task.Factory.StartNew(() => type.GetMethod("task_work").Invoke(collector, [cts.Token, collector, device]), TaskCreationOptions.LongRunning),
        };
        try
        {
            // Raising T1 to 85 after both tasks are running lets the collector see the change
            // while it runs.
            plc.Write("100", (short)85);
            List<MyMsgMsg> rows = [];
            for (int i = 0; i < 600 && rows.Count == 0; i++, await Task.Delay(100))
                rows = HistoryEF.QueryHistory("box1", null, null, null, null, null, null, "T1_H.Alm", 0, 0);
            var row = Assert.Single(rows);
            Assert.Equal(("ops@example.com", Text, SendStatus.SEND_SUCCESS, SendMethod.Email), (row.Dst, row.Content, row.SendStatus, row.SendMethod));
            // Exactly one mail must arrive, addressed to the ops user and carrying the alarm text.
            string mail = Assert.Single(env.Smtp.Got);
            Assert.Contains("RCPT TO:<ops@example.com>", mail);
            Assert.Contains(Text, mail);
        }
        finally
        {
            // The tasks are cancelled and awaited before the device closes.
            cts.Cancel();
            await Task.WhenAll(tasks).WaitAsync(TimeSpan.FromSeconds(60));
            plc.ServerClose();
        }
    }
}
