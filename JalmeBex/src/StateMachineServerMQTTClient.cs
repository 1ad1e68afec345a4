/*
 * Publishes tag values to an MQTT broker once per cycle, driven by a connection state machine.
 * task_work calls Init, which casts the server to MyMQTTClient, resolves the topic prefix and
 * builds the client. It then calls Run once every IntVal seconds until the token is cancelled. In
 * CONNECTING, each cycle RunWork rebuilds publishList through UpdateOutValue_Server and then sends
 * it with Publish. A failed publish leads to DISCONNECTING, then DISCONNECTED, and after more than
 * five seconds a fresh CONNECT. publishList is shared by those two calls, so the rebuild must run
 * before the send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using HslCommunication;
using HslCommunication.LogNet;
using IxbeVex;
using HslCommunication.MQTT;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace JalmeBex
{
    /// <summary>
    /// Drives one MQTT connection through the connection states; once every IntVal seconds it
    /// rebuilds one JSON message per server group and publishes them.
    /// </summary>
    public class StateMachineServerMQTTClient : StateMachineServerBase
    {
        /// <summary>
        /// Assigned in Init; supplies IP, port, credentials, the IntVal cycle length and the server
        /// groups.
        /// </summary>
        public MyMQTTClient m_serverParam;
        /// <summary>
        /// Resolved once in Init. Every topic is this prefix plus "/" plus a group name.
        /// </summary>
        private string TopicValuePrefix = "";
        /// <summary>
        /// Stays null until InitMQTTClient runs inside Init.
        /// </summary>
        public HslCommunication.MQTT.MqttClient realMqttClient = null;

        /// <summary>
        /// Holds one message per server group; it is cleared and refilled on every working cycle.
        /// </summary>
        List<PublishClass> publishList = new List<PublishClass>();

        /// <summary>
        /// Returns null if Init has not yet assigned m_serverParam.
        /// </summary>
        public MyServerBase GetSelf()
        {
            return m_serverParam;
        }

        public override MyBox GetBox()
        {
            return m_serverParam.GetBox();
        }


        /// <summary>
        /// On any exception it logs and returns false, and task_work then exits without entering
        /// its loop.
        /// </summary>
        public override bool Init(MyServerBase server, CancellationToken token)
        {
            try
            {
                // A server that is not a MyMQTTClient throws InvalidCastException here, which
                // makes Init return false.
                m_serverParam = (MyMQTTClient)server;
                // GetBox reads m_serverParam, so the cast above has to come first.
                TopicValuePrefix = MyTag.GetValueContent(m_serverParam.Topic, GetBox(), null);
                this.m_token = token;

                // 初始化mqtt client
                InitMQTTClient();
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs until the token is cancelled. Each pass makes one Run step and then pads the pass
        /// out to IntVal seconds.
        /// </summary>
        public override void task_work(CancellationToken token,
            StateMachineServerBase statemachine,
             MyServerBase server)
        {

            MyLogger.Warn("start gateway:  device " + server.Name);

            bool res = false;
            ///定义一个计时器
            Stopwatch sw = new Stopwatch();

            try
            {
                ///初始化，失败则退出
                res = statemachine.Init(server, token);
                if (!res)
                {
                    return;
                }

                // 初始 状态为 连接中
                statemachine.Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_CONNECT;
                //启动驱动任务
                statemachine.Enable = true;

                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        ///重置计时器0
                        sw.Reset();
                        sw.Start();


                        ///状态机运行
                        statemachine.Run();
                    }
                    catch (Exception ex)
                    {
                        MyLogger.Error(ex.Message);
                        if (ex.InnerException != null)
                            MyLogger.Error(ex.InnerException.ToString());
                        // This pause comes on top of the cycle sleep in finally, so a failing
                        // cycle waits one second longer.
                        Thread.Sleep(1000);
                    }
                    finally
                    {
                        // 执行周期为发布间隔 IntVal 秒
                        sw.Stop();
                        // The stopwatch stops just above, so elapsed time includes the catch's
                        // one-second pause but not this sleep. For example, IntVal 5 gives 5000
                        // ms; a 1200 ms Run then sleeps 3800 ms. With IntVal zero, ss is never
                        // positive and passes run back to back.
                        var maxMS = m_serverParam.IntVal * 1000;
                        var ss = maxMS - sw.ElapsedMilliseconds;
                        if (ss > 0)
                            Thread.Sleep((int)ss);
                        // With IntVal 5, this warns only when Run itself took more than 15000 ms.
                        if (sw.ElapsedMilliseconds > (maxMS * 3))
                        {
                            MyLogger.Warn($"{server.Name} cycle time too long : {sw.ElapsedMilliseconds} ms");
                        }
                    }
                }

                // Reached only after cancellation; a failed Init returns earlier without closing
                // anything.
                realMqttClient?.ConnectClose();

            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
            }
            finally
            {
                // 设置为返回，以便外部框架能够检查到服务已经停止，然后重启一个新的task.
                MyLogger.Warn("exit task driver:  device " + server.Name);
            }
        }


        /// <summary>
        /// Each call performs one step for the current m_status and sets Status for the next pass,
        /// so a full reconnect spans several cycles.
        /// </summary>
        public override bool Run()
        {

            long ts_diff = 0;
            bool rc = false;
            long ts_cur_cnt = System.DateTime.Now.Ticks;
            switch (m_status)
            {
                case ENUM_STATUS_CONN.ENUM_STATUS_CONN_CONNECT:
                    MyLogger.Info("ENUM_STATUS_CONN.CONNECT");
                    rc = Connect();
                    if (rc == true)
                    {
                        // Setting WORKING selects RunWork's publish branch on the next pass.
                        Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_CONNECTING;
                        Substatus = ENUM_SUBSTATUS_CONN.ENUM_SUBSTATUS_CONN_WORKING;
                    }
                    else
                    {
                        MyLogger.Error("Connect mqtt server failed");
                        Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTING;
                    }

                    break;
                case ENUM_STATUS_CONN.ENUM_STATUS_CONN_CONNECTING:
                    rc = RunWork();
                    if (rc == false)
                        Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTING;
                    // Clearing Enable forces a disconnect even after a successful publish.
                    if (Enable == false)
                        Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTING;
                    break;

                case ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTING:
                    DisConnect();
                    Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTED;
                    break;
                case ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTED:
                    MyLogger.Warn("ENUM_STATUS_CONN.DISCONNECTED");
                    if (Enable == true)
                    {
                        ts_cur_cnt = System.DateTime.Now.Ticks;
                        long ts_diff_ticks = ts_cur_cnt - m_lastStatusTicks;
                        // Ticks are 100 ns, so this division yields whole seconds despite the
                        // name. For example, 62,000,000 ticks gives 6.
                        long ts_diff_ms = ts_diff_ticks / 10 / 1000 / 1000;
                        MyLogger.Info($"{ts_diff_ms} s reconn");
                        // Integer division means at least six seconds must pass since
                        // m_lastStatusTicks. With a short IntVal, this state repeats over several
                        // passes.
                        if (ts_diff_ms > 5)
                            Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_CONNECT;

                    }
                    break;
                // RECONNECT goes through DISCONNECTED, so it waits the same delay before
                // connecting again.
                case ENUM_STATUS_CONN.ENUM_STATUS_CONN_RECONNECT:
                    MyLogger.Warn("ENUM_STATUS_CONN.RECONNECT");
                    Status = ENUM_STATUS_CONN.ENUM_STATUS_CONN_DISCONNECTED;
                    break;
                default:
                    MyLogger.Error("ENUM_STATUS_CONN.default");
                    break;
            }

            return false;
        }

        public override bool RunWork()
        {
            bool rc = false;
            switch (m_substatus)
            {
                case ENUM_SUBSTATUS_CONN.ENUM_SUBSTATUS_CONN_WORKING:
                    {
                        // This result is overwritten; only Publish decides rc. If the build
                        // throws, the list keeps the groups built before the exception, and those
                        // are still sent.
                        rc = UpdateOutValue_Server();
                        rc = Publish();
                        break;
                    }
                // Any other substatus returns false, which makes Run disconnect.
                default:
                    MyLogger.Error("ENUM_SUBSTATUS_CONN.default");
                    break;
            }

            return rc;
        }

        public override bool UpdateOutValue_Server()
        {
            try
            {
                // Clearing first keeps the previous cycle's messages from being sent again.
                publishList.Clear();

                foreach (MyServerGroup item in m_serverParam.ServerGroupList.Values)
                {
                    List<object> objList = new();

                    foreach (MyServerTag item1 in item.ServerTagList.Values)
                    {
                        // Disabled tags and tags without a linked myTag are skipped. A group left
                        // with none still publishes an empty payload array.
                        if (item1.Enable && item1.myTag != null)
                        {
                            MyTag t = item1.myTag;
                            var value = t.GetValueContentAsString();

                            var name = item1.Name;

                            // Each tag becomes {"name":...,"value":...}, with the value as text.
                            var o = new { name = name, value = value };
                            objList.Add(o);


                        }
                    }
                    // For example, prefix "plant" and group "line1" give "plant/line1". An empty
                    // prefix gives "/line1".
                    var topic = TopicValuePrefix + "/" + item.Name;
                    var objdata = new
                    {
                        topic = topic,
                        payload = objList,
                        updatetime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                    };
                    // The serialized body repeats the topic inside the payload, beside the tag
                    // array and timestamp.
                    var payload = JsonConvert.SerializeObject(objdata, Formatting.Indented);

                    publishList.Add(new PublishClass
                    {
                        topic = topic,
                        payload = payload,
                    });
                }
                return true;
            }
            catch (Exception ex)
            {
                MyLogger.Error(ex.Message);
                return false;
            }
        }


        private void InitMQTTClient()
        {
            // Trim throws on a null UserName or Passwrord; Init catches this and returns false.
            MqttConnectionOptions opt = new MqttConnectionOptions
            {
                IpAddress = m_serverParam.IP,
                Port = m_serverParam.Port,
                Credentials = new MqttCredential(m_serverParam.UserName.Trim(), m_serverParam.Passwrord.Trim())

            };
            realMqttClient = new HslCommunication.MQTT.MqttClient(opt);
            // Incoming messages are only logged; nothing here subscribes to a topic.
            realMqttClient.OnMqttMessageReceived += MqttClient_OnMqttMessageReceived;


        }

        /// <summary>
        /// Returns true whatever happens on close.
        /// </summary>
        private bool DisConnect()
        {
            realMqttClient.ConnectClose();
            return true;
        }

        private bool Connect()
        {
            // Called on each CONNECT pass, reusing the client built once in Init.
            OperateResult rc = realMqttClient.ConnectServer();
            if (!rc.IsSuccess)
            {
                MyLogger.Error($"Connect failed {m_serverParam.IP}:{m_serverParam.Port}");
                return false;
            }

            MyLogger.Warn($"Connect Success {m_serverParam.IP}:{m_serverParam.Port}");

            return true;
        }

        /// <summary>
        /// Sends messages in group order and stops at the first failure, so later groups wait for
        /// the next successful cycle. An exception also yields false.
        /// </summary>
        public bool Publish()
        {
            try
            {
                foreach (var item in publishList)
                {
                    MqttApplicationMessage msg = new MqttApplicationMessage();
                    msg.Topic = item.topic;
                    // The JSON text is sent as UTF-8 bytes.
                    msg.Payload = Encoding.UTF8.GetBytes(item.payload);
                    OperateResult rc = realMqttClient.PublishMessage(msg);
                    if (rc.IsSuccess)
                    {
                        MyLogger.Info("publish成功");
                        MyLogger.Debug(msg.Topic + ", " + item.payload);
                    }
                    else
                    {
                        MyLogger.Error("publish失败" + rc.Message);
                        return false;
                    }

                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Decodes the payload as UTF-8 for the log; it changes no state.
        /// </summary>
        private void MqttClient_OnMqttMessageReceived(HslCommunication.MQTT.MqttClient client, MqttApplicationMessage message)
        {
            var topic = message.Topic;
            var Payload = message.Payload;

            MyLogger.Info(DateTime.Now.ToString() + " Topic[" + topic + "] " + Encoding.UTF8.GetString(Payload));
        }

    }

    /// <summary>
    /// Pairs a topic with its finished JSON text, built by UpdateOutValue_Server and consumed by
    /// Publish.
    /// </summary>
    public class PublishClass
    {
        public string topic;
        public string payload;
    }

}
