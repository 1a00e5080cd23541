/*
 * Copies pending rows from one table to another each time the trigger fires. A run fetches up to
 * BatchSize source rows whose flag column is null or differs from SyncFlagValue. It builds one
 * insert row per source row from the column mapping and inserts the batch into the destination. It
 * then sets the flag on those source rows by id so later runs skip them. Database and table
 * handles are created on the first run and reused, and a busy flag rejects overlapping runs.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Data.DIL;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSyncConfig
{
    public class DatabaseSyncTask : TriggerTask
    {
        /// <summary>
        /// Created from the configs on the first run and kept afterwards, so later changes to the
        /// configs or table names are not picked up.
        /// </summary>
        BaseDB srcdb;
        BaseDB dstdb;
        BaseTable srcTable;
        BaseTable dstTable;
        public string SrcTableName { get; set; }
        public string DstTableName { get; set; }
        public string SrcDatabaseResourceId { get; set; }
        public string DstDatabaseResourceId { get; set; }
        [JsonIgnore]
        public SCADA.CommonLib.DataBaseConfig SrcDataBaseConfig { get; set; }
        [JsonIgnore]
        public SCADA.CommonLib.DataBaseConfig DstDataBaseConfig { get; set; }
        public DatabaseSyncConfig DatabaseSyncConfig { get; set; }
        public List<DatabaseSyncMappingItem> Mapping { get; set; }
        /// <summary>
        /// True for the length of a run and cleared in finally, so a trigger that arrives mid-run
        /// returns false instead of starting a second copy.
        /// </summary>
        private bool IsExcuting { get; set; }
        /// <summary>
        /// Post-incremented inside the info log, so if that line shows run 0, the later messages of
        /// the same run show 1.
        /// </summary>
        private int ExcuteCounter { get; set; }
        protected override bool OnTriggerExcute()
        {
            if (IsExcuting)
            {
                Log.Warn(TaskName + " 正在执行中……,稍后重试");
                return false;
            }

            IsExcuting = true;
            try
            {
                if (srcdb == null)
                {
                    srcdb = SrcDataBaseConfig.GetDB();
                }
                if (dstdb == null)
                {
                    dstdb = DstDataBaseConfig.GetDB();
                }
                if (srcTable == null)
                {
                    // IdKey is also used to read each row's id and to build the flag-update filter
                    // below.
                    srcTable = srcdb.CreateTable(DatabaseSyncConfig.IdKey);
                    srcTable.TableName = SrcTableName;
                }
                if (dstTable == null)
                {
                    dstTable = dstdb.CreateTable(DatabaseSyncConfig.IdKey);
                    dstTable.TableName = DstTableName;
                }
                // Stays empty when no order column is set; with the defaults it becomes
                // "CreateTime_Dt Asc".
                string orderByExp = "";
                if (!string.IsNullOrEmpty(DatabaseSyncConfig.OrderCloumn))
                {
                    orderByExp = DatabaseSyncConfig.OrderCloumn + " " + DatabaseSyncConfig.Order;
                }
                // With flag column Synced and value 1, the filter reads (Synced is null or Synced
                // <> 1), so rows never synced and rows with any other flag value are both
                // selected.
                var srcData = srcTable.GetTopN(DatabaseSyncConfig.BatchSize, $"({ DatabaseSyncConfig.SyncFlagCloumn } is null or { DatabaseSyncConfig.SyncFlagCloumn } <> {  DatabaseSyncConfig.SyncFlagValue })", orderByExp);
                List<string> ids = new List<string>();
                Log.Info($"数据库同步任务:{TaskName} 正在执行第{ExcuteCounter++}次同步,共有 {srcData?.Rows?.Count} 条数据需要同步");
                // When nothing is pending or srcData is null, control falls through to the final
                // return false without a warning.
                if (srcData?.Rows.Count > 0)
                {
                    List<UpdateItem[]> updateItem = new List<UpdateItem[]>();

                   

                    // Loops over a copy because entries are removed from Mapping itself. Items
                    // with no source column name, or whose column is absent from the fetched data,
                    // are dropped for this run and every later run.
                    foreach (var item in Mapping.ToList())
                    {
                        if (string.IsNullOrEmpty(item.SrcColumnInfo.ColumnName))
                        {
                            Mapping.Remove(item);
                            continue;
                        }
                        if (srcData.Columns[item.SrcColumnInfo.ColumnName] == null)
                        {
                            Log.Warn(srcTable.TableName + " 表中不存在," + item.SrcColumnInfo.ColumnName + " 列");
                            Mapping.Remove(item);
                        }
                    }

                    foreach (System.Data.DataRow row in srcData.Rows)
                    {
                        List<UpdateItem> ui = new List<UpdateItem>();
                        foreach (var col in Mapping)
                        {
                            // Each insert row pairs destination column names with the raw source
                            // values, in Mapping order.
                            ui.Add(new UpdateItem(col.DstColumnInfo.ColumnName, row[col.SrcColumnInfo.ColumnName]));
                        }
                        // Each id is quoted as a SQL string literal with single quotes doubled for
                        // the IN list; for example, O'Neil becomes 'O''Neil'.
                        ids.Add(string.Format("'{0}'", Convert.ToString(row[DatabaseSyncConfig.IdKey]).Replace("'", "''")));
                        updateItem.Add(ui.ToArray());
                    }
                    // The whole batch is inserted in one call, and source flags are updated only
                    // if it succeeds, so a failed insert leaves the rows pending for the next run.
                    var result = dstTable.Insert(updateItem);
                    if (result.IsSucceed)
                    {
                        // With IdKey Id and ids 7 and 9, the filter is Id in ('7','9').
                        var wb = $"{DatabaseSyncConfig.IdKey} in ({ string.Join(",", ids)})";

                        var flagResult = srcTable.Update(wb, new UpdateItem[] { new UpdateItem(DatabaseSyncConfig.SyncFlagCloumn, DatabaseSyncConfig.SyncFlagValue) });
                        // If flagging fails after a successful insert, the rows stay pending and
                        // the next run selects and inserts them again.
                        if (!flagResult.IsSucceed)
                        {
                            Log.Warn($"数据库同步任务:{TaskName} 第{ExcuteCounter}次同步,源数据同步标记更新失败");
                            return false;
                        }

                        Log.Debug($"数据库同步任务:{TaskName} 第{ExcuteCounter}次同步,执行成功");
                        return true;
                    }
                    else
                    {
                        Log.Warn($"数据库同步任务:{TaskName} 第{ExcuteCounter}次同步,执行失败");
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Warn($"{TaskName} 执行错误,错误信息:{ex}");
                return false;
            }
            finally
            {
                // Runs on every exit, including early returns and exceptions, so the busy flag is
                // always cleared.
                IsExcuting = false;
            }
            return false;
        }
    }
}
