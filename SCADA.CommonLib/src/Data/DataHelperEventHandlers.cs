using SCADA.CommonLib.Data;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// 执行错误委托
    /// </summary>
    /// <param name="errorInfo"></param>
    public delegate void ExecuteErrorEventHandler(SqlErrorInfo errorInfo);

    /// <summary>
    /// 数据库同步进度委托
    /// </summary>
    /// <param name="dbBaseUpProcess"></param>
    public delegate void ProcessCompletedEventHandler(DataBaseUpProcess dbBaseUpProcess);

    /// <summary>
    /// 数据库同步进度委托
    /// </summary>
    /// <param name="dbBaseUpProcess"></param>
    public delegate void ProcessReportEventHandler(DataBaseUpProcess dbBaseUpProcess);

}
