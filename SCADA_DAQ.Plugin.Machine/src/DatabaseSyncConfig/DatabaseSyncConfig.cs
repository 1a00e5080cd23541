/*
 * Sync settings: which flag column and value mark source rows as copied, row ordering, the id key
 * column and rows per batch.
 */
namespace SCADA_DAQ.Plugin.Machine.DatabaseSyncConfig
{
    public class DatabaseSyncConfig
    {
        public string SyncFlagCloumn { get; set; }
        public int SyncFlagValue { get; set; } = 1;
        public string OrderCloumn { get; set; } = "CreateTime_Dt";
        public string Order { get; set; } = "Asc";
        public string IdKey { get; set; }
        public int BatchSize { get; set; }

    }
}
