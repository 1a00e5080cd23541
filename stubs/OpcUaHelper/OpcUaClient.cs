// Stand-in for the OpcUaHelper client (OpcUaClient) that SCADA.OpcUa carries as its own copy in
// namespace SCADA.OpcUa. It is compiled into SCADA.OpcUa (003) because it raises that assembly's
// OpcUaStatusEventArgs. It opens a session on an in-process server (Opc.Ua.InProcessServer) found
// by endpoint URL instead of an opc.tcp secure channel; reads, writes and subscriptions go through
// that session, and a subscription fires when a subscribed node is written.
using Opc.Ua;
using Opc.Ua.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SCADA.OpcUa
{
    public class OpcUaClient
    {
        private readonly Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();

        private string _logPath;

        public OpcUaClient()
        {
            AppConfig = new ApplicationConfiguration { ApplicationName = "OpcUaClient" };
        }

        public ApplicationConfiguration AppConfig { get; }

        public int ReconnectPeriod { get; set; } = 10;

        public bool UseSecurity { get; set; }

        public IUserIdentity UserIdentity { get; set; }

        public Session Session { get; private set; }

        public bool Connected { get; private set; }

        public event EventHandler<OpcUaStatusEventArgs> OpcStatusChange;

        public void SetLogPathName(string filePath, bool deleteExisting)
        {
            _logPath = filePath;
            if (deleteExisting && File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        private void UpdateStatus(bool error, string text)
        {
            var e = new OpcUaStatusEventArgs { Error = error, Time = DateTime.Now, Text = text };
            if (_logPath != null)
            {
                try
                {
                    File.AppendAllText(_logPath, e.ToString() + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
            OpcStatusChange?.Invoke(this, e);
        }

        /// <summary>
        /// Opens a session on the server listening at serverUrl; throws when none is there.
        /// </summary>
        public void ConnectServer(string serverUrl)
        {
            Disconnect();
            var server = InProcessServer.Find(serverUrl);
            if (server == null)
            {
                UpdateStatus(true, "Connect Failed");
                Utils.Trace(Utils.TraceMasks.Error, "Could not connect to {0}", serverUrl);
                throw new ServiceResultException(StatusCodes.BadCommunicationError, "BadCommunicationError: " + serverUrl);
            }
            Session = new Session(server);
            Connected = true;
            Utils.Trace(Utils.TraceMasks.Information, "Connected to {0}", serverUrl);
            UpdateStatus(false, "Connected");
        }

        public void Disconnect()
        {
            RemoveAllSubscription();
            if (Session != null)
            {
                Session = null;
                Connected = false;
                UpdateStatus(false, "Disconnected");
            }
        }

        private Session CheckSession()
        {
            if (Session == null || !Session.Connected)
            {
                throw new ServiceResultException(StatusCodes.BadNotConnected, "BadNotConnected");
            }
            return Session;
        }

        public List<DataValue> ReadNodes(string[] tags)
        {
            var nodesToRead = new ReadValueIdCollection();
            nodesToRead.AddRange(tags.Select(t => new ReadValueId { NodeId = new NodeId(t), AttributeId = Attributes.Value }));
            CheckSession().Read(null, 0, TimestampsToReturn.Neither, nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos);
            ClientBase.ValidateResponse(results, nodesToRead);
            return results.ToList();
        }

        public bool WriteNode<T>(string tag, T value)
        {
            CheckSession().Write(null, new[] { new KeyValuePair<NodeId, object>(new NodeId(tag), value) }, out List<StatusCode> results);
            return !StatusCode.IsBad(results[0]);
        }

        public bool WriteNodes(string[] tags, object[] values)
        {
            var nodesToWrite = tags.Select((t, i) => new KeyValuePair<NodeId, object>(new NodeId(t), values[i])).ToList();
            CheckSession().Write(null, nodesToWrite, out List<StatusCode> results);
            return results.All(t => !StatusCode.IsBad(t));
        }

        /// <summary>
        /// Subscribes to tags under key, replacing an earlier subscription of the same key; the
        /// callback gets the key, the item (DisplayName is the tag) and the new value.
        /// </summary>
        public void AddSubscription(string key, string[] tags, Action<string, MonitoredItem, MonitoredItemNotificationEventArgs> callback)
        {
            var session = CheckSession();
            RemoveSubscription(key);
            var subscription = new Subscription(session, key, tags, callback);
            lock (_subscriptions)
            {
                _subscriptions[key] = subscription;
            }
        }

        public void RemoveSubscription(string key)
        {
            lock (_subscriptions)
            {
                if (_subscriptions.TryGetValue(key, out var subscription))
                {
                    subscription.Delete();
                    _subscriptions.Remove(key);
                }
            }
        }

        public void RemoveAllSubscription()
        {
            lock (_subscriptions)
            {
                foreach (var item in _subscriptions.Values)
                {
                    item.Delete();
                }
                _subscriptions.Clear();
            }
        }

        private class Subscription
        {
            private readonly Session _session;
            private readonly string _key;
            private readonly Dictionary<NodeId, MonitoredItem> _items;
            private readonly Action<string, MonitoredItem, MonitoredItemNotificationEventArgs> _callback;

            public Subscription(Session session, string key, string[] tags, Action<string, MonitoredItem, MonitoredItemNotificationEventArgs> callback)
            {
                _session = session;
                _key = key;
                _callback = callback;
                _items = tags.Distinct().ToDictionary(t => new NodeId(t), t => new MonitoredItem { DisplayName = t });
                _session.Notification += OnNotification;
            }

            private void OnNotification(NodeId nodeId, DataValue value)
            {
                if (_items.TryGetValue(nodeId, out var item))
                {
                    _callback?.Invoke(_key, item, new MonitoredItemNotificationEventArgs(new MonitoredItemNotification { Value = value }));
                }
            }

            public void Delete()
            {
                _session.Notification -= OnNotification;
            }
        }
    }
}
