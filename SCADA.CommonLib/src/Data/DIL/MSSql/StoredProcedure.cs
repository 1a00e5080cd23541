/*
 * Base class for calling one SQL Server stored procedure, whose name defaults to the subclass's
 * type name. The constructor ties the instance to a BaseDB and forwards that database helper's
 * ProcessReport and ExecuteError events through its own events. Each execute method builds an
 * "Exec name @p=@p,..." command from the parameter names via GetExecString and runs it through So.
 * Exceptions are logged and turned into error results instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.SqlClient;
using log4net;

namespace SCADA.CommonLib.Data.DIL.MSSql
{
    /// <summary>
    /// 存储过程实现类
    /// </summary>
    public abstract class StoredProcedure
    {
        readonly ILog Log = LogManager.GetLogger(typeof(StoredProcedure));
        /// <summary>
        /// 备注信息
        /// </summary>
        public string RemarkInfo;
        /// <summary>
        /// 存储过程名称
        /// 默认使用继承子类的C#类名 
        /// </summary>
        internal string _spName { get; set; }

        public event ProcessReportEventHandler ProcessReport;//声明发布者

        public event ExecuteErrorEventHandler ExecuteError;//声明发布者

        #region 属性

        private readonly BaseDB baseDB;
        public BaseDataHelper So
        {
            // So re-reads baseDB.SO on every access, while the event subscriptions in the
            // constructor are made on the SO present at construction.
            get { return baseDB.SO; }
        }
        #endregion
        #region 构造函数
        public StoredProcedure(BaseDB baseDB)
        {
            // The runtime type name is used, so a subclass named ReadAlarm runs "Exec ReadAlarm".
            _spName = this.GetType().Name;
            // The handlers are bound to this instance, so each StoredProcedure on the same BaseDB
            // adds its own forwarders, and the helper's events keep this instance reachable while
            // the helper lives.
            this.baseDB = baseDB;
            ///变更报告
            baseDB.SO.ProcessReport -= new ProcessReportEventHandler(RaiseReportPorcess);
            baseDB.SO.ExecuteError -= new ExecuteErrorEventHandler(RaiseExecuteError);
            ///变更报告
            baseDB.SO.ProcessReport += new ProcessReportEventHandler(RaiseReportPorcess);
            baseDB.SO.ExecuteError += new ExecuteErrorEventHandler(RaiseExecuteError);

        }
        #endregion

        #region 公共方法

        /// <summary>
        /// 执行一个SQL
        /// </summary> 

        /// <param name="sqlParameters">存储过程参数</param>
        /// <returns>返回值与错误信息</returns>
        public SQLReturn Execute(params SqlParameter[] sqlParameters)
        {
            object result = null;
            string error = null;
            // The procedure's result set becomes SQLReturn's result with a null error; after an
            // exception the result stays null and the message becomes the error.
            try
            {
                //获取执行语句
                result = So.ReadDataTable(GetExecString(sqlParameters), sqlParameters);

            }
            catch (Exception ex)
            {
                error = ex.Message;
                Log.Error(_spName + " " + ex.Message);
            }
            return new SQLReturn(result, error);
        }

        /// <summary>
        /// 执行一个SQL（无结果返回）
        /// </summary>  
        /// <param name="sqlParameters">存储过程参数</param>
        /// <returns>返回值与错误信息</returns>
        public SQLReturn ExecuteNoQuery(params SqlParameter[] sqlParameters)
        {
            object result = null;
            string error = null;
            try
            {
                //获取执行语句  
                var v = So.ExecuteNonQuery(GetExecString(sqlParameters), sqlParameters);
                // A failure the helper reports without throwing gives result false, with its
                // ErrorMessage text as the error.
                if (v.IsSucceed)
                {
                    result = true;
                }
                else
                {
                    result = false;
                    error = v.ErrorMessage?.ToString();
                }

            }
            catch (Exception ex)
            {
                Log.Error(_spName + " " + ex.Message);
                result = false;
                error = ex.Message;
            }
            return new SQLReturn(result, error);
        }


        public ExecuteResult ExecuteNoQuery(List<List<SqlParameter>> sqlParametersList)
        {
            try
            {
                List<List<System.Data.Common.DbParameter>> parames =
                sqlParametersList.Select(t => t.Select(f => f as System.Data.Common.DbParameter).ToList())
                .ToList();
                // The command text comes from the first parameter set only, so every set must use
                // the same parameter names. An empty list throws here and comes back as a failed
                // result.
                return So.ExecuteNonQuery(GetExecString(sqlParametersList[0].ToArray()), parames);

            }
            catch (Exception ex)
            {
                Log.Error(_spName + " " + ex.Message);
                return new ExecuteResult
                {
                    IsSucceed = false,
                    ErrorMessage = ex
                };
            }
        }

        #endregion  

        //构造执行语句
        private string GetExecString(IEnumerable<System.Data.Common.DbParameter> sqlParameters)
        {
            // Example: parameters @Line and @Shift give "Exec ReadAlarm
            // @Line=@Line,@Shift=@Shift". Names are used as given, so they must carry their own
            // '@' prefix.
            string execString = "Exec " + _spName + " ";
            foreach (var item in sqlParameters)
            {
                execString += string.Format("{0}={0},", item.ParameterName);
            }
            // The trailing comma is removed only when parameters exist; with none, the command is
            // "Exec ReadAlarm " with its trailing space.
            if (sqlParameters.Count() > 0) execString = execString.Remove(execString.Length - 1);
            return execString;
        }


        ///Update
        private void RaiseReportPorcess(DataBaseUpProcess DBBaseUpProcess)
        {
            // The null-conditional call lets reports arrive safely when no subscriber is attached.
            ProcessReport?.Invoke(DBBaseUpProcess);
        }
        private void RaiseExecuteError(SqlErrorInfo SqlErrorInfo)
        {
            ExecuteError?.Invoke(SqlErrorInfo);
        }
    }
}
