/*
 * Holds settings for copying rows between two databases, plus a mapping from source columns or
 * constant values to destination columns. DatabaseSyncConfig carries ordering, filter strings that
 * default to "1=1", a sync flag column with the value 1, key, batch size, sync type and time
 * settings, and LastSyncTime starts at creation time.
 */
using SCADA.CommonLib.Data.DIL;
using System;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSync
{
    public class DatabaseSyncConfig
    {
        public string OrderCloumn { get; set; } = "CreateTime_Dt";
        public string Order { get; set; } = "Asc";
        public string SrcFilter { get; set; } = "1=1";
        public string DstFilter { get; set; } = "1=1";
        public string SyncFlagCloumn { get; set; }
        public int SyncFlagValue { get; set; } = 1;
        public string IdKey { get; set; }
        public int BatchSize { get; set; }
        public SyncType SyncType { get; set; }
        public string SyncTimeColumn { get; set; }
        public DateTime LastSyncTime { get; set; } = DateTime.Now;
        public int DayCount { get; set; }
    }
    public class DatabaseSyncMappingItem
    {
        public ColumnInfo DstColumnInfo { get; set; }
        public ColumnInfo SrcColumnInfo { get; set; }
        public string ConstValue { get; set; }
        /// <summary>
        /// Gives the clone its own ColumnInfo objects, so later edits to them do not reach the
        /// original; only the five properties set here are copied. It throws NullReferenceException
        /// if either column info is null.
        /// </summary>
        public DatabaseSyncMappingItem Clone()
        {
            return new DatabaseSyncMappingItem
            {
                SrcColumnInfo = new ColumnInfo
                {
                    ColumnDescription = this.SrcColumnInfo.ColumnDescription,
                    ColumnName = this.SrcColumnInfo.ColumnName,
                    DataType = this.SrcColumnInfo.DataType,
                    IsNullable = this.SrcColumnInfo.IsNullable,
                    TableName = this.SrcColumnInfo.TableName,
                },
                DstColumnInfo = new ColumnInfo
                {
                    ColumnDescription = this.DstColumnInfo.ColumnDescription,
                    ColumnName = this.DstColumnInfo.ColumnName,
                    DataType = this.DstColumnInfo.DataType,
                    IsNullable = this.DstColumnInfo.IsNullable,
                    TableName = this.DstColumnInfo.TableName,
                },
                ConstValue = this.ConstValue,
            };
        }

    }
}
