// stand-in for HslCommunication's MQTT, handed on to MQTTnet: a plain MQTT client (connect, publish, messages received).
using System.Buffers;
using MQTTnet;

namespace HslCommunication.MQTT
{
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
    }

    /// <summary>
    /// Only connecting, publishing and receiving messages are offered here. This stub has no
    /// subscribe call, unlike HslCommunication's MqttClient, which subscribes with
    /// SubscribeMessage.
    /// </summary>
    public class MqttClient
    {
        private readonly MqttConnectionOptions options;
        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();

        public MqttClient(MqttConnectionOptions options)
        {
            this.options = options;
            client.ApplicationMessageReceivedAsync += e =>
            {
                OnMqttMessageReceived?.Invoke(this, new MqttApplicationMessage { Topic = e.ApplicationMessage.Topic, Payload = e.ApplicationMessage.Payload.ToArray() });
                return Task.CompletedTask;
            };
        }

        public event Action<MqttClient, MqttApplicationMessage> OnMqttMessageReceived;

        public OperateResult ConnectServer() => options.Connect(client);

        public void ConnectClose()
        {
            try { client.DisconnectAsync().GetAwaiter().GetResult(); } catch (Exception) { }
        }

        public OperateResult PublishMessage(MqttApplicationMessage message)
        {
            try
            {
                var result = client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(message.Topic).WithPayload(message.Payload).Build()).GetAwaiter().GetResult();
                return result.IsSuccess ? OperateResult.Ok() : new OperateResult(result.ReasonCode.ToString());
            }
            catch (Exception ex)
            {
                return new OperateResult(ex.Message);
            }
        }
    }
}
