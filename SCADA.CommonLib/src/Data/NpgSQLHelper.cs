using Npgsql;
using System.Data.Common;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// PostgreSQL数据库操作类。字段名不加引号，与各表类中未加引号的排序列、时间列一致（PostgreSQL统一转为小写）
    /// </summary>
    public class NpgSQLHelper : BaseDataHelper
    {
        public NpgSQLHelper(string cnnStr) : base(cnnStr)
        {
        }

        public override DbCommand GetCommand()
        {
            return new NpgsqlCommand();
        }

        public override DbConnection GetConnection()
        {
            return new NpgsqlConnection(ConnectString);
        }

        public override DbDataAdapter GetDataAdapter()
        {
            return new NpgsqlDataAdapter();
        }

        public override DbParameter GetDBParameter(string parameterName, object value)
        {
            return new NpgsqlParameter(FiledNameQuote.WithPrefix(parameterName, "@"), value ?? System.DBNull.Value);
        }

        internal override string GetLastRowIdStr()
        {
            return ";select lastval()";
        }
    }
}
