/*
 * Wraps an HSL MqttSyncClient used to call the RPC methods exposed by MyMqttServer, mainly
 * PostAlmMsg. Start records the host and port and then connects; each Connect closes any previous
 * client and opens a new one with fixed credentials, RSA enabled and a 2000 ms timeout.
 * IsConnected records the outcome of the last connect or RPC attempt, and PostAlmMsg reports
 * success only when the server replies "1".
 */
using System;
using System.Text;
using HslCommunication;
using HslCommunication.MQTT;
using IxbeVex;
using HslCommunication.Reflection;
using Newtonsoft.Json;

namespace JalmeBex
{
    public class MyMqttSyncClient
    {
        /// <summary>
        /// Null until the first Connect; PostAlmMsg refuses to send while it is null.
        /// </summary>
        private MqttSyncClient ?client;

        public string Host { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 18833;
        /// <summary>
        /// Set by Connect and by PostAlmMsg results. DisConnect and a Connect that throws leave it
        /// unchanged.
        /// </summary>
        public bool IsConnected { get; set; } = false;


        public void Start(string host, int port)
        {
            Host = host;
            Port = port;

            Connect();
        }

        public void Stop()
        {
            DisConnect();
        }

        public bool Connect()
        {
            try
            {
                // The old client is closed before it is replaced, so repeated Start calls, such as
                // the one made after SetBoxFile, do not leave earlier connections open.
                client?.ConnectClose();

                client = new MqttSyncClient(new MqttConnectionOptions() //默认连接是非加密,不需要指定认证参数
                {
                    IpAddress = Host, //连接的服务器的ip地址,默认为127.0.0.1
                    Port = Port, //连接的服务器的端口，默认为1883
                    Credentials = new MqttCredential("admin", "MQTT_PASSWORD_PLACEHOLDER"),//MQTT的账户信息，如果不需要传入null，无需使用
                    UseRSAProvider = true,//是否使用RSA加密连接，如果需要就得服务器和客户端都传入权限密钥对
                    ConnectTimeout = 2000,
                });

                // A failed ConnectServer still leaves the new client in the field, so a later
                // PostAlmMsg attempts the RPC and fails rather than hitting the null check.
                var connect = client.ConnectServer();

                if (connect.IsSuccess)
                {
                    MyLogger.Warn($"connect {Host}:{Port} success!");
                    IsConnected = true;
                    return true;
                }
                else
                {
                    IsConnected = false;
                    MyLogger.Error($"connect {Host}:{Port} failed!");
                    return false;
                }
            }
            catch (Exception e)
            {
                MyLogger.Error(" conn failed " + e.Message);
                return false;
            }

        }

        public bool DisConnect()
        {
            client?.ConnectClose();
            return true;
        }

        public bool PostAlmMsg(MyMsgMsg myMsg)
        {
            MyLogger.Debug("will PostAlmMsg: " + myMsg.ToJsonString(Formatting.Indented));

            if (client == null)
            {
                MyLogger.Error($"client == null");
                return false;
            }

            try
            {
                string sendString = JsonConvert.SerializeObject(myMsg);
                var buffer = Encoding.UTF8.GetBytes(sendString);
                // The anonymous object's property name jsonString must match the parameter name of
                // MyMqttServer.PostAlmMsg; renaming either side breaks the call.
                var result = client.ReadRpc<string>("MyMqttServer/PostAlmMsg", new { jsonString = sendString });

                if (result.IsSuccess)
                {
                    IsConnected = true;

                    // The server returns "1" after routing the message and "-1" when it rejects
                    // it; any reply other than "1" counts as failure.
                    if (result.Content == "1")
                    {
                        MyLogger.Warn($"PostAlmMsg success, MsgId:{myMsg.MsgId}");
                        return true;
                    }
                    else
                    {
                        MyLogger.Error($"PostAlmMsg failed, MsgId:{myMsg.MsgId} ,notify server reply : {result.Content}");
                        return false;
                    }
                }
                else
                {
                    MyLogger.Error($"PostAlmMsg ReadRpc failed ");
                    // A failed RPC only marks the client as disconnected; reconnecting is left to
                    // a later Start or Connect call.
                    IsConnected = false;
                    return false;
                }
            }
            catch (Exception ex)
            {
                MyLogger.Error($"PostAlmMsg {ex.Message} ");
                return false;
            }
        }
    }
}
