// Stand-in for an OPC UA server reached over opc.tcp: an in-process address space (a node table
// per endpoint URL) that the stand-in SessionClient and OpcUaClient read, write, browse and
// subscribe to. It takes the place of the server side of the OPC Foundation UA SDK.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    public class InProcessServer
    {
        private static readonly ConcurrentDictionary<string, InProcessServer> Servers = new ConcurrentDictionary<string, InProcessServer>(StringComparer.OrdinalIgnoreCase);

        private readonly ConcurrentDictionary<NodeId, Node> _nodes = new ConcurrentDictionary<NodeId, Node>();

        private InProcessServer(string endpointUrl)
        {
            EndpointUrl = endpointUrl;
            NamespaceUris.Add("http://opcfoundation.org/UA/");
        }

        public string EndpointUrl { get; }

        public NamespaceTable NamespaceUris { get; } = new NamespaceTable();

        /// <summary>
        /// Raised after a node's value was written, with the node id and its new value.
        /// </summary>
        public event Action<NodeId, DataValue> ValueChanged;

        public static InProcessServer Start(string endpointUrl)
        {
            return Servers.GetOrAdd(endpointUrl, url => new InProcessServer(url));
        }

        public static InProcessServer Find(string endpointUrl)
        {
            if (endpointUrl != null && Servers.TryGetValue(endpointUrl, out var server))
            {
                return server;
            }
            return null;
        }

        public void Stop()
        {
            Servers.TryRemove(EndpointUrl, out _);
        }

        public bool IsRunning => Find(EndpointUrl) == this;

        /// <summary>
        /// Adds a variable node under parent (the Objects folder when null); its data type is
        /// dataType, or the value's when none is given.
        /// </summary>
        public void AddNode(string nodeId, object value, string displayName = null, string description = null, NodeId parent = null, NodeId dataType = null)
        {
            var id = new NodeId(nodeId);
            _nodes[id] = new Node
            {
                NodeId = id,
                Parent = parent ?? ObjectsFolderId,
                DisplayName = displayName ?? nodeId,
                Description = description ?? string.Empty,
                Value = new DataValue(value, StatusCodes.Good),
                DataType = dataType ?? DataTypeIds.FromType(value?.GetType()),
            };
        }

        private static readonly NodeId ObjectsFolderId = ObjectIds.ObjectsFolder;

        internal DataValue Read(NodeId nodeId, uint attributeId)
        {
            if (nodeId == null || !_nodes.TryGetValue(nodeId, out var node))
            {
                return new DataValue(null, StatusCodes.BadNodeIdUnknown);
            }
            switch (attributeId)
            {
                case Attributes.NodeId:
                    return new DataValue(node.NodeId, StatusCodes.Good);
                case Attributes.BrowseName:
                    return new DataValue(new QualifiedName(node.DisplayName), StatusCodes.Good);
                case Attributes.DisplayName:
                    return new DataValue(new LocalizedText(node.DisplayName), StatusCodes.Good);
                case Attributes.Description:
                    return new DataValue(new LocalizedText(node.Description), StatusCodes.Good);
                case Attributes.Value:
                    lock (node)
                    {
                        return new DataValue(node.Value.Value, node.Value.StatusCode) { SourceTimestamp = node.Value.SourceTimestamp };
                    }
                case Attributes.DataType:
                    return new DataValue(node.DataType, StatusCodes.Good);
                case Attributes.AccessLevel:
                    return new DataValue((byte)3, StatusCodes.Good);
                default:
                    return new DataValue(null, StatusCodes.BadAttributeIdInvalid);
            }
        }

        /// <summary>
        /// Writes a node's value. As on a real server no conversion is made: a value of another
        /// type than the node's data type is refused with BadTypeMismatch.
        /// </summary>
        public StatusCode Write(NodeId nodeId, object value)
        {
            if (nodeId == null || !_nodes.TryGetValue(nodeId, out var node))
            {
                return StatusCodes.BadNodeIdUnknown;
            }
            if (!node.DataType.Equals(DataTypeIds.BaseDataType) && !node.DataType.Equals(DataTypeIds.FromType(value?.GetType())))
            {
                return StatusCodes.BadTypeMismatch;
            }
            DataValue dataValue;
            lock (node)
            {
                node.Value = new DataValue(value, StatusCodes.Good);
                dataValue = node.Value;
            }
            ValueChanged?.Invoke(nodeId, dataValue);
            return StatusCodes.Good;
        }

        internal BrowseResult Browse(BrowseDescription description)
        {
            var result = new BrowseResult();
            foreach (var node in _nodes.Values.Where(t => t.Parent.Equals(description.NodeId)).OrderBy(t => t.NodeId.Identifier))
            {
                bool isFolder = _nodes.Values.Any(t => t.Parent.Equals(node.NodeId));
                // Variables hang under their parent by HasComponent (an Aggregates subtype), folders
                // by Organizes, so each browse reference type finds its own children.
                var referenceType = isFolder ? ReferenceTypeIds.Organizes : ReferenceTypeIds.Aggregates;
                if (description.ReferenceTypeId != null && !description.ReferenceTypeId.Equals(referenceType))
                {
                    continue;
                }
                result.References.Add(new ReferenceDescription
                {
                    ReferenceTypeId = referenceType,
                    NodeId = new ExpandedNodeId(node.NodeId),
                    BrowseName = new QualifiedName(node.DisplayName),
                    DisplayName = new LocalizedText(node.DisplayName),
                    NodeClass = isFolder ? NodeClass.Object : NodeClass.Variable,
                });
            }
            return result;
        }

        private class Node
        {
            public NodeId NodeId { get; set; }
            public NodeId Parent { get; set; }
            public string DisplayName { get; set; }
            public string Description { get; set; }
            public NodeId DataType { get; set; }
            public DataValue Value { get; set; }
        }
    }

    /// <summary>
    /// The service calls of the SDK's SessionClient, answered from an InProcessServer.
    /// </summary>
    public class SessionClient
    {
        public SessionClient(InProcessServer server)
        {
            Server = server ?? throw new ArgumentNullException(nameof(server));
        }

        protected InProcessServer Server { get; }

        public NamespaceTable NamespaceUris => Server.NamespaceUris;

        private void CheckConnected()
        {
            if (!Server.IsRunning)
            {
                throw new ServiceResultException(StatusCodes.BadNotConnected, "BadNotConnected: " + Server.EndpointUrl);
            }
        }

        public ResponseHeader Read(RequestHeader requestHeader, double maxAge, TimestampsToReturn timestampsToReturn, ReadValueIdCollection nodesToRead, out DataValueCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            CheckConnected();
            results = new DataValueCollection();
            results.AddRange(nodesToRead.Select(t => Server.Read(t.NodeId, t.AttributeId)));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }

        public ResponseHeader Write(RequestHeader requestHeader, IList<KeyValuePair<NodeId, object>> nodesToWrite, out List<StatusCode> results)
        {
            CheckConnected();
            results = nodesToWrite.Select(t => Server.Write(t.Key, t.Value)).ToList();
            return new ResponseHeader();
        }

        public ResponseHeader Browse(RequestHeader requestHeader, ViewDescription view, uint requestedMaxReferencesPerNode, BrowseDescriptionCollection nodesToBrowse, out BrowseResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
        {
            CheckConnected();
            results = new BrowseResultCollection();
            results.AddRange(nodesToBrowse.Select(t => Server.Browse(t)));
            diagnosticInfos = new DiagnosticInfoCollection();
            return new ResponseHeader();
        }
    }
}
