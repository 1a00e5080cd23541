/*
 * Copies rows from a source table into a target table each time OnTriggerExcute runs, in one of
 * two modes. OnTriggerExcute serializes runs with a named mutex, updates the Monitor counters,
 * opens both connections once and dispatches on SyncType. Both modes first call DBInit once to
 * resolve tables, key column, batch size and ordering. DataSync then turns each row into mapped
 * target column/value pairs and upserts them, matching on the mapped key column. Flag mode selects
 * unmarked rows and marks them after a successful write. Time mode selects rows newer than the
 * latest time already in the target, up to the source database's clock.
 */
using Newtonsoft.Json;
using SCADA.CommonLib;
using SCADA.CommonLib.Data;
using SCADA.CommonLib.Data.DIL;
using SCADA_DAQ.Plugin.Machine.TriggerTask;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;

namespace SCADA_DAQ.Plugin.Machine.DatabaseSync
{
    /// <summary>
    /// 数据库同步任务,继承自触发器任务,可以自动拉取数据库的固定数据进行同步。
    /// </summary>
    public class DatabaseSyncTask : TriggerTask.BaseTriggerTask
    {
        /// <summary>
        /// The same object is also handed to the base class. Its DatabaseSyncConfig and Mapping are
        /// dereferenced without null checks in the sync paths, so both must be set before a run.
        /// </summary>
        public DataSyncConfig DataSyncConfig { get; set; } 
        [JsonIgnore]
        public TriggerTaskMonitor DatabaseSyncMonitor { get; set ; }
        /// <summary>
        /// Not serialized, so it has to be assigned after construction or deserialization. GetDB is
        /// called on it to open srcdb on the first run.
        /// </summary>
        [JsonIgnore]
        public DataBaseConfig SrcDataBaseConfig { get; set ; }
        [JsonIgnore]
        public DataBaseConfig DstDataBaseConfig { get; set; }

        /// <summary>
        /// Passes null to both constructor arguments, so DataSyncConfig stays null until it is
        /// assigned.
        /// </summary>
        public DatabaseSyncTask() : this(null, null)
        {
        }

        /// <summary>
        /// 多线程锁
        /// </summary>
        private Mutex mutex;
        /// <summary>
        /// 源数据库连接
        /// </summary>
        private BaseDB srcdb;
        /// <summary>
        /// 目标数据库连接
        /// </summary>
        private BaseDB dstdb;
        /// <summary>
        /// 原表信息
        /// </summary>
        private BaseTable srcTable;
        /// <summary>
        /// 目标表信息
        /// </summary>
        private BaseTable dstTable;

        /// <summary>
        /// 排序字符串
        /// </summary>
        private string orderByStr;

        
        /// <summary>
        /// Replaced at the start of every time-mode run; flag mode never reads it.
        /// </summary>
        private DateTime startTime = new DateTime(1970, 1, 1);
        private DateTime endTime;

        /// <summary>
        /// The target column that the mapping pairs with the source IdKey. It is used as the target
        /// table key and as the upsert match column.
        /// </summary>
        private string distIdKey;

        /// <summary>
        /// Holds 3000 until DBInit copies BatchSize from config. Only the generic time path reads
        /// this field; flag mode reads the config value directly.
        /// </summary>
        private int batchSize = 3000;
        /// <summary>
        /// 首次执行标志
        /// </summary>
        private bool isFirst = true;

        public DatabaseSyncTask(MachineServer machineServer, DataSyncConfig dataSyncConfig) : base(machineServer, dataSyncConfig)
        {
            DataSyncConfig = dataSyncConfig;
        }

