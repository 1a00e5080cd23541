/*
 * Event argument types for OPC DA callbacks. Each carries the group's client id and a transaction
 * id. DataChangeEventArgs adds quality, an error code and the changed item values, and is what
 * OpcDaDevice.OpcGroupDataChanged consumes. WriteCompleteEventArgs adds an error code and a
 * per-item result map.
 */
using System;
using System.Collections.Generic;
using OPC.Data.Struct;

namespace SCADA.OpcDa
{
    public class CompleteEventArgs : EventArgs
    {
        public int GroupClientId { get; set; }
        public int TranscationId { get; set; }

        public CompleteEventArgs(int groupClientId, int transcationId)
        {
            GroupClientId = groupClientId;
            TranscationId = transcationId;
        }
    }

    public class DataChangeEventArgs : CompleteEventArgs
    {
        public int Quality { get; set; }
        public int Error { get; set; }

        public OPCItemValue[] Values { get; set; }

        /// <summary>
        /// groupId is stored as GroupClientId by the base constructor.
        /// </summary>
        public DataChangeEventArgs(int groupId, int transactionId, int quality, int error, OPCItemValue[] values) : base(groupId, transactionId)
        {
            Quality = quality;
            Error = error;
            Values = values;
        }
    }

    public class WriteCompleteEventArgs : CompleteEventArgs
    {
        public int Error { get; set; } = 0;
        /// <summary>
        /// Maps one int to another per written item; the keys and values are filled by whoever
        /// raises the event.
        /// </summary>
        public Dictionary<int, int> Results { get; set; }

        public WriteCompleteEventArgs(int groupId, int transactionId, int error, Dictionary<int, int> results) : base(groupId, transactionId)
        {
            Error = error;
            Results = results;
        }
    }
}
