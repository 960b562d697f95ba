// Stands in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt); written from the callers in src/.
namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>Holds the MQTT quality-of-service levels.</summary>
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_AT_LEAST_ONCE = 0x01;
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;
    }
}
