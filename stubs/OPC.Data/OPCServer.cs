// Stand-in for the COM OPC DA wrapper (namespaces OPC.Data, OPC.Data.Class, OPC.Data.Struct,
// OPC.Data.Enum) that SCADA.OpcUa carries as its own code: OPCServer takes SCADA's OpcDaConfig and
// OPCGroup.DataChanged carries SCADA.OpcDa.DataChangeEventArgs, so it is compiled into SCADA.OpcUa
// (003). COM/DCOM does not exist here: the server is an in-process item table (InProcessOpcServer)
// found by ProgramId (or CLSID); groups read and write its items and raise DataChanged when one of
// their items changes.
using OPC.Data.Class;
using OPC.Data.Enum;
using OPC.Data.Struct;
using SCADA.OpcDa;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace OPC.Data
{
    public static class HRESULTS
    {
        public const int S_OK = 0;
        public const int E_FAIL = unchecked((int)0x80004005);
        public const int OPC_E_INVALIDHANDLE = unchecked((int)0xC0040001);
        public const int OPC_E_BADTYPE = unchecked((int)0xC0040004);
        public const int OPC_E_UNKNOWNITEMID = unchecked((int)0xC0040007);

        public static bool Failed(int hresultcode) => hresultcode < 0;
    }

    /// <summary>
    /// An in-process OPC DA server: named items with values, registered under a ProgramId.
    /// </summary>
    public class InProcessOpcServer
    {
        private static readonly ConcurrentDictionary<string, InProcessOpcServer> Servers = new ConcurrentDictionary<string, InProcessOpcServer>(StringComparer.OrdinalIgnoreCase);

        private readonly Dictionary<string, object> _items = new Dictionary<string, object>();

        private InProcessOpcServer(string progId)
        {
            ProgId = progId;
        }

        public string ProgId { get; }

        public OPCSERVERSTATE State { get; } = OPCSERVERSTATE.OPC_STATUS_RUNNING;

        internal event Action<string, object> ItemChanged;

        public static InProcessOpcServer Register(string progId) => Servers.GetOrAdd(progId, t => new InProcessOpcServer(t));

        internal static InProcessOpcServer Find(string progId)
        {
            if (progId != null && Servers.TryGetValue(progId, out var server))
            {
                return server;
            }
            return null;
        }

        public void Unregister() => Servers.TryRemove(ProgId, out _);

        /// <summary>
        /// The ProgramIds of the servers running in this process (what a server enumeration finds).
        /// </summary>
        public static string[] ServerNames => Servers.Keys.OrderBy(t => t).ToArray();

        /// <summary>
        /// The item IDs of this server (a flat address space: what a browse finds).
        /// </summary>
        public string[] ItemIds
        {
            get
            {
                lock (_items)
                {
                    return _items.Keys.OrderBy(t => t).ToArray();
                }
            }
        }

        public object this[string itemId]
        {
            get
            {
                lock (_items)
                {
                    return _items[itemId];
                }
            }
            set
            {
                lock (_items)
                {
                    _items[itemId] = value;
                }
                ItemChanged?.Invoke(itemId, value);
            }
        }

        internal bool Contains(string itemId)
        {
            lock (_items)
            {
                return _items.ContainsKey(itemId);
            }
        }

        /// <summary>
        /// Writes an item, converting the value to the item's canonical type as a DA server does.
        /// </summary>
        internal int Write(string itemId, object value)
        {
            object converted;
            lock (_items)
            {
                if (!_items.TryGetValue(itemId, out var old))
                {
                    return HRESULTS.OPC_E_UNKNOWNITEMID;
                }
                try
                {
                    converted = old == null || value == null ? value : Convert.ChangeType(value, old.GetType());
                }
                catch (Exception)
                {
                    return HRESULTS.OPC_E_BADTYPE;
                }
            }
            this[itemId] = converted;
            return HRESULTS.S_OK;
        }
    }

    public class OPCServer
    {
        private readonly OpcDaConfig _config;
        private InProcessOpcServer _server;
        private readonly List<OPCGroup> _groups = new List<OPCGroup>();

        public OPCServer(OpcDaConfig config)
        {
            _config = config;
        }

        /// <summary>
        /// Connects by ProgramId, or by CLSID when no ProgramId is set; false when no such server runs.
        /// </summary>
        public bool Connect()
        {
            var key = string.IsNullOrEmpty(_config.ProgramId) ? _config.CLSID.ToString() : _config.ProgramId;
            _server = InProcessOpcServer.Find(key);
            return _server != null;
        }

        /// <summary>
        /// Browses the connected server's address space: every item ID.
        /// </summary>
        public string[] BrowseItemIds() => CheckServer().ItemIds;

        public void DisConnect()
        {
            foreach (var group in _groups)
            {
                group.Remove();
            }
            _groups.Clear();
            _server = null;
        }

        internal InProcessOpcServer CheckServer()
        {
            if (_server == null || InProcessOpcServer.Find(_server.ProgId) != _server)
            {
                throw new COMException("OPC server not connected", HRESULTS.E_FAIL);
            }
            return _server;
        }

        public bool GetStatus(out OPCSERVERSTATUS serverStatus)
        {
            serverStatus = new OPCSERVERSTATUS();
            if (_server == null)
            {
                return false;
            }
            var server = CheckServer();
            serverStatus.dwServerState = server.State;
            return true;
        }

        public OPCGroup AddGroup(string groupName, int clientHandle, int requestedUpdateRate, float percentDeadband, bool setActive)
        {
            var group = new OPCGroup(this, CheckServer(), clientHandle, setActive);
            _groups.Add(group);
            return group;
        }
    }

    public class OPCGroup
    {
        private readonly OPCServer _owner;
        private readonly InProcessOpcServer _server;
        private readonly Dictionary<int, OPCItem> _items = new Dictionary<int, OPCItem>();
        private int _nextServerId = 1;
        private int _transactionId;
        private bool _asyncReady;

        internal OPCGroup(OPCServer owner, InProcessOpcServer server, int clientHandle, bool active)
        {
            _owner = owner;
            _server = server;
            ClientHandle = clientHandle;
            Active = active;
        }

        private int ClientHandle { get; }
        private bool Active { get; }

        public event EventHandler<DataChangeEventArgs> DataChanged;

        /// <summary>
        /// Sets up the data-change callback; DataChanged is raised only after this.
        /// </summary>
        public void InitAsyn()
        {
            if (!_asyncReady)
            {
                _server.ItemChanged += OnItemChanged;
                _asyncReady = true;
            }
        }

        internal void Remove()
        {
            _server.ItemChanged -= OnItemChanged;
            _asyncReady = false;
        }

        private void OnItemChanged(string itemId, object value)
        {
            if (!Active)
            {
                return;
            }
            OPCItemValue[] values;
            lock (_items)
            {
                values = _items.Values.Where(t => t.bActive && t.ItemID == itemId)
                    .Select(t => new OPCItemValue { ClientId = t.ClientId, Value = value, Error = HRESULTS.S_OK, Quality = OPCItemValue.QUALITY_GOOD, TimeStamp = DateTime.Now.ToFileTime() })
                    .ToArray();
            }
            if (values.Length > 0)
            {
                DataChanged?.Invoke(this, new DataChangeEventArgs(ClientHandle, ++_transactionId, OPCItemValue.QUALITY_GOOD, HRESULTS.S_OK, values));
            }
        }

        public OPCItemResult[] AddItems(OPCItem[] items, bool addToGroup)
        {
            _owner.CheckServer();
            var results = new OPCItemResult[items.Length];
            lock (_items)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    if (!_server.Contains(items[i].ItemID))
                    {
                        results[i] = new OPCItemResult { Error = HRESULTS.OPC_E_UNKNOWNITEMID };
                        continue;
                    }
                    int serverId = _nextServerId++;
                    if (addToGroup)
                    {
                        _items.Add(serverId, items[i]);
                    }
                    results[i] = new OPCItemResult { ServerId = serverId, Error = HRESULTS.S_OK };
                }
            }
            return results;
        }

        public OPCItemValue[] SyncReadItems(OPCDATASOURCE source, int[] serverIds)
        {
            _owner.CheckServer();
            lock (_items)
            {
                return serverIds.Select(id => _items.TryGetValue(id, out var item)
                    ? new OPCItemValue { ClientId = item.ClientId, Value = _server[item.ItemID], Error = HRESULTS.S_OK, Quality = OPCItemValue.QUALITY_GOOD, TimeStamp = DateTime.Now.ToFileTime() }
                    : new OPCItemValue { Error = HRESULTS.OPC_E_INVALIDHANDLE }).ToArray();
            }
        }

        public int[] SyncWriteItems(int[] serverIds, object[] values)
        {
            _owner.CheckServer();
            var errors = new int[serverIds.Length];
            for (int i = 0; i < serverIds.Length; i++)
            {
                OPCItem item;
                lock (_items)
                {
                    _items.TryGetValue(serverIds[i], out item);
                }
                errors[i] = item == null ? HRESULTS.OPC_E_INVALIDHANDLE : _server.Write(item.ItemID, values[i]);
            }
            return errors;
        }
    }
}
