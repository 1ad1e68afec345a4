// stand-in for HslCommunication's MQTT, handed on to MQTTnet: marks a method MqttServer.RegisterMqttRpcApi serves.
namespace HslCommunication.Reflection
{
    [AttributeUsage(AttributeTargets.Method)]
    public class HslMqttApiAttribute : Attribute
    {
    }
}
