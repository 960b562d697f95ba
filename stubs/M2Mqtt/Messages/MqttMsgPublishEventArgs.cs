// Stands in for the M2Mqtt library (uPLibrary.Networking.M2Mqtt); written from the callers in src/.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>An application message received from the broker.</summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message, byte qosLevel, bool retain)
        {
            Topic = topic;
            Message = message;
            QosLevel = qosLevel;
            Retain = retain;
        }

        /// <summary>Topic the message was published on.</summary>
        public string Topic { get; private set; }

        /// <summary>Payload bytes.</summary>
        public byte[] Message { get; private set; }

        /// <summary>QoS level the message was delivered with.</summary>
        public byte QosLevel { get; private set; }

        /// <summary>Retain flag of the delivered message.</summary>
        public bool Retain { get; private set; }
    }
}
