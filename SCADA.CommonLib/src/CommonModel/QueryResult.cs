using System.Collections.Generic;
using System.Data;

namespace SCADA.CommonLib.CommonModel
{
    /// <summary>
    /// 基础查询结果
    /// </summary>
    public abstract class BaseQueryResult
    {
        /// <summary>
        /// 总数量
        /// </summary>
        public int Total { get; set; }
        /// <summary>
        /// 每页数量
        /// </summary>
        public int PageSize { get; set; }
        /// <summary>
        /// 当前页
        /// </summary>
        public int CurrentPage { get; set; }
        /// <summary>
        /// Free text carried with the paging values; nothing here ties it to success or failure.
        /// </summary>
        public string Message { get; set; }
    }

    /// <summary>
    /// 查询结果
    /// </summary>
    public class QueryResult : BaseQueryResult
    {
        /// <summary>
        /// 数据集
        /// </summary>
        public DataTable Datas { get; set; }
    }

    /// <summary>
    /// 查询结果
    /// </summary>
    public class QueryResult<T> : BaseQueryResult
    {
        /// <summary>
        /// 数据集
        /// </summary>
        public List<T> Datas { get; set; }
    }
}
