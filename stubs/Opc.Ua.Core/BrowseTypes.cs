// Stand-in for the OPC Foundation UA SDK (Opc.Ua.Core, namespace Opc.Ua): the pieces the OPC UA browse screen
// (009 UctUaBrowse) calls beyond SCADA.OpcUa's: the ExpandedNodeId -> NodeId conversion, DataValue.WrappedValue
// (Variant), and TypeInfo.GetSystemType with an EncodeableFactory for the built-in data types of the in-process
// address space.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public partial class ExpandedNodeId
    {
        public static explicit operator NodeId(ExpandedNodeId nodeId) => nodeId?.NodeId;
    }

    public partial class DataValue
    {
        public Variant WrappedValue => new Variant(Value);
    }

    public struct Variant
    {
        public Variant(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString() => $"{Value}";
    }

    /// <summary>
    /// The encodeable (structured) types known to a session. The in-process address space has none, so the
    /// stand-in holds nothing and TypeInfo resolves built-in types only.
    /// </summary>
    public class EncodeableFactory
    {
    }

    public static class TypeInfo
    {
        private static readonly Dictionary<NodeId, Type> BuiltInTypes = new Dictionary<NodeId, Type>
        {
            { DataTypeIds.Boolean, typeof(bool) },
            { DataTypeIds.SByte, typeof(sbyte) },
            { DataTypeIds.Byte, typeof(byte) },
            { DataTypeIds.Int16, typeof(short) },
            { DataTypeIds.UInt16, typeof(ushort) },
            { DataTypeIds.Int32, typeof(int) },
            { DataTypeIds.UInt32, typeof(uint) },
            { DataTypeIds.Int64, typeof(long) },
            { DataTypeIds.UInt64, typeof(ulong) },
            { DataTypeIds.Float, typeof(float) },
            { DataTypeIds.Double, typeof(double) },
            { DataTypeIds.String, typeof(string) },
            { DataTypeIds.DateTime, typeof(DateTime) },
            { DataTypeIds.BaseDataType, typeof(object) },
        };

        /// <summary>
        /// The .NET type of a built-in data type node, else null.
        /// </summary>
        public static Type GetSystemType(NodeId datatypeId, EncodeableFactory factory)
        {
            if (datatypeId == null)
            {
                return null;
            }
            return BuiltInTypes.TryGetValue(datatypeId, out var type) ? type : null;
        }
    }
}
