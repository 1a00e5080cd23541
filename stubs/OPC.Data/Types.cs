// Stand-in for the COM OPC DA wrapper's item, result, status and enum types (namespaces
// OPC.Data.Class, OPC.Data.Struct, OPC.Data.Enum), compiled into SCADA.OpcUa (003) with the
// in-process OPCServer/OPCGroup in OPCServer.cs.
using System;

namespace OPC.Data.Enum
{
    public enum OPCSERVERSTATE
    {
        OPC_STATUS_RUNNING = 1,
        OPC_STATUS_NOCONFIG = 3,
        OPC_STATUS_SUSPENDED = 4,
        OPC_STATUS_TEST = 5,
    }

    public enum OPCDATASOURCE
    {
        OPC_DS_DEVICE = 2,
    }
}

namespace OPC.Data.Class
{
    public class OPCItem
    {
        public string szAccessPath;
        public string ItemID;
        public bool bActive;
        public int ClientId;
        public int dwBlobSize;
        public IntPtr pBlob;
        public short vtRequestedDataType;
        public short wReserved;
    }

    public class OPCItemResult
    {
        public int ServerId;
        public int Error;
    }
}

namespace OPC.Data.Struct
{
    using OPC.Data.Enum;

    public class OPCItemValue
    {
        public const short QUALITY_GOOD = 0xC0;

        public int ClientId;
        public long TimeStamp;
        public short Quality;
        public object Value;
        public int Error;
    }

    public struct OPCSERVERSTATUS
    {
        public OPCSERVERSTATE dwServerState;
    }
}