        /// <summary>
        /// Returns false when another run holds the mutex, when a sync step fails or when anything
        /// throws. Otherwise it returns the chosen mode's result.
        /// </summary>
        protected override bool OnTriggerExcute()
        {
            if (mutex == null)
            {
                // Created once per instance and named after TaskName. Any other holder of a mutex
                // with the same name, in this process or another, blocks this run.
                mutex = new Mutex(false, DataSyncConfig.TaskName);
            }

            // Waits at most 10 ms. A busy mutex ends the run with false before any Monitor counter
            // changes.
            if (!mutex.WaitOne(10))
            {
                Log.Warn($"{DataSyncConfig.TaskName} 正在执行中……,稍后重试");
                return false;
            }

            // TotalExcuteCount is raised before the sync starts, so the logs written during the
            // first run report run 1.
            if (Monitor.TotalExcuteCount == 0)
            {
                Monitor.FirstExcuteDate = DateTime.Now;
            }
            Monitor.TotalExcuteCount++;
            Monitor.LastExcuteDate = DateTime.Now;

            bool success = false;

            try
            {
                // Connections are opened lazily and then reused by every later run.
                if (srcdb == null)
                {
                    srcdb = SrcDataBaseConfig.GetDB();
                }

                if (dstdb == null)
                {
                    dstdb = DstDataBaseConfig.GetDB();
                }

                // Every SyncType other than Flag takes the time-based path.
                if (this.DataSyncConfig.DatabaseSyncConfig.SyncType == SyncType.Flag)//按标志位同步
                {
                    success = SyncByFlag();
                }
                else//按时间同步
                {
                    success = SyncByTimeWithoutTempDb();
                }

                return success;
            }
            catch (Exception e)
            {
                // Mostly reached by steps that have no try of their own: GetDB, DBInit,
                // GetLastSyncTimeByDst and GetDate on the time path.
                Log.Error($"{DataSyncConfig.TaskName} 执行错误,错误信息:{e.Message}");
                Monitor.ExcuteFailCount++;
                Monitor.ExcuteMessage = $"执行错误,错误信息:{e.Message}";
                return false;
            }
            finally
            {
                // Releasing in finally keeps a failing run from holding the mutex. Release happens
                // on the same thread that acquired it, which Mutex requires.
                mutex.ReleaseMutex();
            }
        }

