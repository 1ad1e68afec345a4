// stand-in for HslCommunication's MQTT, handed on to MQTTnet: connection settings and the shared connect step.
using MQTTnet;
using MQTTnet.Formatter;

namespace HslCommunication.MQTT
{
    public class MqttConnectionOptions
    {
        public string IpAddress { get; set; } = "127.0.0.1";
        public int Port { get; set; } = 1883;
        public MqttCredential Credentials { get; set; }
        public int ConnectTimeout { get; set; } = 10000;
        /// <summary>Kept for the callers; the stand-in connects without encryption.</summary>
        public bool UseRSAProvider { get; set; }

        internal OperateResult Connect(IMqttClient client)
        {
            try
            {
                // Every connect gets a new random client id. HslCommunication's
                // MqttConnectionOptions instead has a ClientId property that the caller sets.
                var builder = new MqttClientOptionsBuilder().WithTcpServer(IpAddress, Port).WithClientId(Guid.NewGuid().ToString("N"))
                    .WithProtocolVersion(MqttProtocolVersion.V500).WithTimeout(TimeSpan.FromMilliseconds(ConnectTimeout));
                if (Credentials != null) builder.WithCredentials(Credentials.UserName, Credentials.Password);
                var result = client.ConnectAsync(builder.Build()).GetAwaiter().GetResult();
                return result.ResultCode == MqttClientConnectResultCode.Success ? OperateResult.Ok() : new OperateResult(result.ResultCode.ToString());
            }
            catch (Exception ex)
            {
                return new OperateResult(ex.Message);
            }
        }
    }

    public class MqttCredential
    {
        public MqttCredential(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public string Password { get; }
    }
}
