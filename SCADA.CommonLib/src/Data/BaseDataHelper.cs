/*
 * Runs SQL against a database through provider objects that subclasses supply: the connection,
 * command, adapter and parameter. Most statement errors are wrapped in an ExecuteResult instead of
 * being thrown. Single-statement methods open a fresh connection per call. Batch overloads run
 * many statements or parameter sets and tally passes and failures in a DataBaseUpProcess; its
 * timer raises periodic ProcessReport events, and CompletedProcess stops the timer and raises
 * ProcessCompleted. Helper methods build column lists, SET clauses and AND filters with numbered
 * parameters, and connection strings are logged with password values masked.
 */
using Microsoft.Data.SqlClient;
using SCADA.CommonLib.Data.DIL;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// Subclasses must return provider objects from the four abstract factories; the query methods
    /// call GetConnection again for each operation rather than holding a connection on the
    /// instance.
    /// </summary>
    public abstract class BaseDataHelper : IDataHelper
    {
        /// <summary>
        /// Settable after construction, in which case the constructor's Unix backslash rewrite is
        /// not applied to the new value.
        /// </summary>
        public string ConnectString { get; set; }

        /// <summary>
        /// Created in the constructor from the runtime type of the instance, which is the concrete
        /// subclass.
        /// </summary>
        protected log4net.ILog log;
        /// <summary>
        /// Cleared at the start of each batch overload that tracks its progress in a
        /// DataBaseUpProcess.
        /// </summary>
        public List<SqlErrorInfo> ExecuteErrorList = new List<SqlErrorInfo>();
        /// <summary>
        /// On Unix every backslash becomes a forward slash, e.g. "data\a.db" turns into
        /// "data/a.db".
        /// </summary>
        public BaseDataHelper(string cnnStr)
        {
            log = LoggerHelper.Logger.CreateLogger(this.GetType());
            // Only Unix platforms get the separator rewrite; on any other platform the string is
            // stored exactly as given.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                ConnectString = cnnStr.Replace(@"\", @"/");
            }
            else
            {
                ConnectString = cnnStr;
            }
        }

        /// <summary>
        /// The public methods obtain fresh objects from these factories on each call; none of them
        /// is cached on the instance.
        /// </summary>
        public abstract DbConnection GetConnection();

        public abstract DbCommand GetCommand();

        public abstract DbDataAdapter GetDataAdapter();

        /// <summary>
        /// Used by the insert, update and filter builders to create one parameter per item from its
        /// generated name and the item's value.
        /// </summary>
        public abstract DbParameter GetDBParameter(string parameterName, object value);

        public virtual string GetParameterName(string parameterName)
        {
            return "@" + parameterName;
        }

        #region 事件定义及触发

        /// <summary>
        /// ProcessReport and ProcessCompleted relay the events of a batch call's DataBaseUpProcess;
        /// ExecuteError carries per-statement failures from the batch overloads and from the
        /// parameterised ReadDataTable.
        /// </summary>
        public event ProcessReportEventHandler ProcessReport;
        public event ExecuteErrorEventHandler ExecuteError;
        public event ProcessCompletedEventHandler ProcessCompleted;

        #endregion

        #region 实现接口IDataHelper

        /// <summary>
        /// 直接用SQL语句更新DataBase
        /// </summary>
        /// <param name="sqlStr">Sql语句</param>
        /// <returns>影响的行数</returns>
        public ExecuteResult ExecuteNonQuery(string sqlStr)
        {
            // Runs one text statement inside its own transaction and reports success or the caught
            // exception in the result; Open and BeginTransaction run outside the try, so their
            // exceptions reach the caller.
            ExecuteResult executeResult = new ExecuteResult();
            using (DbConnection dbConnection = GetConnection())
            {
                dbConnection.Open();
                using (DbTransaction dbTransaction = dbConnection.BeginTransaction())
                {
                    using (DbCommand dbCommand = GetCommand())
                    {
                        dbCommand.Transaction = dbTransaction;
                        try
                        {
                            dbCommand.CommandType = CommandType.Text;
                            dbCommand.Connection = dbConnection;
                            dbCommand.CommandText = sqlStr;
                            dbCommand.ExecuteNonQuery();
                            executeResult.IsSucceed = true;
                        }
                        catch (Exception ex)
                        {
                            log.Error("SQL执行错误:" + sqlStr);

                            log.Error(ex);
                            executeResult.IsSucceed = false;
                            executeResult.ErrorMessage = ex;
                        }
                        // Commit runs after both the success and the failure path and nothing is
                        // rolled back, so IsSucceed is what tells the caller the statement failed.
                        if (dbTransaction != null)
                            dbTransaction.Commit();
                        return executeResult;
                    }
                }
            }
        }

        /// <summary>
        /// 直接用SQL语句更新DataBase
        /// </summary>
        /// <param name="sqlStr">Sql语句</param>
        /// <returns>影响的行数</returns>
        public ExecuteResult ExecuteNonQuery(string sqlStr, params DbParameter[] @params)
        {
            // Unlike the overload without parameters, this one uses no transaction and opens the
            // connection inside the try, so an Open failure is also returned as a failed result.
            ExecuteResult executeResult = new ExecuteResult();
            using (DbConnection cnn = GetConnection())
            {
                using (DbCommand cmd = GetCommand())
                {
                    try
                    {
                        for (short i = 0; i < @params.Length; i++)
                        {
                            // Input parameters whose Value is null are sent as DBNull typed as
                            // string, so a parameter with a null Value becomes NULL in the
                            // statement; output and return-value parameters pass through
                            // unchanged.
                            if (@params[i].Value == null && @params[i].Direction == ParameterDirection.Input)
                            {
                                @params[i].DbType = DbType.String;
                                @params[i].Value = DBNull.Value;
                            }
                            cmd.Parameters.Add(@params[i]);
                        }
                        cmd.Connection = cnn;
                        cmd.CommandText = sqlStr;
                        cnn.Open();
                        cmd.ExecuteNonQuery();
                        executeResult.IsSucceed = true;
                    }
                    catch (Exception ex)
                    {
                        // On failure each parameter is logged as name:value, one per line, after
                        // the statement text.
                        if (@params != null && @params.Length > 0)
                        {
                            log.Error("SQL执行错误:" + sqlStr + ",参数:" + string.Join("\r\n", @params.Select(t =>
                            {
                                return $"{t.ParameterName}:{t.Value}";
                            })));
                        }
                        else
                        {
                            log.Error("SQL执行错误:" + sqlStr);
                        }
                        log.Error(ex);
                        executeResult.IsSucceed = false;
                        executeResult.ErrorMessage = ex;
                    }
                    finally
                    {
                        // Clearing detaches the caller's parameter objects from this command so
                        // that they can be added to another command afterwards.
                        cmd.Parameters.Clear();
                    }
                    return executeResult;
                }
            }
        }

        /// <summary>
        /// Runs one statement once for each parameter set, splitting the sets across parallel tasks
        /// that share pass and fail counters through Interlocked and mirror them into the tracker.
        /// The result is a success only when no failure was counted; otherwise the message holds
        /// the pass and fail counts.
        /// </summary>
        public ExecuteResult ExecuteNonQuery(string sqlStr, List<List<DbParameter>> @params)
        {
            ExecuteErrorList.Clear();
            // Constructing the tracker starts its report timer, so ProcessReport can fire while
            // the tasks run until CompletedProcess stops it.
            DataBaseUpProcess dbup = new DataBaseUpProcess();
            dbup.ProcessReport -= RaiseReportProcess;
            dbup.ProcessCompleted -= RaiseCompletedProcess;
            dbup.ProcessReport += RaiseReportProcess;
            dbup.ProcessCompleted += RaiseCompletedProcess;
            dbup.Total = @params.Count;
            int failCount = 0;
            int passNum = 0;
            List<WaitHandle> waitHandles = new List<WaitHandle>();
            // Partition count: one for a SQLiteHelper; for other providers 5 above 5,000 sets, 10
            // above 50,000 and 20 above 1,000,000. For example, 60,000 sets on another provider
            // give 10 tasks of 6,000 sets each.
            int songNum = 1;
            if (!(this is SQLiteHelper))
            {
                if (@params.Count > 1000000)
                {
                    songNum = 20;
                }
                else if (@params.Count > 50000)
                {
                    songNum = 10;
                }
                else if (@params.Count > 5000)
                {
                    songNum = 5;
                }
            }
            // Sets are dealt round-robin, so set i goes to partition i % songNum; with 5
            // partitions, sets 0, 5 and 10 all belong to the first task.
            List<List<DbParameter>>[] paramsList = new List<List<DbParameter>>[songNum];
            for (int i = 0; i < @params.Count; i++)
            {
                // A partition's list is created the first time a set is dealt to it.
                if (paramsList[i % songNum] == null)
                {
                    paramsList[i % songNum] = new List<List<DbParameter>>();
                }
                paramsList[i % songNum].Add(@params[i]);
            }

            Task[] tasks = new Task[songNum];

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            for (int i2 = 0; i2 < paramsList.Length; i2++)
            {
                // Copy of the loop index for the lambda; capturing i2 directly would let the tasks
                // read its later values.
                int g = i2;

                Task task = Task.Run(() =>
                {
                    try
                    {
                        // Each task owns its connection, which is disposed when the task body
                        // ends.
                        using var cnn = GetConnection();
                        DbTransaction transaction = null;
                        try
                        {
                            cnn.Open();
                            // Only SQLite runs its partition inside a transaction, which is
                            // committed after the loop; other providers execute each set without
                            // an explicit transaction.
                            if ((this is SQLiteHelper))
                            {
                                transaction = cnn.BeginTransaction();
                            }
                        }
                        catch (Exception ex)
                        {
                            log.Error($"连接打开失败,{ex}");
                            // An open failure counts as a single failure for the whole partition,
                            // and none of that partition's sets are executed or counted.
                            dbup.FailNum = Interlocked.Increment(ref failCount);
                            return;
                        }

                        foreach (List<DbParameter> dbparams in paramsList[g])
                        {
                            using var cmd = GetCommand();
                            cmd.Transaction = transaction;
                            cmd.Connection = cnn;
                            cmd.CommandText = sqlStr;
                            // The set's own parameter objects are attached here and cleared again
                            // in finally, so the same objects are free again once the set has run.
                            cmd.Parameters.AddRange(dbparams.ToArray());
                            try
                            {
                                // If the connection is no longer open, the set is counted as
                                // failed without being executed.
                                if (cnn.State == ConnectionState.Open)
                                {
                                    cmd.ExecuteNonQuery();
                                    dbup.PassNum= Interlocked.Increment(ref passNum);
                                }
                                else
                                {
                                    dbup.FailNum = Interlocked.Increment(ref failCount);
                                }
                            }
                            catch (Exception ex)
                            {
                                dbup.FailNum = Interlocked.Increment(ref failCount);
                                // The lock keeps log entries from different tasks apart and raises
                                // ExecuteError one at a time; it is the same monitor that the
                                // tracker's timer tick and CompletedProcess take.
                                lock (dbup)
                                {
                                    if (dbparams?.Count > 0)
                                    {
                                        log.Error($"{ex.Message},\r\n SQL:" + sqlStr + ",参数:" + string.Join("\r\n", dbparams.Select(t =>
                                        {
                                            return $"{t.ParameterName}:{t.Value}";
                                        })));
                                    }
                                    else
                                    {
                                        log.Error(ex.Message, ex);
                                    }
                                    RaiseExecuteError(new SqlErrorInfo(null, ex.Message, ex));
                                }
                            }
                            finally
                            {
                                cmd.Parameters.Clear();
                                // Progress is recomputed from both shared counters after every
                                // set, whether that set passed or failed.
                                dbup.ExecuteProcess = passNum + failCount;
                            }
                        }

                        if (transaction != null)
                        {
                            transaction.Commit();
                        }
                    }
                    catch (Exception e)
                    {
                        // 处理触发的异常。
                        log.Error($"连接创建失败,{e}");
                    }
                });
                tasks[i2] = task;
            }

            // Each task catches its own exceptions, so WaitAll returns once every partition has
            // finished.
            Task.WaitAll(tasks);

            stopwatch.Stop();
            // Stops the report timer and raises ProcessCompleted while the handlers are still
            // attached; they are detached only afterwards.
            dbup.CompletedProcess();
            dbup.ProcessReport -= RaiseReportProcess;
            dbup.ProcessCompleted -= RaiseCompletedProcess;
            // The log line reports the elapsed time together with the final pass and fail counts.
            log.Info($"批量操作完成,耗时 {stopwatch.Elapsed},成功{dbup.PassNum}条,失败{dbup.FailNum}");
            if (dbup.FailNum == 0)
            {

                return new ExecuteResult() { IsSucceed = true };
            }
            else
            {
                log.Error("批量操作完成有失败,sql:" + sqlStr);
                return new ExecuteResult() { IsSucceed = false, ErrorMessage = string.Format("成功{0}条,失败{1}", dbup.PassNum, dbup.FailNum) };
            }
        }

        /// <summary>
        /// 带事务更新数据
        /// </summary>
        /// <param name="cmdList">DbCommand列表</param>
        /// <returns></returns>
        public ExecuteResult ExecuteNonQuery(List<DbCommand> cmdList)
        {
            // Holding the instance lock serialises this overload with the other locked batch
            // overloads on the same helper.
            lock (this)
            {
                ExecuteErrorList.Clear();
                DataBaseUpProcess dbup = new DataBaseUpProcess();
                dbup.ProcessReport += RaiseReportProcess;
                dbup.ProcessCompleted += RaiseCompletedProcess;
                dbup.Total = cmdList.Count;
                // All commands share one connection and one transaction. Each is executed in list
                // order and its parameters are cleared whether it passed or failed. A failure is
                // counted, raised through ExecuteError and logged without stopping the loop.
                using (DbConnection dbConnection = GetConnection())
                {
                    try
                    {
                        dbConnection.Open();
                    }
                    catch
                    {
                        // When the connection cannot open, the tracker is completed so its timer
                        // stops, and the exception is then rethrown to the caller.
                        dbup.CompletedProcess();
                        throw;
                    }
                    DbTransaction dbTransaction = dbConnection.BeginTransaction();
                    foreach (DbCommand dbCommand in cmdList)
                    {
                        // Each caller-supplied command is rebound to this connection and
                        // transaction, replacing whatever it was bound to before.
                        dbCommand.Transaction = dbTransaction;
                        dbCommand.Connection = dbConnection;
                        try
                        {
                            dbCommand.ExecuteNonQuery();
                            dbCommand.Parameters.Clear();
                            dbup.PassNum++;
                        }
                        catch (Exception exp)
                        {
                            // The parameters are cleared on this path too, so every command comes
                            // back to the caller with an empty parameter collection.
                            dbup.FailNum++;
                            dbCommand.Parameters.Clear();
                            RaiseExecuteError(new SqlErrorInfo(null, exp.Message, exp));
                            log.Error("SQL执行错误:" + dbCommand.CommandText);
                            log.Error(exp);
                        }
                        //更新上传状态
                        dbup.ExecuteProcess++;
                    }

                    // The commit runs even when some commands failed, so the ones that passed are
                    // kept.
                    if (dbTransaction != null)
                        dbTransaction.Commit();
                }
                dbup.CompletedProcess();
                dbup.ProcessReport -= RaiseReportProcess;
                dbup.ProcessCompleted -= RaiseCompletedProcess;
                if (dbup.FailNum == 0)
                {
                    // AffectedRows counts commands that succeeded, not rows changed; three passing
                    // commands give 3 whatever their row counts were.
                    return new ExecuteResult() { IsSucceed = true, AffectedRows = dbup.PassNum };
                }
                else
                {
                    return new ExecuteResult() { IsSucceed = false, ErrorMessage = string.Format("成功{0}条,失败{1}", dbup.PassNum, dbup.FailNum) };
                }

            }

        }

        /// <summary>
        /// 批量执行带参数的sql
        /// </summary>
        /// <param name="sqls">sql列表</param>
        /// <param name="parameterGourps">每条sql对应的参数</param>
        /// <returns></returns>
        public ExecuteResult ExecuteNonQuery(List<string> sqls, List<DbParameter[]> parameterGourps)
        {
            // Pairs sqls[i] with parameterGourps[i] by index on one connection and one reused
            // command whose parameters are cleared before each statement; with no transaction,
            // each statement takes effect on its own.
            lock (this)
            {
                ExecuteErrorList.Clear();
                DataBaseUpProcess dbup = new DataBaseUpProcess();
                dbup.ProcessReport += RaiseReportProcess;
                dbup.ProcessCompleted += RaiseCompletedProcess;
                dbup.Total = sqls.Count;
                using (DbConnection dbConnection = GetConnection())
                {
                    try
                    {
                        dbConnection.Open();
                    }
                    catch
                    {
                        dbup.CompletedProcess();
                        throw;
                    }
                    using (DbCommand dbCommand = GetCommand())
                    {
                        dbCommand.Connection = dbConnection;
                        for (int i = 0; i < sqls.Count; i++)
                        {
                            string sql = sqls[i];
                            try
                            {
                                dbCommand.CommandText = sql;
                                dbCommand.Parameters.Clear();
                                // parameterGourps needs an entry for every statement; a missing or
                                // null group throws inside the try and is counted as that
                                // statement's failure.
                                for (short j = 0; j <= parameterGourps[i].Length - 1; j++)
                                {
                                    DbParameter[] parameters = parameterGourps[i];
                                    if (parameters[j].Value == null && parameters[j].Direction == ParameterDirection.Input)
                                    {
                                        parameters[j].DbType = DbType.String;
                                        parameters[j].Value = DBNull.Value;
                                    }
                                    dbCommand.Parameters.Add(parameters[j]);
                                }
                                dbCommand.ExecuteNonQuery();
                                dbup.PassNum++;
                            }
                            catch (Exception exp)
                            {
                                dbup.FailNum++;
                                log.Error("SQL执行错误:" + dbCommand.CommandText);
                                log.Error(exp);
                                // Passes the failing SQL text as the third argument, where the
                                // DbCommand overload passes the exception.
                                RaiseExecuteError(new SqlErrorInfo(null, exp.Message, sql));
                            }
                            //更新上传状态
                            dbup.ExecuteProcess++;
                        }
                        dbup.CompletedProcess();

                        dbup.ProcessReport -= RaiseReportProcess;
                        dbup.ProcessCompleted -= RaiseCompletedProcess;
                        if (dbup.FailNum == 0)
                        {
                            return new ExecuteResult() { IsSucceed = true };
                        }
                        else
                        {
                            return new ExecuteResult() { IsSucceed = false, ErrorMessage = string.Format("成功{0}条,失败{1}", dbup.PassNum, dbup.FailNum) };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 批量执行sql
        /// </summary>
        /// <param name="sqlStr">sql列表</param>
        /// <returns></returns>
        public ExecuteResult ExecuteNonQuery(List<string> sqlStr)
        {
            // Runs each string in order on one connection with a reused command, no parameters and
            // no transaction; a failing statement is logged, raised and counted, and the loop
            // moves on to the next.
            lock (this)
            {
                ExecuteErrorList.Clear();
                DataBaseUpProcess dbup = new DataBaseUpProcess();
                dbup.ProcessReport += RaiseReportProcess;
                dbup.ProcessCompleted += RaiseCompletedProcess;
                dbup.Total = sqlStr.Count;
                using (DbConnection dbConnection = GetConnection())
                {
                    try
                    {
                        dbConnection.Open();
                    }
                    catch
                    {
                        dbup.CompletedProcess();
                        throw;
                    }
                    using (DbCommand dbCommand = GetCommand())
                    {
                        dbCommand.Connection = dbConnection;
                        foreach (string sql in sqlStr)
                        {
                            try
                            {
                                dbCommand.CommandText = sql;
                                dbCommand.ExecuteNonQuery();
                                dbup.PassNum++;
                            }
                            catch (Exception exp)
                            {
                                dbup.FailNum++;
                                log.Error("SQL执行错误:" + dbCommand.CommandText);
                                log.Error(exp);
                                RaiseExecuteError(new SqlErrorInfo(null, exp.Message, sql));
                            }
                            //更新上传状态
                            dbup.ExecuteProcess++;
                        }
                        dbup.CompletedProcess();

                        dbup.ProcessReport -= RaiseReportProcess;
                        dbup.ProcessCompleted -= RaiseCompletedProcess;
                        if (dbup.FailNum == 0)
                        {
                            return new ExecuteResult() { IsSucceed = true };
                        }
                        else
                        {
                            return new ExecuteResult() { IsSucceed = false, ErrorMessage = string.Format("成功{0}条,失败{1}", dbup.PassNum, dbup.FailNum) };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 直接用SQL语句查询DataBase 返回第一行第一列的数据
        /// </summary>
        /// <param name="sqlStr">Sql语句</param>
        /// <returns>数据</returns>
        public ExecuteResult<object> ExecuteScalar(string sqlStr)
        {
            // Captured before Open, so the catch block can log the masked connection string even
            // when opening fails.
            string dbConnStr = String.Empty;
            using (DbConnection dbConnection = GetConnection())
            {
                using (DbCommand dbCommand = GetCommand())
                {
                    try
                    {
                        dbConnStr = dbConnection.ConnectionString;
                        dbCommand.Connection = dbConnection;
                        dbCommand.CommandText = sqlStr;
                        dbConnection.Open();
                        // The scalar object becomes an ExecuteResult<object> through an implicit
                        // conversion defined on that type.
                        ExecuteResult<object> executeResult = dbCommand.ExecuteScalar();

                        return executeResult;
                    }
                    catch (Exception ex)
                    {
                        log?.Error(string.Format("SQL执行错误:{0},\r\nSQL:{1},\r\n连接:{2}", ex, sqlStr, MaskConnectionString(dbConnStr)));
                        return new ExecuteResult<object>()
                        {
                            IsSucceed = false,
                            ErrorMessage = ex,
                            ReturnValue = null
                        };
                    }
                }
            }
        }

        /// <summary>
        /// 直接用SQL语句查询DataBase 返回第一行第一列的数据
        /// </summary>
        /// <param name="sqlStr">Sql语句</param>
        /// <returns>数据</returns>
        public ExecuteResult<object> ExecuteScalar(string sqlStr, params DbParameter[] @params)
        {
            using (DbConnection dbConnection = GetConnection())
            {
                using (DbCommand dbCommand = GetCommand())
                {
                    try
                    {
                        // A null or empty array simply adds no parameters.
                        if (@params != null && @params.Length > 0)
                        {
                            for (short i = 0; i <= @params.Length - 1; i = (short)(i + 1))
                            {
                                if (@params[i].Value == null && @params[i].Direction == ParameterDirection.Input)
                                {
                                    @params[i].DbType = DbType.String;
                                    @params[i].Value = DBNull.Value;
                                }
                                dbCommand.Parameters.Add(@params[i]);
                            }
                        }
                        dbCommand.Connection = dbConnection;
                        dbCommand.CommandText = sqlStr;
                        dbConnection.Open();
                        return dbCommand.ExecuteScalar();
                    }
                    catch (Exception ex)
                    {
                        if (@params != null && @params.Length > 0)
                        {
                            log.Error(string.Format("SQL执行错误:{0},\r\n", ex) + "SQL:" + sqlStr + ",\r\n参数:" + string.Join("\r\n", @params.Select(t => { return $"{t.ParameterName}:{t.Value}"; }))
+ "\r\n连接:" + MaskConnectionString(dbConnection.ConnectionString));
                        }
                        else
                        {
                            log.Error(string.Format("SQL执行错误:{0},\r\n", ex) + "SQL:" + sqlStr + "\r\n连接:" + MaskConnectionString(dbConnection.ConnectionString));
                        }
                        return new ExecuteResult<object>()
                        {
                            IsSucceed = false,
                            ErrorMessage = ex,
                            ReturnValue = null
                        };
                    }
                    finally
                    {
                        dbCommand.Parameters.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Fills a DataSet whose one table is named newtable; there is no catch here, so connection
        /// and query errors propagate, whereas ReadDataTable returns null.
        /// </summary>
        public DataSet ReadDataSet(string sqlStr)
        {
            using (DbConnection dbConnection = GetConnection())
            {
                using (DbCommand dbCommand = GetCommand())
                {
                    using (DbDataAdapter dbAdapter = GetDataAdapter())
                    {
                        using (DataSet newSet = new DataSet())
                        {
                            dbConnection.Open();
                            dbCommand.Connection = dbConnection;
                            dbCommand.CommandText = sqlStr;
                            dbAdapter.SelectCommand = dbCommand;
                            dbAdapter.Fill(newSet, "newtable");
                            dbConnection.Close();
                            return newSet;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// SQLite commands are read through DataReaderToDataTable and other providers through their
        /// adapter; either way a failure is logged with the masked connection string and null is
        /// returned.
        /// </summary>
        public DataTable ReadDataTable(string sqlStr)
        {
            using (DbConnection dbConnection = GetConnection())
            {
                using (DbCommand dbCommand = GetCommand())
                {
                    try
                    {
                        DataTable dataTable = new DataTable();
                        using (DataSet dataSet = new DataSet())
                        {
                            dbConnection.Open();
                            dbCommand.Connection = dbConnection;
                            dbCommand.CommandText = sqlStr;
                            // This branch bypasses the adapter, so column types come from the
                            // types the reader reports for its fields.
                            if (dbCommand is SQLiteCommand)
                            {
                                using (DbDataReader reader = dbCommand.ExecuteReader())
                                {
                                    dataTable = DataReaderToDataTable(reader);
                                }
                                return dataTable;
                            }
                            else
                            {
                                using (DbDataAdapter dbAdapter = GetDataAdapter())
                                {
                                    dbAdapter.SelectCommand = dbCommand;
                                    dbAdapter.Fill(dataSet, "newtable");
                                    return dataSet.Tables["newtable"];
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        log.Error(string.Format("SQL执行错误:{0},\r\nSQL:{1}", ex, sqlStr));
                        log.Error("constr:" + MaskConnectionString(dbConnection.ConnectionString));
                        return null;
                    }
                }
            }
        }

        public DataTable ReadDataTable(string sqlStr, params DbParameter[] @params)
        {
            // Delegates with CommandType.Text, so the string is treated as a plain statement.
            return ReadDataTable(sqlStr, CommandType.Text, @params);
        }

        /// <summary>
        /// Besides binding parameters, this overload lets the caller choose the command type, such
        /// as StoredProcedure, and it also raises ExecuteError on failure.
        /// </summary>
        public DataTable ReadDataTable(string sqlStr, CommandType commandType, params DbParameter[] @params)
        {
            using (DbConnection dbConnection = GetConnection())
            {
                using (DbCommand dbCommand = GetCommand())
                {
                    using (DbDataAdapter dbAdapter = GetDataAdapter())
                    {
                        try
                        {
                            if (@params != null)
                            {
                                for (short i = 0; i <= @params.Length - 1; i = (short)(i + 1))
                                {
                                    if (@params[i].Value == null && @params[i].Direction == ParameterDirection.Input)
                                    {
                                        @params[i].DbType = DbType.String;
                                        @params[i].Value = DBNull.Value;
                                    }
                                    dbCommand.Parameters.Add(@params[i]);
                                }
                            }
                            using (DataSet dataSet = new DataSet())
                            {
                                dbConnection.Open();
                                DbTransaction tran = null;
                                // A SqlConnection read runs inside a transaction bound to the
                                // command and committed after Fill; other providers read without
                                // one.
                                if (dbConnection is SqlConnection)
                                {
                                    tran = dbConnection.BeginTransaction();
                                    dbCommand.Transaction = tran;
                                }
                                dbCommand.Connection = dbConnection;
                                dbCommand.CommandType = commandType;
                                dbCommand.CommandText = sqlStr;
                                if (dbCommand is SQLiteCommand)
                                {
                                    DataTable dt = null;
                                    using (DbDataReader reader = dbCommand.ExecuteReader())
                                    {
                                        dt = DataReaderToDataTable(reader);
                                    }
                                    return dt;
                                }
                                else
                                {
                                    dbAdapter.SelectCommand = dbCommand;
                                    dbAdapter.Fill(dataSet, "newtable");
                                    if (tran != null)
                                    {
                                        tran.Commit();
                                    }
                                    return dataSet.Tables["newtable"];
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            RaiseExecuteError(new SqlErrorInfo(null, ex.Message, ex));
                            log.Error(string.Format("SQL执行错误:{0},SQL{1}", ex, sqlStr));
                            log.Error("constr:" + MaskConnectionString(dbConnection.ConnectionString));
                            return null;
                        }
                        finally
                        {
                            dbCommand.Parameters.Clear();
                        }
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// SqlDataReader转DataTable
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public DataTable DataReaderToDataTable(DbDataReader dr)
        {
            // Walks every result set the reader returns, adding each set's columns to the same
            // table and appending its rows, so a single-result query yields a table with exactly
            // its columns and rows.
            DataTable datatable = new DataTable();
            do
            {
                for (int i = 0; i < dr.FieldCount; i++)
                {
                    datatable.Columns.Add(dr.GetName(i), dr.GetFieldType(i));
                }
                while (dr.Read())
                {
                    // GetValues fills the array in column order, which matches the order in which
                    // the columns were added.
                    object[] objArray = new object[dr.FieldCount];
                    dr.GetValues(objArray);
                    datatable.Rows.Add(objArray);
                }
            }
            while (dr.NextResult());

            return datatable;
        }

        /// <summary>
        /// 快速插入
        /// </summary>
        /// <param name="dstTableName"></param>
        /// <param name="srcdt"></param>
        public virtual void BulkInsert(string dstTableName, System.Data.DataTable srcdt)
        {
            // The base versions of both overloads throw NotImplementedException; bulk insert works
            // only through a subclass override.
            throw new NotImplementedException();
        }

        public virtual void BulkInsert(string dstTableName, List<UpdateItem[]> src)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// These three raisers forward to this helper's subscribers, and nothing happens when there
        /// are none.
        /// </summary>
        private void RaiseReportProcess(DataBaseUpProcess dbup)
        {
            ProcessReport?.Invoke(dbup);

        }

        private void RaiseCompletedProcess(DataBaseUpProcess dbup)
        {
            ProcessCompleted?.Invoke(dbup);
        }

        private void RaiseExecuteError(SqlErrorInfo sqlErrorInfo)
        {
            ExecuteError?.Invoke(sqlErrorInfo);
        }

        /// <summary>
        /// Parses the string as generic key/value pairs and replaces any password or pwd value with
        /// asterisks. DbConnectionStringBuilder looks up keys without regard to case, so Password
        /// and PWD also match. A string that cannot be parsed yields an empty string.
        /// </summary>
        private static string MaskConnectionString(string cnnStr)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
                builder.ConnectionString = cnnStr;
                foreach (string key in new[] { "password", "pwd" })
                {
                    if (builder.ContainsKey(key))
                    {
                        builder[key] = "******";
                    }
                }
                return builder.ConnectionString;
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 获取将值插入数据库的sql片段
        /// </summary>
        /// <param name="updateItems"></param>
        /// <param name="filedString">输出字段名片段，例如a,b,c</param>
        /// <param name="valuesString">输出值片段，例如@p1,@p2,@p3</param>
        internal void GetInsertString(IEnumerable<UpdateItem> updateItems, out string filedString, out string valuesString, out List<DbParameter> Parameters)
        {
            // Items map to p1, p2 and so on in order; items a=1 and b=2 under the base
            // GetParameterName give filedString a,b, valuesString @p1,@p2 and two parameters, and
            // an empty sequence leaves both strings empty.
            filedString = "";
            valuesString = "";
            Parameters = new List<DbParameter>();
            for (int i = 0; i <= updateItems.Count() - 1; i++)
            {
                string parameterName = GetParameterName($"p{(i + 1)}");
                filedString = filedString + GetFiledName(updateItems.ElementAt(i).FiledName);
                valuesString = valuesString + parameterName;
                Parameters.Add(GetDBParameter(parameterName, updateItems.ElementAt(i).FiledValue));
                //非尾字段
                if (i < updateItems.Count() - 1)
                {
                    filedString += ",";
                    valuesString += ",";
                }
            }
        }

        /// <summary>
        /// 获取更新sql语句，例如a=@p1,b=p2,c=@p3
        /// </summary>
        /// <param name="updateItems"></param>
        /// <param name="parameters"></param>
        /// <param name="parameterIndex">参数下标</param>
        /// <returns></returns>
        internal string GetUpdateString(IEnumerable<UpdateItem> updateItems, out List<DbParameter> parameters, int parameterIndex = 1)
        {
            // Numbering starts at parameterIndex, so names can follow others already in use; items
            // a and b with parameterIndex 3 give a=@p3,b=@p4. The trailing comma is trimmed, and
            // an empty sequence returns an empty string.
            string strsql = "";
            parameters = new List<DbParameter>();
            foreach (var item in updateItems)
            {
                var parameterName = GetParameterName($"p{(parameterIndex++)}");
                strsql += GetFiledName(item.FiledName) + "=" + parameterName + ",";
                parameters.Add(GetDBParameter(parameterName, item.FiledValue));
            }
            //除去末尾的“，”
            if (strsql.Length > 1)
                strsql = strsql.Remove(strsql.Length - 1);

            return strsql;
        }

        internal void GetFilterString(IEnumerable<UpdateItem> selectFilterItems, out string filterString, out List<DbParameter> Parameters, int parameterIndex = 1)
        {
            // Starts from the always-true 1 = 1 so each item can be appended with AND, and no
            // items means no filtering; items a and b with parameterIndex 1 give 1 = 1 AND a=@p1
            // AND b=@p2.
            filterString = "1 = 1";
            Parameters = new List<DbParameter>();
            foreach (var item in selectFilterItems)
            {
                var parameterName = GetParameterName($"p{(parameterIndex++)}");
                filterString += " AND " + GetFiledName(item.FiledName) + "=" + parameterName;
                Parameters.Add(GetDBParameter(parameterName ?? "", item.FiledValue));
            }
        }

        /// <summary>
        /// Every builder passes field names through here; the base returns the name unchanged, and
        /// an override changes how names appear in the generated SQL.
        /// </summary>
        public virtual string GetFiledName(string filedString)
        {
            return filedString;
        }

        /// <summary>
        /// Returns an empty string unless a subclass overrides it.
        /// </summary>
        internal virtual string GetLastRowIdStr()
        {
            return "";
        }


        /// <summary>
        /// 执行sql
        /// </summary>
        /// <param name="sqlStr">sql语句</param>
        /// <param name="params">参数列表</param>
        /// <param name="errorCallback">执行错误回调</param>
        /// <returns></returns>
        public ExecuteResult ExecuteNonQuery(string sqlStr, List<List<DbParameter>> @params, Action<object, Exception> errorCallback)
        {
            // Executes the statement once per parameter set on one connection, committing each
            // page of 2,000 sets as one transaction. A failing set is reported to errorCallback
            // with its zero-based position in @params and then skipped. Only failures outside
            // individual sets, such as opening the connection or committing, make IsSucceed false.
            ExecuteResult executeResult = new ExecuteResult();
            executeResult.IsSucceed = true;

            const int size = 2000;
            // For example, 4,500 sets give pageCount 3; the pages start at positions 0, 2,000 and
            // 4,000, and the last holds 500 sets.
            decimal pageCount = Math.Ceiling(@params.Count / (decimal)size);
            int paramIndex = 0;
            try
            {
                using (var cnn = GetConnection())
                {
                    // The command comes from the connection's CreateCommand rather than from
                    // GetCommand.
                    using (var cmd = cnn.CreateCommand())
                    {
                        cnn.Open();
                        // Each single execution may run up to 60 seconds before the provider times
                        // it out.
                        cmd.CommandTimeout = 60;
                        for (int p = 0; p < pageCount; p++)
                        {
                            // paramIndex is reset to the page start and advanced in finally after
                            // each set, so it holds the position of the set being executed when
                            // the callback runs.
                            paramIndex = p * size;

                            // Each page gets a new transaction, and its successful sets persist
                            // once its Commit runs, even if other sets in the page failed.
                            cmd.Transaction = cnn.BeginTransaction();
                            cmd.CommandText = sqlStr;
                            var ts = @params.Skip(paramIndex).Take(size).ToList();
                            foreach (var paArray in ts)
                            {
                                // The parameters are replaced for each set, so only that set's
                                // values are bound.
                                cmd.Parameters.Clear();
                                cmd.Parameters.AddRange(paArray.ToArray());
                                try
                                {
                                    cmd.ExecuteNonQuery();
                                }
                                catch (Exception ex)
                                {
                                    if (errorCallback != null)
                                        errorCallback.Invoke(paramIndex, ex);
                                    continue;
                                }
                                finally { ++paramIndex; }
                            }
                            cmd.Transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                executeResult.IsSucceed = false;
                executeResult.ErrorMessage = ex.Message;
                log.Error(ex);
            }
            return executeResult;
        }
    }

    /// <summary>
    /// Progress record for a batch. Callers update the counters while a System.Timers.Timer raises
    /// ProcessReport on each tick. CompletedProcess marks the batch complete, disposes the timer
    /// and raises ProcessCompleted.
    /// </summary>
    public class DataBaseUpProcess
    {
        public int Total { get; set; }//总数量
        public int PassNum { get; set; }//成功
        public int FailNum { get; set; }//失败
        public int ExecuteProcess { get; set; }//执行进度
        public bool IsExecuting { get; set; }//正在执行
        public bool IsCompleted { get; set; }//执行完成
        public int ReportInterVal { get; set; }//报告间隔
        public System.Diagnostics.Stopwatch StopWatch { get; set; }//秒表

        public event ProcessReportEventHandler ProcessReport;//定时报告
        public event ProcessCompletedEventHandler ProcessCompleted;//完成

        /// <summary>
        /// No interval is set, so the System.Timers.Timer default of 100 milliseconds applies.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer();
        /// <summary>
        /// Construction starts the timer immediately, so every tracker must be finished with
        /// CompletedProcess to stop its reports.
        /// </summary>
        public DataBaseUpProcess()
        {
            IsExecuting = false;
            IsCompleted = false;
            StartProcess();
            IsExecuting = true;
        }
        public void StartProcess()
        {
            StopWatch = new System.Diagnostics.Stopwatch();
            StopWatch.Reset();
            // Removing the handler before adding it keeps at most one Timer_Elapsed subscription
            // if StartProcess is called again.
            timer.Elapsed -= Timer_Elapsed;
            timer.Elapsed += Timer_Elapsed;
            timer.Enabled = true;
        }
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // Checking IsCompleted under the lock means no report starts after completion has
                // been flagged; exceptions from report handlers are swallowed so they never reach
                // the timer thread.
                lock (this)
                {
                    if (!IsCompleted)
                    {
                        ProcessReport?.Invoke(this);
                    }
                }
            }
            catch (Exception e2)
            {
            }

        }
        /// <summary>
        /// 完成处理
        /// </summary>
        public void CompletedProcess()
        {
            // Takes the same lock as the timer tick, so a report already in progress finishes
            // first and any later tick sees IsCompleted.
            lock (this)
            {
                IsCompleted = true;
                timer.Dispose();
                StopWatch.Stop();
                timer.Enabled = false;
                ProcessCompleted?.Invoke(this);

            }
        }

        /// <summary>
        /// 获取进度信息
        /// </summary>
        /// <returns></returns>
        public string GetProgressMessage()
        {
            // For example, Total 10, ExecuteProcess 7, PassNum 6 and FailNum 1 give
            // 总共:10,上传:7,成功:6,失败:1.
            return $"总共:{Total},上传:{ExecuteProcess},成功:{PassNum},失败:{FailNum}";
        }
    }
}
