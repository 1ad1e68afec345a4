// stand-in for HslCommunication's MQTT, handed on to MQTTnet: calls MqttServer's remote API by MQTT 5 request/response.
using System.Collections.Concurrent;
using System.Text;
using MQTTnet;
using MQTTnet.Protocol;
using Newtonsoft.Json;

namespace HslCommunication.MQTT
{
    public class MqttSyncClient
    {
        private const int RpcTimeout = 30000;
        private readonly MqttConnectionOptions options;
        private readonly IMqttClient client = new MqttClientFactory().CreateMqttClient();
        private readonly string responseTopic = "MqttSyncClient/" + Guid.NewGuid().ToString("N");
        private readonly ConcurrentDictionary<string, TaskCompletionSource<MQTTnet.MqttApplicationMessage>> calls = new();

        public MqttSyncClient(MqttConnectionOptions options)
        {
            this.options = options;
            client.ApplicationMessageReceivedAsync += e =>
            {
                if (calls.TryGetValue(Encoding.UTF8.GetString(e.ApplicationMessage.CorrelationData ?? []), out var call)) call.TrySetResult(e.ApplicationMessage);
                return Task.CompletedTask;
            };
        }

        public OperateResult ConnectServer()
        {
            var connect = options.Connect(client);
            if (!connect.IsSuccess) return connect;
            try
            {
                client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder().WithTopicFilter(responseTopic, MqttQualityOfServiceLevel.AtLeastOnce).Build()).GetAwaiter().GetResult();
                return connect;
            }
            catch (Exception ex)
            {
                return new OperateResult(ex.Message);
            }
        }

        public void ConnectClose()
        {
            try { client.DisconnectAsync().GetAwaiter().GetResult(); } catch (Exception) { }
        }

        /// <summary>Publishes payload as JSON to topic and waits for the JSON answer; an "error" user property marks a failed call.</summary>
        public OperateResult<T> ReadRpc<T>(string topic, object payload)
        {
            if (!client.IsConnected)
            {
                var connect = ConnectServer();
                if (!connect.IsSuccess) return OperateResult.Fail<T>(connect);
            }
            string id = Guid.NewGuid().ToString("N");
            var call = calls[id] = new TaskCompletionSource<MQTTnet.MqttApplicationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            try
            {
                // Calls go out as standard MQTT 5 requests with a response topic and correlation
                // data. This differs from HslCommunication's MqttSyncClient, whose own request
                // mode works only with its MqttServer.
                client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(topic).WithPayload(JsonConvert.SerializeObject(payload)).WithResponseTopic(responseTopic)
                    .WithCorrelationData(Encoding.UTF8.GetBytes(id)).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build()).GetAwaiter().GetResult();
                if (!call.Task.Wait(RpcTimeout)) return new OperateResult<T>($"{topic}: no answer within {RpcTimeout} ms");
                var answer = call.Task.Result;
                var error = answer.UserProperties?.FirstOrDefault(p => p.Name == "error");
                if (error != null) return new OperateResult<T>(error.Value);
                return OperateResult.Ok(JsonConvert.DeserializeObject<T>(answer.ConvertPayloadToString()));
            }
            catch (Exception ex)
            {
                return new OperateResult<T>(ex.Message);
            }
            finally
            {
                calls.TryRemove(id, out _);
            }
        }
    }
}
