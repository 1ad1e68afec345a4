// stand-in for HslCommunication's MQTT, handed on to MQTTnet: a real broker that also serves [HslMqttApi] methods by MQTT 5 request/response.
using System.Net;
using System.Reflection;
using HslCommunication.Reflection;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace HslCommunication.MQTT
{
    public class MqttSession
    {
        internal MqttSession(EndPoint endPoint) => EndPoint = endPoint as IPEndPoint;

        public IPEndPoint EndPoint { get; }
    }

    public class MqttServer
    {
        private MQTTnet.Server.MqttServer server;
        private readonly Dictionary<string, MethodInfo> apis = new();
        private readonly HashSet<string> apiNames = new();

        /// <summary>Checks a connecting client (session, client id, user name, password); a non-zero answer refuses it.</summary>
        public event Func<MqttSession, string, string, string, int> ClientVerification;
        public event Action<MqttSession> OnClientConnected;
        public event Action<MqttSession> OnClientDisConnected;

        public void ServerStart(int port)
        {
            server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint().WithDefaultEndpointPort(port).Build());
            server.ValidatingConnectionAsync += e =>
            {
                int code = ClientVerification?.Invoke(new MqttSession(e.RemoteEndPoint), e.ClientId, e.UserName, e.Password) ?? 0;
                if (string.IsNullOrEmpty(e.ClientId)) e.AssignedClientIdentifier = Guid.NewGuid().ToString("N"); // MQTT 5 clients such as mosquitto_rr leave it to the server
                if (code != 0) e.ReasonCode = code == 4 ? MqttConnectReasonCode.BadUserNameOrPassword : MqttConnectReasonCode.NotAuthorized;
                return Task.CompletedTask;
            };
            server.ClientConnectedAsync += e => { OnClientConnected?.Invoke(new MqttSession(e.RemoteEndPoint)); return Task.CompletedTask; };
            server.ClientDisconnectedAsync += e => { OnClientDisConnected?.Invoke(new MqttSession(e.RemoteEndPoint)); return Task.CompletedTask; };
            server.InterceptingPublishAsync += e =>
            {
                var request = e.ApplicationMessage;
                int slash = request.Topic.IndexOf('/');
                if (request.ResponseTopic != null && slash > 0 && apiNames.Contains(request.Topic[..slash])) Task.Run(() => Answer(request));
                return Task.CompletedTask;
            };
            server.StartAsync().GetAwaiter().GetResult();
        }

        public void ServerClose()
        {
            server?.StopAsync(new MqttServerStopOptions()).GetAwaiter().GetResult();
            server?.Dispose();
            server = null;
        }

        /// <summary>Serves every public static [HslMqttApi] method of api as topic "&lt;type name&gt;/&lt;method&gt;"; generic methods are closed over object.</summary>
        public void RegisterMqttRpcApi(Type api)
        {
            apiNames.Add(api.Name);
            foreach (var method in api.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.IsDefined(typeof(HslMqttApiAttribute))))
            {
                apis[api.Name + "/" + method.Name] = method.IsGenericMethodDefinition ? method.MakeGenericMethod(method.GetGenericArguments().Select(_ => typeof(object)).ToArray()) : method;
            }
        }

        // Parameters come by name from the request's JSON object; the JSON result (or the error text with an "error" user property) goes to its response topic.
        private async Task Answer(MQTTnet.MqttApplicationMessage request)
        {
            var answer = new MqttApplicationMessageBuilder().WithTopic(request.ResponseTopic).WithCorrelationData(request.CorrelationData).WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce);
            try
            {
                if (!apis.TryGetValue(request.Topic, out var method)) throw new InvalidOperationException($"no api named {request.Topic}");
                string text = request.ConvertPayloadToString();
                var json = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
                object[] args = method.GetParameters().Select(p => json.GetValue(p.Name, StringComparison.OrdinalIgnoreCase)?.ToObject(p.ParameterType)
                    ?? (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null)).ToArray();
                answer.WithPayload(JsonConvert.SerializeObject(method.Invoke(null, args)));
            }
            catch (Exception ex)
            {
                string error = (ex as TargetInvocationException)?.InnerException?.Message ?? ex.Message;
                answer.WithPayload(error).WithUserProperty("error", error);
            }
            try
            {
                await server.InjectApplicationMessage(new InjectedMqttApplicationMessage(answer.Build()) { SenderClientId = nameof(MqttServer) });
            }
            catch (Exception)
            {
                // the server was closed meanwhile
            }
        }
    }
}
