/*
 * Pairs a source column with the destination column that receives its values during a database
 * sync.
 */
using SCADA.CommonLib.Data.DIL;
using System.ComponentModel.DataAnnotations;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSyncConfig
{
    public class DatabaseSyncMappingItem
    {
        public ColumnInfo SrcColumnInfo { get; set; }
        public ColumnInfo DstColumnInfo { get; set; }

        /// <summary>
        /// Builds new ColumnInfo objects for both sides and copies five fields, so editing the
        /// clone's columns leaves this item unchanged. It throws if either column info is null.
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
                    TableName = this.SrcColumnInfo.TableName
                },
                DstColumnInfo = new ColumnInfo
                {
                    ColumnDescription = this.DstColumnInfo.ColumnDescription,
                    ColumnName = this.DstColumnInfo.ColumnName,
                    DataType = this.DstColumnInfo.DataType,
                    IsNullable = this.DstColumnInfo.IsNullable,
                    TableName = this.DstColumnInfo.TableName
                }
            };
        }
    }
}
