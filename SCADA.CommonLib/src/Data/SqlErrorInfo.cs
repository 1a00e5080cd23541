namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// SQL执行错误信息
    /// </summary>
    public class SqlErrorInfo
    {
        public SqlErrorInfo(object source, string message, object detail)
        {
            Source = source;
            Message = message;
            Detail = detail;
        }

        public object Source { get; }

        public string Message { get; }

        /// <summary>
        /// 异常或SQL语句
        /// </summary>
        public object Detail { get; }
    }
}
