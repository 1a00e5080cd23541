// Stand-in for the OPC Foundation UA SDK (Opc.Ua.Server): StandardServer, the master node manager
// and CustomNodeManager2, as far as SCADA_DAQ.Plugin.Machine's StandardUAServer calls them. The nodes
// a node manager adds go into the in-process address space of each endpoint (Opc.Ua.InProcessServer),
// where the stand-in clients browse and read them; a variable's ClearChangeMasks writes its value there.
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua.Server
{
    public interface IServerInternal
    {
        NamespaceTable NamespaceUris { get; }
    }

    internal class ServerInternalData : IServerInternal
    {
        public ServerInternalData(IReadOnlyList<InProcessServer> endpoints)
        {
            Endpoints = endpoints;
            NamespaceUris = endpoints.Count > 0 ? endpoints[0].NamespaceUris : new NamespaceTable();
        }

        public IReadOnlyList<InProcessServer> Endpoints { get; }

        public NamespaceTable NamespaceUris { get; }
    }

    public class ServerSystemContext : ISystemContext
    {
    }

    public interface INodeManager
    {
        void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences);

        void DeleteAddressSpace();
    }

    public class MasterNodeManager
    {
        private readonly INodeManager[] _nodeManagers;

        public MasterNodeManager(IServerInternal server, ApplicationConfiguration configuration, string dynamicNamespaceUri, params INodeManager[] additionalManagers)
        {
            _nodeManagers = additionalManagers ?? new INodeManager[0];
        }

        public virtual void Startup()
        {
            var externalReferences = new Dictionary<NodeId, IList<IReference>>();
            foreach (var nodeManager in _nodeManagers)
            {
                nodeManager.CreateAddressSpace(externalReferences);
            }
        }

        public virtual void Shutdown()
        {
            foreach (var nodeManager in _nodeManagers)
            {
                nodeManager.DeleteAddressSpace();
            }
        }
    }

    /// <summary>
    /// A node manager for its own namespaces. A node added without a parent hangs under the Objects folder.
    /// </summary>
    public class CustomNodeManager2 : INodeManager
    {
        private readonly List<NodeState> _predefinedNodes = new List<NodeState>();

        protected CustomNodeManager2(IServerInternal server, ApplicationConfiguration configuration, params string[] namespaceUris)
        {
            Server = server;
            NamespaceIndexes = namespaceUris.Select(t => (ushort)server.NamespaceUris.GetIndexOrAppend(t)).ToArray();
            SystemContext = new ServerSystemContext();
        }

        public IServerInternal Server { get; }

        public object Lock { get; } = new object();

        protected ServerSystemContext SystemContext { get; }

        protected ushort[] NamespaceIndexes { get; }

        protected ushort NamespaceIndex => NamespaceIndexes[0];

        public virtual void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
        }

        /// <summary>
        /// Detaches the nodes added by AddPredefinedNode, so later changes no longer reach the address space.
        /// </summary>
        public virtual void DeleteAddressSpace()
        {
            lock (Lock)
            {
                foreach (var node in _predefinedNodes)
                {
                    node.OnStateChanged = null;
                }
                _predefinedNodes.Clear();
            }
        }

        protected virtual void AddPredefinedNode(ISystemContext context, NodeState node)
        {
            var variable = node as BaseDataVariableState;
            foreach (var endpoint in Endpoints)
            {
                endpoint.AddNode(node.NodeId.Identifier, variable?.Value, node.DisplayName?.Text, node.Description?.Text, (node as BaseInstanceState)?.Parent?.NodeId, variable?.DataType);
            }
            if (variable != null)
            {
                node.OnStateChanged = OnNodeStateChanged;
            }
            _predefinedNodes.Add(node);
            var children = new List<BaseInstanceState>();
            node.GetChildren(context, children);
            foreach (var child in children)
            {
                AddPredefinedNode(context, child);
            }
        }

        private IReadOnlyList<InProcessServer> Endpoints => (Server as ServerInternalData)?.Endpoints ?? new InProcessServer[0];

        private void OnNodeStateChanged(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            if ((changes & NodeStateChangeMasks.Value) != 0 && node is BaseDataVariableState variable)
            {
                foreach (var endpoint in Endpoints)
                {
                    endpoint.Write(variable.NodeId, variable.Value);
                }
            }
        }
    }

    /// <summary>
    /// A server whose address space is built by the node managers CreateMasterNodeManager returns.
    /// </summary>
    public class StandardServer : ServerBase
    {
        private MasterNodeManager _nodeManager;

        protected override void StartApplication(ApplicationConfiguration configuration)
        {
            _nodeManager = CreateMasterNodeManager(new ServerInternalData(Endpoints), configuration);
            _nodeManager.Startup();
        }

        protected virtual MasterNodeManager CreateMasterNodeManager(IServerInternal server, ApplicationConfiguration configuration)
        {
            return new MasterNodeManager(server, configuration, null);
        }

        protected override void OnServerStopping()
        {
            _nodeManager?.Shutdown();
            _nodeManager = null;
        }
    }
}
