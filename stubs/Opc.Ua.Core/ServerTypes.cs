// Stand-in for the OPC Foundation UA SDK (Opc.Ua.Core, namespace Opc.Ua): the server side that
// SCADA_DAQ.Plugin.Machine's OPC UA server calls: the application, server, security and trace
// configuration, ServerBase (start/stop on an InProcessServer per base address, no wire protocol,
// no secure channel, so no certificate is ever checked) and the node states a node manager builds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Opc.Ua
{
    public enum ApplicationType
    {
        Server = 0,
    }

    public enum MessageSecurityMode
    {
        None = 1,
        Sign = 2,
        SignAndEncrypt = 3,
    }

    public enum UserTokenType
    {
        Anonymous = 0,
        UserName = 1,
        Certificate = 2,
    }

    public static class SecurityPolicies
    {
        public const string None = "http://opcfoundation.org/UA/SecurityPolicy#None";
        public const string Basic256Sha256 = "http://opcfoundation.org/UA/SecurityPolicy#Basic256Sha256";
        public const string Aes128_Sha256_RsaOaep = "http://opcfoundation.org/UA/SecurityPolicy#Aes128_Sha256_RsaOaep";
        public const string Aes256_Sha256_RsaPss = "http://opcfoundation.org/UA/SecurityPolicy#Aes256_Sha256_RsaPss";
    }

    public class StringCollection : List<string>
    {
    }

    public class ServerSecurityPolicy
    {
        public MessageSecurityMode SecurityMode { get; set; }
        public string SecurityPolicyUri { get; set; }
    }

    public class ServerSecurityPolicyCollection : List<ServerSecurityPolicy>
    {
    }

    /// <summary>
    /// The in-process server checks no identity, so the policy keeps nothing of its token type.
    /// </summary>
    public class UserTokenPolicy
    {
        public UserTokenPolicy(UserTokenType tokenType)
        {
        }
    }

    public class UserTokenPolicyCollection : List<UserTokenPolicy>
    {
        public UserTokenPolicyCollection(IEnumerable<UserTokenPolicy> policies) : base(policies)
        {
        }
    }

    public class ServerConfiguration
    {
        public StringCollection BaseAddresses { get; } = new StringCollection();
        public int MinRequestThreadCount { get; set; }
        public int MaxRequestThreadCount { get; set; }
        public int MaxQueuedRequestCount { get; set; }
        public int MaxRegistrationInterval { get; set; }
        public ServerSecurityPolicyCollection SecurityPolicies { get; set; } = new ServerSecurityPolicyCollection();
        public UserTokenPolicyCollection UserTokenPolicies { get; set; }
    }

    public class CertificateStoreIdentifier
    {
        public string StoreType { get; set; }
        public string StorePath { get; set; }
    }

    public class CertificateTrustList : CertificateStoreIdentifier
    {
    }

    public class CertificateIdentifier : CertificateStoreIdentifier
    {
        public string SubjectName { get; set; }
    }

    public class SecurityConfiguration
    {
        public CertificateIdentifier ApplicationCertificate { get; set; }
        public CertificateTrustList TrustedIssuerCertificates { get; set; }
        public CertificateTrustList TrustedPeerCertificates { get; set; }
        public CertificateStoreIdentifier RejectedCertificateStore { get; set; }
        public bool AutoAcceptUntrustedCertificates { get; set; }
        public bool AddAppCertToTrustedStore { get; set; }
    }

    public class TransportConfiguration
    {
    }

    public class TransportConfigurationCollection : List<TransportConfiguration>
    {
    }

    public class ClientConfiguration
    {
        public int DefaultSessionTimeout { get; set; }
    }

    public class TraceConfiguration
    {
        public bool DeleteOnLoad { get; set; }
    }

    public class ServiceResult
    {
        public ServiceResult(StatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public StatusCode StatusCode { get; }
    }

    public class CertificateValidationEventArgs : EventArgs
    {
        public CertificateValidationEventArgs(ServiceResult error)
        {
            Error = error;
        }

        public ServiceResult Error { get; }
        public bool Accept { get; set; }
    }

    public delegate void CertificateValidationEventHandler(CertificateValidator sender, CertificateValidationEventArgs e);

    /// <summary>
    /// Without a secure channel no peer certificate reaches the stand-in, so nothing raises CertificateValidation.
    /// </summary>
    public class CertificateValidator
    {
        public event CertificateValidationEventHandler CertificateValidation;
    }

    /// <summary>
    /// A server: Start opens an in-process address space per base address, then lets the subclass
    /// start its application; Stop closes them again (a second Stop finds nothing left to close).
    /// </summary>
    public class ServerBase
    {
        private readonly List<InProcessServer> _endpoints = new List<InProcessServer>();

        protected IReadOnlyList<InProcessServer> Endpoints => _endpoints;

        public virtual void Start(ApplicationConfiguration configuration)
        {
            if (configuration?.ServerConfiguration == null)
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "The server configuration must be specified.");
            }
            lock (_endpoints)
            {
                foreach (var baseAddress in configuration.ServerConfiguration.BaseAddresses)
                {
                    var endpoint = InProcessServer.Start(baseAddress);
                    // Namespace 1 is the server's own application URI, so node managers' namespaces start at 2.
                    endpoint.NamespaceUris.GetIndexOrAppend(configuration.ApplicationUri);
                    _endpoints.Add(endpoint);
                }
            }
            StartApplication(configuration);
            Utils.Trace(Utils.TraceMasks.Information, "Server started: {0}", string.Join(", ", _endpoints.Select(t => t.EndpointUrl)));
        }

        /// <summary>
        /// Called by Start once the endpoints are open; a subclass builds its address space here.
        /// </summary>
        protected virtual void StartApplication(ApplicationConfiguration configuration)
        {
        }

        public virtual void Stop()
        {
            OnServerStopping();
            lock (_endpoints)
            {
                foreach (var endpoint in _endpoints)
                {
                    endpoint.Stop();
                    Utils.Trace(Utils.TraceMasks.Information, "Server stopped: {0}", endpoint.EndpointUrl);
                }
                _endpoints.Clear();
            }
        }

        /// <summary>
        /// Called by Stop before the endpoints close.
        /// </summary>
        protected virtual void OnServerStopping()
        {
        }
    }

    public class DiscoveryServerBase : ServerBase
    {
    }

    public interface ISystemContext
    {
    }

    public interface IReference
    {
    }

    [Flags]
    public enum NodeStateChangeMasks
    {
        None = 0,
        Value = 4,
    }

    public delegate void NodeStateChangedHandler(ISystemContext context, NodeState node, NodeStateChangeMasks changes);

    /// <summary>
    /// A node of a node manager's address space with its children.
    /// </summary>
    public abstract class NodeState
    {
        private readonly List<BaseInstanceState> _children = new List<BaseInstanceState>();

        protected NodeState(NodeClass nodeClass)
        {
            NodeClass = nodeClass;
        }

        public NodeClass NodeClass { get; }
        public NodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public LocalizedText Description { get; set; }

        /// <summary>
        /// Called by ClearChangeMasks: the node's owner passes its changes on.
        /// </summary>
        public NodeStateChangedHandler OnStateChanged;

        public void AddChild(BaseInstanceState child)
        {
            _children.Add(child);
        }

        public void GetChildren(ISystemContext context, IList<BaseInstanceState> children)
        {
            foreach (var child in _children)
            {
                children.Add(child);
            }
        }

        /// <summary>
        /// Reports the node's changes (a new value) to OnStateChanged, and its children's when includeChildren.
        /// </summary>
        public void ClearChangeMasks(ISystemContext context, bool includeChildren)
        {
            OnStateChanged?.Invoke(context, this, NodeClass == NodeClass.Variable ? NodeStateChangeMasks.Value : NodeStateChangeMasks.None);
            if (includeChildren)
            {
                foreach (var child in _children)
                {
                    child.ClearChangeMasks(context, true);
                }
            }
        }
    }

    public abstract class BaseInstanceState : NodeState
    {
        protected BaseInstanceState(NodeClass nodeClass, NodeState parent) : base(nodeClass)
        {
            Parent = parent;
        }

        public NodeState Parent { get; }
    }

    public class FolderState : BaseInstanceState
    {
        public FolderState(NodeState parent) : base(NodeClass.Object, parent)
        {
        }
    }

    public class BaseDataVariableState : BaseInstanceState
    {
        public BaseDataVariableState(NodeState parent) : base(NodeClass.Variable, parent)
        {
        }

        public NodeId DataType { get; set; } = DataTypeIds.BaseDataType;
        public object Value { get; set; }
    }
}
