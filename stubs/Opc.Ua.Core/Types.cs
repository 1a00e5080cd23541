// Stand-in for the OPC Foundation UA SDK (Opc.Ua.Core, namespace Opc.Ua): the node id, value,
// status, identity, attribute and browse types SCADA.OpcUa calls. No wire protocol: the address
// space is the in-process one in InProcessServer.cs.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Opc.Ua
{
    public class NodeId : IEquatable<NodeId>
    {
        public NodeId(string text)
        {
            Identifier = text ?? throw new ArgumentNullException(nameof(text));
        }

        public NodeId(uint value)
        {
            Identifier = "i=" + value;
        }

        /// <summary>
        /// A string identifier in a namespace, kept in its text form "ns=2;s=value".
        /// </summary>
        public NodeId(string value, ushort namespaceIndex)
        {
            Identifier = "ns=" + namespaceIndex + ";s=" + value;
        }

        public string Identifier { get; }

        public bool Equals(NodeId other) => other != null && other.Identifier == Identifier;

        public override bool Equals(object obj) => Equals(obj as NodeId);

        public override int GetHashCode() => Identifier.GetHashCode();

        public override string ToString() => Identifier;
    }

    public partial class ExpandedNodeId
    {
        public ExpandedNodeId(NodeId nodeId)
        {
            NodeId = nodeId;
        }

        internal NodeId NodeId { get; }

        public static NodeId ToNodeId(ExpandedNodeId nodeId, NamespaceTable namespaceTable) => nodeId?.NodeId;

        public override string ToString() => NodeId?.ToString();
    }

    public class NamespaceTable : List<string>
    {
        public int GetIndexOrAppend(string namespaceUri)
        {
            lock (this)
            {
                int index = IndexOf(namespaceUri);
                if (index < 0)
                {
                    Add(namespaceUri);
                    index = Count - 1;
                }
                return index;
            }
        }
    }

    public class QualifiedName
    {
        public QualifiedName(string name)
        {
            Name = name;
        }

        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString() => Name;
    }

    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public override string ToString() => Text;
    }

    public struct StatusCode
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; }

        public static bool IsBad(StatusCode code) => (code.Code & 0x80000000) != 0;

        public static implicit operator StatusCode(uint code) => new StatusCode(code);

        public static bool operator ==(StatusCode a, StatusCode b) => a.Code == b.Code;

        public static bool operator !=(StatusCode a, StatusCode b) => a.Code != b.Code;

        public override bool Equals(object obj) => obj is StatusCode other && other.Code == Code;

        public override int GetHashCode() => Code.GetHashCode();

        public override string ToString() => StatusCodes.GetName(Code);
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadCommunicationError = 0x80050000;
        public const uint BadNotConnected = 0x808A0000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadAttributeIdInvalid = 0x80350000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadCertificateUntrusted = 0x801A0000;
        public const uint BadConfigurationError = 0x80890000;

        internal static string GetName(uint code)
        {
            foreach (var field in typeof(StatusCodes).GetFields())
            {
                if ((uint)field.GetValue(null) == code)
                {
                    return field.Name;
                }
            }
            return "0x" + code.ToString("X8");
        }
    }

    public class ServiceResultException : Exception
    {
        public ServiceResultException(uint statusCode, string message) : base(message)
        {
            StatusCode = statusCode;
        }

        public uint StatusCode { get; }
    }

    public partial class DataValue
    {
        public DataValue()
        {
        }

        public DataValue(object value, StatusCode statusCode)
        {
            Value = value;
            StatusCode = statusCode;
            SourceTimestamp = DateTime.UtcNow;
        }

        public object Value { get; set; }

        public StatusCode StatusCode { get; set; }

        public DateTime SourceTimestamp { get; set; }
    }

    public class DataValueCollection : List<DataValue>
    {
    }

    public class DiagnosticInfo
    {
    }

    public class DiagnosticInfoCollection : List<DiagnosticInfo>
    {
    }

    public class MonitoredItemNotification
    {
        public DataValue Value { get; set; }
    }

    public static class Attributes
    {
        public const uint NodeId = 1;
        public const uint NodeClass = 2;
        public const uint BrowseName = 3;
        public const uint DisplayName = 4;
        public const uint Description = 5;
        public const uint Value = 13;
        public const uint DataType = 14;
        public const uint AccessLevel = 17;
    }

    public static class ObjectIds
    {
        public static readonly NodeId ObjectsFolder = new NodeId(85u);
    }

    public static class ReferenceTypeIds
    {
        public static readonly NodeId Organizes = new NodeId(35u);
        public static readonly NodeId Aggregates = new NodeId(44u);
    }

    public static class DataTypeIds
    {
        public static readonly NodeId Boolean = new NodeId(1u);
        public static readonly NodeId SByte = new NodeId(2u);
        public static readonly NodeId Byte = new NodeId(3u);
        public static readonly NodeId Int16 = new NodeId(4u);
        public static readonly NodeId UInt16 = new NodeId(5u);
        public static readonly NodeId Int32 = new NodeId(6u);
        public static readonly NodeId UInt32 = new NodeId(7u);
        public static readonly NodeId Int64 = new NodeId(8u);
        public static readonly NodeId UInt64 = new NodeId(9u);
        public static readonly NodeId Float = new NodeId(10u);
        public static readonly NodeId Double = new NodeId(11u);
        public static readonly NodeId String = new NodeId(12u);
        public static readonly NodeId DateTime = new NodeId(13u);
        public static readonly NodeId BaseDataType = new NodeId(24u);

        internal static NodeId FromType(Type type)
        {
            if (type == typeof(bool)) return Boolean;
            if (type == typeof(sbyte)) return SByte;
            if (type == typeof(byte)) return Byte;
            if (type == typeof(short)) return Int16;
            if (type == typeof(ushort)) return UInt16;
            if (type == typeof(int)) return Int32;
            if (type == typeof(uint)) return UInt32;
            if (type == typeof(long)) return Int64;
            if (type == typeof(ulong)) return UInt64;
            if (type == typeof(float)) return Float;
            if (type == typeof(double)) return Double;
            if (type == typeof(string)) return String;
            if (type == typeof(DateTime)) return DateTime;
            return BaseDataType;
        }
    }

    public enum BrowseDirection
    {
        Forward = 0,
    }

    public enum NodeClass
    {
        Object = 1,
        Variable = 2,
    }

    public enum TimestampsToReturn
    {
        Neither = 3,
    }

    public class BrowseDescription
    {
        public NodeId NodeId { get; set; }
        public BrowseDirection BrowseDirection { get; set; }
        public NodeId ReferenceTypeId { get; set; }
        public bool IncludeSubtypes { get; set; }
        public uint NodeClassMask { get; set; }
        public uint ResultMask { get; set; }
    }

    public class BrowseDescriptionCollection : List<BrowseDescription>
    {
    }

    public class ReferenceDescription
    {
        public NodeId ReferenceTypeId { get; set; }
        public ExpandedNodeId NodeId { get; set; }
        public QualifiedName BrowseName { get; set; }
        public LocalizedText DisplayName { get; set; }
        public NodeClass NodeClass { get; set; }
    }

    public class ReferenceDescriptionCollection : List<ReferenceDescription>
    {
    }

    public class BrowseResult
    {
        public StatusCode StatusCode { get; set; }
        public ReferenceDescriptionCollection References { get; set; } = new ReferenceDescriptionCollection();
    }

    public class BrowseResultCollection : List<BrowseResult>
    {
    }

    public class ViewDescription
    {
    }

    public class RequestHeader
    {
    }

    public class ResponseHeader
    {
    }

    public class ReadValueId
    {
        public NodeId NodeId { get; set; }
        public uint AttributeId { get; set; }
    }

    public class ReadValueIdCollection : List<ReadValueId>
    {
    }

    public class AnonymousIdentityToken
    {
    }

    public interface IUserIdentity
    {
    }

    /// <summary>
    /// The in-process server checks no identity, so the stand-in keeps none of the credentials.
    /// </summary>
    public class UserIdentity : IUserIdentity
    {
        public UserIdentity(AnonymousIdentityToken token)
        {
        }

        public UserIdentity(string username, string password)
        {
        }

        public UserIdentity(X509Certificate2 certificate)
        {
        }
    }

    public class TransportQuotas
    {
        public int OperationTimeout { get; set; } = 120000;
    }

    public class ApplicationConfiguration
    {
        public string ApplicationName { get; set; }
        public string ApplicationUri { get; set; }
        public ApplicationType ApplicationType { get; set; }
        public ServerConfiguration ServerConfiguration { get; set; }
        public SecurityConfiguration SecurityConfiguration { get; set; }
        public TransportConfigurationCollection TransportConfigurations { get; set; }
        public TransportQuotas TransportQuotas { get; set; } = new TransportQuotas();
        public ClientConfiguration ClientConfiguration { get; set; }
        public TraceConfiguration TraceConfiguration { get; set; }

        /// <summary>
        /// Set by Validate.
        /// </summary>
        public CertificateValidator CertificateValidator { get; private set; }

        /// <summary>
        /// Checks the parts an application of the given type needs, as the SDK does before a start.
        /// </summary>
        public System.Threading.Tasks.Task Validate(ApplicationType applicationType)
        {
            if (string.IsNullOrEmpty(ApplicationName))
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "ApplicationName must be specified.");
            }
            if (SecurityConfiguration == null)
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "SecurityConfiguration must be specified.");
            }
            if (applicationType == ApplicationType.Server && (ServerConfiguration == null || ServerConfiguration.BaseAddresses.Count == 0))
            {
                throw new ServiceResultException(StatusCodes.BadConfigurationError, "A server needs at least one base address.");
            }
            CertificateValidator = new CertificateValidator();
            return System.Threading.Tasks.Task.CompletedTask;
        }
    }

    public class TraceEventArgs : EventArgs
    {
        public TraceEventArgs(int traceMask, string format, string message, Exception exception, object[] arguments)
        {
            TraceMask = traceMask;
            Format = format;
            Message = message;
            Exception = exception;
            Arguments = arguments;
        }

        public int TraceMask { get; }
        public string Format { get; }
        public string Message { get; }
        public Exception Exception { get; }
        public object[] Arguments { get; }
    }

    public sealed class Tracing
    {
        public event EventHandler<TraceEventArgs> TraceEventHandler;

        internal void Raise(TraceEventArgs e) => TraceEventHandler?.Invoke(this, e);
    }

    public static class Utils
    {
        public static class TraceMasks
        {
            public const int Error = 0x1;
            public const int Information = 0x2;
        }

        public static Tracing Tracing { get; } = new Tracing();

        public static string Format(string text, params object[] args)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, text, args);
        }

        public static void Trace(int traceMask, string format, params object[] args)
        {
            string message = format;
            try
            {
                message = string.Format(format, args);
            }
            catch (FormatException)
            {
            }
            Tracing.Raise(new TraceEventArgs(traceMask, format, message, null, args));
        }
    }

    /// <summary>
    /// Argument checks of the SDK's ClientBase: the result lists must match the request lists.
    /// </summary>
    public class ClientBase
    {
        public static void ValidateResponse(System.Collections.IList response, System.Collections.IList request)
        {
            if (response == null || request == null || response.Count != request.Count)
            {
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server returned a list without the expected number of elements.");
            }
        }

        public static void ValidateDiagnosticInfos(DiagnosticInfoCollection response, System.Collections.IList request)
        {
            if (response != null && response.Count > 0 && response.Count != request.Count)
            {
                throw new ServiceResultException(StatusCodes.BadUnexpectedError, "The server forgot to fill in the DiagnosticInfos array correctly.");
            }
        }
    }
}