        #region 数据同步功能函数
        /// <summary>
        /// 按标志位同步
        /// </summary>
        /// <returns></returns>
        private bool SyncByFlag()
        {
            try
            {
                // DBInit must run before the query because srcTable is created there. The query
                // then takes up to BatchSize rows whose flag is null or differs from
                // SyncFlagValue. For example, flag column Synced, value 1 and no filter give
                // "(Synced is null or Synced <> 1)AND (1=1)". The value is inserted into the text
                // as configured.
                if (isFirst)
                {
                    DBInit();
                }
                //查出需要转换的数据
                DataTable srcDt = srcTable.GetTopN(DataSyncConfig.DatabaseSyncConfig.BatchSize,
                    $"({DataSyncConfig.DatabaseSyncConfig.SyncFlagCloumn} is null or {DataSyncConfig.DatabaseSyncConfig.SyncFlagCloumn} <> {DataSyncConfig.DatabaseSyncConfig.SyncFlagValue})" + "AND (" + GetSrcFilter() + ")"
                    , orderByStr);
                List<string> successIdList = new List<string>();

                Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,共有 {srcDt?.Rows?.Count} 条数据需要同步");

                // A null table means the source query failed. An empty table counts as a
                // successful run with nothing to do.
                if (srcDt == null)
                {
                    Monitor.ExcuteFailCount++;
                    Monitor.ExcuteMessage = $"源表数据查询失败,请查看日志";
                    return false;
                }

                if (srcDt?.Rows?.Count == 0)
                {
                    Monitor.ExcuteSucceedCount++;
                    return true;
                }

                if (DataSync(srcDt))
                {
                    // Takes the IdKey value of every row that was just written.
                    successIdList = srcDt.AsEnumerable().Cast<DataRow>().Select(t => t[DataSyncConfig.DatabaseSyncConfig.IdKey].ToString()).ToList();

                    // Update pairs the i-th where-list with the i-th set-list. Ids "7" and "9"
                    // therefore set the flag to SyncFlagValue where IdKey is 7 and where it is 9,
                    // so those rows drop out of the next query. When DataSync fails nothing is
                    // marked, and the same rows are selected again next time.
                    srcTable.Update(successIdList.Select(t => new UpdateItem[] { new UpdateItem(DataSyncConfig.DatabaseSyncConfig.IdKey, t) }).ToList(),
                                       successIdList.Select(t => new UpdateItem[] { new UpdateItem(DataSyncConfig.DatabaseSyncConfig.SyncFlagCloumn, DataSyncConfig.DatabaseSyncConfig.SyncFlagValue) }).ToList());

                    Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 第{Monitor.TotalExcuteCount} 次同步,执行成功");
                    Monitor.ExcuteSucceedCount++;
                    return true;
                }
                else
                {
                    Log.Warn($"数据库同步任务:{DataSyncConfig.TaskName} 第{Monitor.TotalExcuteCount} 次同步,执行失败");
                    Monitor.ExcuteFailCount++;
                    Monitor.ExcuteMessage = $"在插入数据时,执行失败,详情请见日志";
                    return false;
                }
            }
            catch (Exception e)
            {
                Log.Warn($"数据库同步任务:{DataSyncConfig.TaskName} 执行错误,错误信息:{e}");
                Monitor.ExcuteFailCount++;
                Monitor.ExcuteMessage = $"执行错误,错误信息:{e}";
                return false;
            }
        }
        /// <summary>
        /// 源库数据过滤条件
        /// </summary>
        /// <returns></returns>
        private string GetSrcFilter()
        {
            // "1=1" keeps "... AND (filter)" valid SQL when no filter is configured.
            if (!string.IsNullOrEmpty(DataSyncConfig.DatabaseSyncConfig.SrcFilter))
                return DataSyncConfig.DatabaseSyncConfig.SrcFilter;
            else
                return "1=1";
        }
        /// <summary>
        /// 目标库数据过滤条件
        /// </summary>
        /// <returns></returns>
        private string GetDstFilter()
        {
            // Same rule for the target filter, which is used only by GetLastSyncTimeByDst.
            if (!string.IsNullOrEmpty(DataSyncConfig.DatabaseSyncConfig.DstFilter))
                return DataSyncConfig.DatabaseSyncConfig.DstFilter;
            else
                return "1=1";
        }
        /// <summary>
        /// 数据库初始化,主要用于第一次查询表信息
        /// </summary>
        private void DBInit()
        {
            // When no mapping's source column equals IdKey, distIdKey is null; the error is logged
            // and initialization continues.
            distIdKey = DataSyncConfig.Mapping.FirstOrDefault(t => t.SrcColumnInfo.ColumnName == DataSyncConfig.DatabaseSyncConfig.IdKey)?.DstColumnInfo?.ColumnName;
            if (distIdKey == null)
            {
                Log.Error($"数据库同步任务:{DataSyncConfig.TaskName} 初始化失败,目标表的主键不能映射到源表的主键");
            }

            // Opens the connections here as well, so DBInit does not depend on OnTriggerExcute
            // having opened them.
            if (srcdb == null)
            {
                srcdb = SrcDataBaseConfig.GetDB();
            }
            //获取目标数据库连接
            if (dstdb == null)
            {
                dstdb = DstDataBaseConfig.GetDB();
            }
            //获取原表信息
            if (srcTable == null)
            {
                // The source table is keyed by IdKey, the target table by its mapped counterpart.
                srcTable = srcdb.CreateTable(DataSyncConfig.DatabaseSyncConfig.IdKey, DataSyncConfig.SrcTableName);
            }
            //获取目标表信息
            if (dstTable == null)
            {
                dstTable = dstdb.CreateTable(distIdKey, DataSyncConfig.DstTableName);
            }

            batchSize = DataSyncConfig.DatabaseSyncConfig.BatchSize;

            // For example, OrderCloumn "CreateTime" with Order "DESC" gives "CreateTime DESC".
            // With no order column, orderByStr stays null and the flag query is sent without
            // ordering.
            if (!string.IsNullOrEmpty(DataSyncConfig.DatabaseSyncConfig.OrderCloumn))
            {
                orderByStr = DataSyncConfig.DatabaseSyncConfig.OrderCloumn + " " + DataSyncConfig.DatabaseSyncConfig.Order;
            }
            // Clearing the flag means tables, key and batch size are never resolved again on this
            // instance, even if the config changes.
            isFirst = false;
        } 

