// Plain stand-in for MQTTnet 4.x (MQTTnet is not served for net48): the factory, the application message, topic
// filters, the protocol enums and the exceptions that SCADA_DAQ code uses. Brokers and clients live in this process
// only (see InProcessRegistry): no MQTT wire protocol, but topics, wildcards, retained messages and payloads are routed
// for real and the connection/validation callbacks are raised.
using System;
using System.Collections.Generic;
using MQTTnet.Client;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace MQTTnet
{
    public class MqttFactory
    {
        public MqttServer CreateMqttServer(MqttServerOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            return new MqttServer(options);
        }

        public IMqttClient CreateMqttClient()
        {
            return new MqttClient();
        }
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public ArraySegment<byte> PayloadSegment { get; set; } = new ArraySegment<byte>(new byte[0]);
        public bool Retain { get; set; }

        internal MqttApplicationMessage Copy(bool retain)
        {
            var payload = new byte[PayloadSegment.Count];
            if (PayloadSegment.Array != null)
                Array.Copy(PayloadSegment.Array, PayloadSegment.Offset, payload, 0, payload.Length);
            return new MqttApplicationMessage
            {
                Topic = Topic,
                PayloadSegment = new ArraySegment<byte>(payload),
                Retain = retain
            };
        }
    }

    public class MqttTopicFilterBuilder
    {
        private string _topic;
        private MqttQualityOfServiceLevel _qos = MqttQualityOfServiceLevel.AtMostOnce;

        public MqttTopicFilterBuilder WithTopic(string topic)
        {
            _topic = topic;
            return this;
        }

        public MqttTopicFilterBuilder WithAtLeastOnceQoS()
        {
            _qos = MqttQualityOfServiceLevel.AtLeastOnce;
            return this;
        }

        public MqttTopicFilter Build()
        {
            if (string.IsNullOrEmpty(_topic))
                throw new MqttProtocolViolationException("Topic is not set.");
            return new MqttTopicFilter { Topic = _topic, QualityOfServiceLevel = _qos };
        }
    }

    public class MqttCommunicationException : Exception
    {
        public MqttCommunicationException(string message) : base(message) { }
    }

    public class MqttProtocolViolationException : Exception
    {
        public MqttProtocolViolationException(string message) : base(message) { }
    }

    /// <summary>
    /// MQTT topic matching: '+' matches one level, '#' (last) matches the parent level and everything below it;
    /// wildcards at the first level do not match topics starting with '$'.
    /// </summary>
    public static class MqttTopicFilterComparer
    {
        public static bool IsMatch(string topic, string filter)
        {
            if (topic == null || filter == null)
                return false;
            if (topic.StartsWith("$") && (filter.StartsWith("+") || filter.StartsWith("#")))
                return false;
            var topicLevels = topic.Split('/');
            var filterLevels = filter.Split('/');
            for (int i = 0; i < filterLevels.Length; i++)
            {
                if (filterLevels[i] == "#")
                    return i == filterLevels.Length - 1;
                if (i >= topicLevels.Length)
                    return false;
                if (filterLevels[i] != "+" && filterLevels[i] != topicLevels[i])
                    return false;
            }
            return topicLevels.Length == filterLevels.Length;
        }
    }
}

namespace MQTTnet.Packets
{
    using MQTTnet.Protocol;

    public class MqttTopicFilter
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }
}

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel
    {
        AtMostOnce = 0,
        AtLeastOnce = 1
    }

    public enum MqttConnectReasonCode
    {
        Success = 0,
        BadUserNameOrPassword = 134
    }
}

namespace MQTTnet.Formatter
{
    public enum MqttProtocolVersion
    {
        Unknown = 0,
        V310 = 3,
        V311 = 4,
        V500 = 5
    }
}

namespace MQTTnet.Adapter
{
    public class MqttConnectingFailedException : Exception
    {
        public MqttConnectingFailedException(string message) : base(message) { }
    }
}
