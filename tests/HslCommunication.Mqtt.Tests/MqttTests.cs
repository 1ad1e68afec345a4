using System.Net;
using System.Net.Sockets;
using System.Text;
using HslCommunication.MQTT;
using HslCommunication.Reflection;
using MQTTnet;

namespace HslCommunication.Mqtt.Tests
{
    public enum Color { Red, Green, Blue }

    // 测试用的远程接口，名字与程序的 MyMqttServer 相同，主题前缀也就相同
    public class MyMqttServer
    {
        [HslMqttApi]
        public static List<string> Paint(List<string> names, Color color) => names.Select(n => n + "=" + color).ToList();

        [HslMqttApi]
        public static string Kind<T>(string name, int count) => $"{typeof(T).Name}:{name}:{count}";

        [HslMqttApi]
        public static string Fail(string reason) => throw new InvalidOperationException(reason);

        public static string NotAnApi() => "never";
    }

    public class MqttTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static MqttServer StartServer(int port, List<string> seen = null)
        {
            var server = new MqttServer();
            server.ClientVerification += (session, clientId, userName, password) =>
            {
                seen?.Add(session.EndPoint.Address + " " + userName);
                return userName == "admin" && password == "secret" ? 0 : 4;
            };
            server.ServerStart(port);
            server.RegisterMqttRpcApi(typeof(MyMqttServer));
            return server;
        }

        private static MqttConnectionOptions Options(int port, string password = "secret") =>
            new MqttConnectionOptions { IpAddress = "127.0.0.1", Port = port, Credentials = new MqttCredential("admin", password), ConnectTimeout = 10000 };

        [Fact]
        public void ReadRpcCallsRegisteredMethodsByParameterName()
        {
            int port = FreePort();
            var server = StartServer(port);
            var client = new MqttSyncClient(Options(port));
            try
            {
                var painted = client.ReadRpc<List<string>>("MyMqttServer/Paint", new { color = Color.Blue, names = new[] { "a", "b" } });
                Assert.True(painted.IsSuccess, painted.Message);
                Assert.Equal(new[] { "a=Blue", "b=Blue" }, painted.Content);
                var kind = client.ReadRpc<string>("MyMqttServer/Kind", new { count = 3, name = "x" });
                Assert.True(kind.IsSuccess, kind.Message);
                Assert.Equal("Object:x:3", kind.Content);
            }
            finally
            {
                client.ConnectClose();
                server.ServerClose();
            }
        }

        [Theory]
        [InlineData("wrong", "MyMqttServer/Paint", "BadUserNameOrPassword")]
        [InlineData("secret", "MyMqttServer/NotAnApi", "MyMqttServer/NotAnApi")]
        [InlineData("secret", "MyMqttServer/Fail", "broken")]
        public void ReadRpcFailsOnRefusedLoginUnknownMethodOrThrowingMethod(string password, string topic, string message)
        {
            int port = FreePort();
            var seen = new List<string>();
            var server = StartServer(port, seen);
            var client = new MqttSyncClient(Options(port, password));
            try
            {
                var result = client.ReadRpc<string>(topic, new { reason = "broken", color = "Red" });
                Assert.False(result.IsSuccess);
                Assert.Contains(message, result.Message);
                Assert.Equal("127.0.0.1 admin", Assert.Single(seen));
            }
            finally
            {
                client.ConnectClose();
                server.ServerClose();
            }
        }

        [Fact]
        public async Task MqttClientPublishReachesAnotherSubscriber()
        {
            int port = FreePort();
            var server = StartServer(port);
            var publisher = new HslCommunication.MQTT.MqttClient(Options(port));
            using var subscriber = new MqttClientFactory().CreateMqttClient();
            var received = new TaskCompletionSource<MQTTnet.MqttApplicationMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
            subscriber.ApplicationMessageReceivedAsync += e => { received.TrySetResult(e.ApplicationMessage); return Task.CompletedTask; };
            try
            {
                await subscriber.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", port).WithCredentials("admin", "secret").Build());
                await subscriber.SubscribeAsync("box1/#");
                Assert.True(publisher.ConnectServer().IsSuccess);
                Assert.True(publisher.PublishMessage(new HslCommunication.MQTT.MqttApplicationMessage { Topic = "box1/group1", Payload = Encoding.UTF8.GetBytes("{\"v\":1}") }).IsSuccess);
                var message = await received.Task.WaitAsync(TimeSpan.FromSeconds(30));
                Assert.Equal("box1/group1", message.Topic);
                Assert.Equal("{\"v\":1}", message.ConvertPayloadToString());
            }
            finally
            {
                publisher.ConnectClose();
                server.ServerClose();
            }
        }
    }
}