        /// <summary>
        /// 数据同步
        /// </summary>
        /// <param name="srcDt"></param>
        /// <returns></returns>
        private bool DataSync(DataTable srcDt)
        {
            // A null or empty table returns true without touching the target.
            if (srcDt?.Rows.Count > 0)
            {
                //插入的源数据集合
                List<UpdateItem[]> sourceDataList = new List<UpdateItem[]>();

                #region 对替换项进行分析提取
                //分析映射,提取出可以映射的字段,过滤无法映射的字段
                foreach (var item in DataSyncConfig.Mapping.ToList())
                {
                    // Iterates a copy so entries can be removed from DataSyncConfig.Mapping
                    // itself. Removals are permanent for this config object and affect every later
                    // run.
                    if (string.IsNullOrEmpty(item.SrcColumnInfo.ColumnName) && string.IsNullOrEmpty(item.ConstValue))
                    {
                        DataSyncConfig.Mapping.Remove(item);
                        continue;
                    }

                    // Drops mappings whose source column is missing from this result set, for
                    // example a column renamed in the source table.
                    if (!string.IsNullOrEmpty(item.SrcColumnInfo.ColumnName) && srcDt.Columns[item.SrcColumnInfo.ColumnName] == null)
                    {
                        Log.Warn($"{srcTable.TableName} 表中不存在,{item.SrcColumnInfo.ColumnName} 列");
                        DataSyncConfig.Mapping.Remove(item);
                        continue;
                    }
                }
                #endregion

                //遍历数据,获取数据集合                
                foreach (DataRow rowData in srcDt.Rows)
                {
                    //单行数据替换项集合
                    List<UpdateItem> updateItems = new List<UpdateItem>();

                    //遍历映射
                    foreach (var map in DataSyncConfig.Mapping)
                    {
                        // An empty source column marks a constant. With mappings {Src "id" → "ID"}
                        // and {Const "A" → "Line"}, a row with id 5 becomes ID=5, Line="A".
                        if (string.IsNullOrEmpty(map.SrcColumnInfo.ColumnName)) //常量插入
                        {
                            updateItems.Add(new UpdateItem(map.DstColumnInfo.ColumnName, map.ConstValue));
                        }
                        else//源数据插入
                        {
                            updateItems.Add(new UpdateItem(map.DstColumnInfo.ColumnName, rowData[map.SrcColumnInfo.ColumnName]));
                        }
                    }

                    // One array of column/value pairs per source row, in mapping order.
                    sourceDataList.Add(updateItems.ToArray());
                }




                // Two mappings that target the same column make ToDictionary throw, and the
                // caller's catch records the failure. Rows are matched on distIdKey, and the
                // result of BatchUpdateOrInsert becomes this method's result.
                return dstdb.BatchUpdateOrInsert(dstTable.TableName, sourceDataList.Select(t => t.ToDictionary(p => p.FiledName, p => p.FiledValue)).ToList(), new List<string>() { distIdKey });
            }
            return true;
        }

        #endregion

        #region  时间直接同步

        #region 时间直接同步

        /// <summary>
        /// 按时间同步,不需要创建任何临时表,上阁楼抽梯子
        /// </summary>
        /// <returns></returns>
        private bool SyncByTimeWithoutTempDb()
        {
            if (isFirst)
            {
                DBInit();
            }

            // An empty mapping fails the run without changing any Monitor counter.
            if (DataSyncConfig.Mapping == null || DataSyncConfig.Mapping.Count <= 0)
            {
                Log.Warn($"数据库同步任务:{DataSyncConfig.TaskName} 没有配置映射关系,无法执行时间同步");
                return false;
            }

            //筛选目标数据库中的时间,区间在1天至3650天的时间范围
            startTime = GetLastSyncTimeByDst() ?? this.DataSyncConfig.DatabaseSyncConfig.LastSyncTime;

            var success = false;

            // At this point startTime is the newest target time, or LastSyncTime from config when
            // none is found within 3650 days. endTime is read from the source database's clock
            // rather than the local one.
            var time = srcdb.GetDate();
            // A null clock ends the run with false and leaves the counters unchanged.
            if (time == null)
            {
                Log.Warn($"数据库同步任务:{DataSyncConfig.TaskName} 源数据库无时间戳,无法执行时间同步");
                return false;
            }
            endTime = (DateTime)time;


            // Access uses string-formatted time parameters and a single unpaged read.
            if (srcdb.DatabaseType == DatabaseType.Access)//Access 数据库需要特殊处理
            {
                success = SyncByTimeWithoutTempDbAccess();
            }
            else
            {
                success = SyncByTimeWithoutTempDbGeneric();
            }

            return success;
        }

