using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace SCADA.CommonLib.Data
{
    /// <summary>
    /// SQL Server数据库操作类
    /// </summary>
    public class SQLHelper : BaseDataHelper
    {
        public SQLHelper(string cnnStr) : base(cnnStr)
        {
        }

        public override DbCommand GetCommand()
        {
            return new SqlCommand();
        }

        public override DbConnection GetConnection()
        {
            return new SqlConnection(ConnectString);
        }

        public override DbDataAdapter GetDataAdapter()
        {
            return new SqlDataAdapter();
        }

        public override DbParameter GetDBParameter(string parameterName, object value)
        {
            return new SqlParameter(FiledNameQuote.WithPrefix(parameterName, "@"), value ?? System.DBNull.Value);
        }

        public override string GetFiledName(string filedString)
        {
            return FiledNameQuote.Quote(filedString, "[", "]");
        }

        internal override string GetLastRowIdStr()
        {
            return ";select SCOPE_IDENTITY()";
        }
    }
}
