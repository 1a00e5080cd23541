// Stand-in for the OPC Foundation UA SDK (Opc.Ua.Client): the session and the monitored-item types
// SCADA.OpcUa calls. A session is bound to an in-process server (Opc.Ua.InProcessServer), not to a
// secure channel.
using System;

namespace Opc.Ua.Client
{
    public class Session : SessionClient
    {
        public Session(InProcessServer server) : base(server)
        {
        }

        public bool Connected => Server.IsRunning;

        /// <summary>
        /// Raised for every value written to the session's server.
        /// </summary>
        public event Action<NodeId, DataValue> Notification
        {
            add { Server.ValueChanged += value; }
            remove { Server.ValueChanged -= value; }
        }
    }

    public class MonitoredItem
    {
        public string DisplayName { get; set; }
    }

    public class MonitoredItemNotificationEventArgs : EventArgs
    {
        public MonitoredItemNotificationEventArgs(object notificationValue)
        {
            NotificationValue = notificationValue;
        }

        public object NotificationValue { get; }
    }
}