        /// <summary>
        /// 按时间同步,其他数据库
        /// </summary>
        /// <returns></returns>
        private bool SyncByTimeWithoutTempDbGeneric()
        {
            try
            {
                // Both window bounds are bound as DateTime parameters.
                var startDtPara = srcdb.SO.GetDBParameter(srcdb.SO.GetParameterName("startDt"), startTime);
                var endDtPara = srcdb.SO.GetDBParameter(srcdb.SO.GetParameterName("endDt"), endTime);
                var dbParameters = new List<System.Data.Common.DbParameter>()
                {
                     startDtPara,
                     endDtPara
                };

                if (string.IsNullOrEmpty(DataSyncConfig.DatabaseSyncConfig?.SyncTimeColumn))
                {
                    Log.Warn($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,按标志位同步,但是标志位为空");
                    return false;
                }


                // Pages are ordered by the time column alone, which is why the first and last rows
                // of a page are logged as its range.
                var orderByClounm = DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn ?? "";
                // The window is exclusive at the start and inclusive at the end. With startTime
                // 10:00 and endTime 10:05, a row at 10:00 (already the newest in the target) is
                // skipped and a row at 10:05 is taken.
                var queryFiler = $"{GetSrcFilter()} AND {DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn} > {startDtPara.ParameterName} AND {DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn} <= {endDtPara.ParameterName}";

                // The count only sizes the loop; each page is fetched from the same time window by
                // offset.
                var ter = srcdb.SO.ExecuteScalar($"SELECT COUNT(1) FROM {DataSyncConfig.SrcTableName} WHERE {queryFiler}", dbParameters.ToArray());

                // A non-empty ErrorMessage from the count query fails the run before any paging.
                if (!string.IsNullOrEmpty($"{ter.ErrorMessage}"))
                {
                    Log.Warn($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,源数据库访问报错:{ter.ErrorMessage}");
                    Monitor.ExcuteFailCount++;
                    Monitor.ExcuteMessage = $"源数据库访问报错:{ter.ErrorMessage}";
                    return false;
                }

                if (ter == null || Decimal.Parse(ter.ReturnValue.ToString()) == 0)
                {

                    Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步 时间范围:{startTime.ToString("yyyy-MM-dd HH:mm:ss")} - {endTime.ToString("yyyy-MM-dd HH:mm:ss")} 无数据需要同步");
                    Monitor.ExcuteSucceedCount++;
                    return true;
                }

                Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步 时间范围:{startTime.ToString("yyyy-MM-dd HH:mm:ss")} - {endTime.ToString("yyyy-MM-dd HH:mm:ss")} 共有{ter.ReturnValue.ToString()}条数据需要同步");

                // Decimal division then rounding up: 7000 rows with batchSize 3000 give 3 pages,
                // at offsets 0, 3000 and 6000.
                var totalSplit = Math.Ceiling(Decimal.Parse(ter.ReturnValue.ToString()) / batchSize);
                for (int i = 0; i < totalSplit; i++)
                {
                    var srcDt = srcTable.GetTopN(batchSize, i * batchSize, queryFiler, orderByClounm, dbParameters.ToArray());
                    
                    // An empty page, such as one past rows deleted after the count, is skipped
                    // instead of failing the run.
                    if (srcDt.Rows.Count > 0)
                    {
                        if (DataSync(srcDt))
                        {
                            var minData = srcDt.Rows[0][DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn].ToString();
                            var maxData = srcDt.Rows[srcDt.Rows.Count - 1][DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn].ToString();
                            Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,同步成功,写入:{srcDt.Rows.Count} 行,范围 {minData}  -  {maxData},第{i + 1}页,数据范围,共{totalSplit}页");
                        }
                        else
                        {
                            Log.Error($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,同步失败,失败:{srcDt.Rows.Count} 行,第{i + 1}页,共{totalSplit}页,");
                            // Stops paging on the first failed page and records the run as
                            // failed.
                            Monitor.ExcuteFailCount++;
                            Monitor.ExcuteMessage = $"在插入数据时,执行失败,详情请见日志";
                            return false;
                        }
                    }
                }
                // Succeeds only when no page failed.
                Monitor.ExcuteSucceedCount++;
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步 时间同步执行失败,时间范围:{startTime.ToString("yyyy-MM-dd HH:mm:ss")} - {endTime.ToString("yyyy-MM-dd HH:mm:ss")},错误信息:{e.Message}");
                Monitor.ExcuteFailCount++;
                Monitor.ExcuteMessage = $"时间同步执行失败,详情见日志";
                return false;
            }
        }
        /// <summary>
        /// 按时间同步,Access数据库处理
        /// </summary>
        /// <returns></returns>
        private bool SyncByTimeWithoutTempDbAccess()
        { 
            try
            {
                // Unlike the generic path, both bounds are passed as "yyyy-MM-dd HH:mm:ss" strings
                // rather than DateTime values.
                var startDtPara = srcdb.SO.GetDBParameter(srcdb.SO.GetParameterName("startDt"), startTime.ToString("yyyy-MM-dd HH:mm:ss"));
                var endDtPara = srcdb.SO.GetDBParameter(srcdb.SO.GetParameterName("endDt"), endTime.ToString("yyyy-MM-dd HH:mm:ss"));
                var dbParameters = new List<System.Data.Common.DbParameter>()
                {
                     startDtPara,
                     endDtPara
                };

                // Parentheses keep an OR inside the configured filter from combining with the time
                // conditions.
                var queryFiler = $"({GetSrcFilter()}) AND {DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn} > {startDtPara.ParameterName} AND {DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn} <= {endDtPara.ParameterName}";


                // Here the count only decides between "nothing to do" and a read; it does not size
                // any paging.
                var ter = srcdb.SO.ExecuteScalar($"SELECT COUNT(1) FROM {DataSyncConfig.SrcTableName} WHERE {queryFiler}", dbParameters.ToArray());
                if (ter == null || Decimal.Parse(ter.ReturnValue.ToString()) == 0)
                {
                    Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount} 时间范围:{startTime.ToString("yyyy-MM-dd HH:mm:ss")} - {endTime.ToString("yyyy-MM-dd HH:mm:ss")} 无数据需要同步");
                    Monitor.ExcuteSucceedCount++;
                    return true;
                }

                Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount} 时间范围:{startTime.ToString("yyyy-MM-dd HH:mm:ss")} - {endTime.ToString("yyyy-MM-dd HH:mm:ss")} 共有{ter.ReturnValue.ToString()}条数据需要同步");

                // Reads every matching row in one query, with no paging and no ordering.
                var data = srcdb.SO.ReadDataTable($"SELECT * FROM {DataSyncConfig.SrcTableName} WHERE {queryFiler}", dbParameters.ToArray());
                if (DataSync(data))//同步源数据库
                {
                      Log.Info($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,同步成功,写入:{data.Rows.Count} 行");
                }
                else
                {
                    Log.Error($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}次同步,同步失败,失败:{data.Rows.Count} 行");
                    Monitor.ExcuteFailCount++;
                    Monitor.ExcuteMessage = $"在插入数据时,执行失败,详情请见日志";
                    return false;
                }
                // Counted as succeeded only when DataSync returned true.
                Monitor.ExcuteSucceedCount++;
                return true;
            }
            catch (Exception e)
            {
                Monitor.ExcuteFailCount++;
                Log.Error($"数据库同步任务:{DataSyncConfig.TaskName} 正在执行第{Monitor.TotalExcuteCount}  时间同步执行失败,时间范围:{startTime.ToString("yyyy-MM-dd HH:mm:ss")} - {endTime.ToString("yyyy-MM-dd HH:mm:ss")},错误信息:{e.Message}");
                return false;
            }
        }
        /// <summary>
        /// 通过目标库查询上次同步的最后时间
        /// </summary>
        private DateTime? GetLastSyncTimeByDst()
        {
            // Widening windows, counted back from today's local midnight. If the newest target row
            // is 5 days old, the 1-day query finds nothing and the 7-day query returns it. Nothing
            // within 3650 days yields null.
            int[] RangeArray = new int[4] { 1, 7, 30, 3650 };
            for (int i = 0; i < RangeArray.Length; i++)
            {
                // The target time column is the mapping partner of SyncTimeColumn.
                var dstSyncTimeColumnName = DataSyncConfig.Mapping.FirstOrDefault(t => t.SrcColumnInfo.ColumnName == DataSyncConfig.DatabaseSyncConfig.SyncTimeColumn)?.DstColumnInfo.ColumnName;
                var paraStart = dstdb.SO.GetDBParameter(dstdb.SO.GetParameterName("startTime"), DateTime.Now.Date.AddDays(-RangeArray[i]));
                string sql = $"SELECT MAX({dstSyncTimeColumnName}) FROM {DataSyncConfig.DstTableName} where {GetDstFilter()} AND {dstSyncTimeColumnName} > {paraStart.ParameterName}";
                var dbParameters = new List<System.Data.Common.DbParameter>()
                {
                     paraStart
                };

                var ter = dstdb.SO.ExecuteScalar(sql, dbParameters.ToArray()); //开启执行

                // MAX over no matching rows returns DBNull, which moves the loop on to the next,
                // wider window.
                if (ter.ReturnValue != DBNull.Value && ter.ReturnValue != null)
                {

                    // Parsed from the value's string form using the current culture.
                    return DateTime.Parse(ter.ReturnValue.ToString());
                }
            }
            return null;
        }
        #endregion 
        #endregion
    }
}
